/*
 * Friend list element that copies a summary's DisplayName and PlayFabId into the base element's
 * PlayerName and PlayfabID.
 */
using UnityEngine;
using UnityEngine.UI;


public class InviteListElementUI : FriendListBaseElementUI
{
    public void UpdateData(FriendSummaryData friend)
    {
        PlayerName = friend.DisplayName;
        PlayfabID = friend.PlayFabId;
    }
}
