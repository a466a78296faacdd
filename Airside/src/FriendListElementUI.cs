using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class FriendListElementUI : FriendListBaseElementUI
{
    public Image status;
    public Button viewButton;

    private CommConstants.Status _status;

    protected override void Awake()
    {
        base.Awake();

        this.CheckReferenceSet(status);
        this.CheckReferenceSet(viewButton);
    }

    public void UpdateData(FriendData newFriendData)
    {
        PlayerName = newFriendData.AccountData.TitleDisplayName;
        PlayfabID = newFriendData.AccountData.FriendPlayFabId;

        CommConstants.Status status = newFriendData.StatusData.Status;
        SceneConstants.Environment currentEnvironment = newFriendData.StatusData.EnvironmentName;

        //is this friend online on the same shard and environment
        bool isFriendOnline = status == CommConstants.Status.Online && currentEnvironment == GameSettings.COMM_MANAGER_FRIEND_ENVIRONMENT;

        viewButton.interactable = isFriendOnline;
        this.status.gameObject.SetActive(isFriendOnline);
    }

    public void Uninvite()
    {
        if (FriendsManager.Instance.IsReady)
        {
            FriendsManager.Instance.UninviteFriend(PlayfabID);
        }
    }

    /// <summary>
    /// Called from viewButton.OnClick
    /// </summary>
    public void View()
    {
        // Show the Friend lanyard to view avatar of the Player With PlayFab ID
        UIManager.Instance.SmartphoneUIInstance.ShowFriendLanyard(true);

        // set the PlayFab ID of the selected friend in the FriendLanyard
        UIManager.Instance.SmartphoneUIInstance.FriendLanyardPanelUIInstance.FriendPlayFabID = PlayfabID;
    }
}
