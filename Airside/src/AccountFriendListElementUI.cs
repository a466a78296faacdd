using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A list row that invites an account friend. Nothing is done until FriendsManager is ready.
/// </summary>
public class AccountFriendListElementUI : InviteListElementUI
{
    /// <summary>
    /// Sends an invitation to the player with PID *_playfabID*
    /// </summary>
    public void Invite()
    {
        if (FriendsManager.Instance.IsReady)
        {
            FriendsManager.Instance.InviteAccountFriend(PlayfabID);
        }
    }
}
