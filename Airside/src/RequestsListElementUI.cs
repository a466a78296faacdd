/*
 * Friend request element whose Accept and Decline send its PlayfabID to FriendsManager. Both do
 * nothing while the manager is not ready.
 */
using UnityEngine;
using UnityEngine.UI;


public class RequestsListElementUI : InviteListElementUI
{
    public void Accept()
    {
        if (FriendsManager.Instance.IsReady)
        {
            FriendsManager.Instance.AcceptFriend(PlayfabID);
        }
    }

    public void Decline()
    {
        if (FriendsManager.Instance.IsReady)
        {
            FriendsManager.Instance.DeclineFriend(PlayfabID);
        }
    }
}
