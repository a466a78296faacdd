/*
 * Shows the details of one friend, chosen by assigning FriendPlayFabID. Every frame, Update checks
 * that the friend is still in FriendsManager's list and not offline. If not, it hides the panel;
 * otherwise it refreshes the name, status, dates, room, shard, membership colour and join button
 * from the friend's data. Assigning a different non-empty id makes the next refresh retarget the
 * avatar view and play a wave. GoToFriend turns the room term and shard label back into enums to
 * switch room and shard. HidePanel clears the id and either returns to the friend list or closes
 * the smartphone.
 */
using TORBENIA.UnityExtensions;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FriendLanyardPanelUI : MonoBehaviour
{
    public Text playerName;
    public Text shardName;
    public Localise roomName;
    public Image statusImage;
    public Button joinButton;
    public Text playerSinceText;
    public Image membershipImage;
    public Localise joinButtonText;

    public FriendLanyardAvatarViewUI friendLanyardAvatarViewUI;

    private float _roomFullnessPercentage;
    private DateTime? _playerSinceDate;
    private string _friendPlayFabId;
    private bool _isShowingNewFriend;

    private void Awake()
    {
        this.CheckReferenceSet(playerName);
        this.CheckReferenceSet(shardName);
        this.CheckReferenceSet(roomName);
        this.CheckReferenceSet(statusImage);
        this.CheckReferenceSet(joinButton);
        this.CheckReferenceSet(joinButtonText);
        this.CheckReferenceSet(playerSinceText);
        this.CheckReferenceSet(friendLanyardAvatarViewUI);
        this.CheckReferenceSet(membershipImage);

        // With no friend id set, Update hides the panel until an id is assigned.
        _roomFullnessPercentage = 0f;
        _playerSinceDate = null;
        _friendPlayFabId = string.Empty;
        _isShowingNewFriend = false;
    }

    private void Start()
    {
        // A language switch formats the player-since line again. The handler is removed in
        // OnDestroy.
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void Update()
    {
        // UpdateData indexes FriendList without checking, so validity is tested first.
        if (!IsValidOnlineFriend)
        {
            HidePanel(true);
        }
        else
        {
            UpdateData();

            // The wave runs once per newly shown friend, after UpdateData has applied that
            // friend's avatar model.
            if (_isShowingNewFriend)
            {
                friendLanyardAvatarViewUI.Retarget();
                friendLanyardAvatarViewUI.PlayAnimation(AnimationHelper.AnimationType.Wave);

                _isShowingNewFriend = false;
            }
        }
    }

    public string FriendPlayFabID
    {
        get
        {
            return _friendPlayFabId;
        }
        set
        {
            // The comparison ignores case, so the same id in a different case does not replay the
            // wave. A null or empty value is still stored but never sets the flag.
            if (!string.IsNullOrEmpty(value) && string.Compare(_friendPlayFabId, value, true) != 0)
            {
                _isShowingNewFriend = true;
            }

            _friendPlayFabId = value;
        }
    }

    public void Uninvite()
    {
        if (string.IsNullOrEmpty(FriendPlayFabID))
        {
            TORBENIADebug.LogWarningFormat("FriendLanyardPanelUI.Uninvite - Invalid PID {0}", FriendPlayFabID);
        }
        else if (!FriendsManager.Instance.IsReady)
        {
            TORBENIADebug.LogWarning("FriendLanyardPanelUI.Uninvite - FriendsManager is not ready");
        }
        else
        {
            // Uninvite the Player With PlayFab ID in FriendsManager
            FriendsManager.Instance.UninviteFriend(FriendPlayFabID);

            // After uninviting, the panel returns to the friend list because the friend is no
            // longer shown.
            HidePanel(true);
        }
    }

    public void Back()
    {
        HidePanel(true);
    }

    public void GoToFriend()
    {
        SceneConstants.Scene scene;
        // The scene comes from the room label's localisation term, which UpdateData sets to the
        // scene enum name for normal rooms.
        if (!SceneConstants.TryGetScene(roomName.LocalisationTerm, out scene))
        {
            TORBENIADebug.LogErrorFormat("FriendLanyardPanelUI.GoToFriend - Something went wrong while trying to join a friend. Room name '{0}' in invalid.", roomName.LocalisationTerm);
        }
        else if (Mathf.Approximately(_roomFullnessPercentage, 1.0f))
        {
            TORBENIADebug.LogErrorFormat("FriendLanyardPanelUI.GoToFriend - Something went wrong while trying to join a friend. Room name '{0}' in full! The Join button should have been disabled.", roomName.LocalisationTerm);
            joinButtonText.LocalisationTerm = "Join";
            joinButton.interactable = false;
        }
        else
        {
            // Hide the Smartphone panel.
            HidePanel(false);

            // Take the player there.
            SceneConstants.Shard shard = (SceneConstants.Shard)Enum.Parse(typeof(SceneConstants.Shard), shardName.text);
            ShardManager.Instance.SwitchRoomAndShard(scene, shard, string.Empty);
        }
    }

    private void OnLanguageChanged()
    {
        LocalisePlayerSince();
    }

    private void LocalisePlayerSince()
    {
        // Without a date the existing text is kept, even after a language change.
        if (!_playerSinceDate.HasValue)
        {
            return;
        }

        string placeholderText = LocalisationManager.Instance.GetTermTranslation("PlayerSince");
        // The date is always written as year-month-day and placed into the translated
        // "PlayerSince" template.
        playerSinceText.text = string.Format(placeholderText, _playerSinceDate.Value.ToString("yyyy-MM-dd"));
    }

    private void HidePanel(bool goBackToFriends  /*also go back to friends panel, true : false*/)
    {
        // Clearing the field directly, not through the property, means the next assignment of the
        // same id counts as a new friend and plays the wave again.
        _isShowingNewFriend = false;
        _friendPlayFabId = string.Empty;


        if (goBackToFriends)
        {
            //call close this panel 
            UIManager.Instance.SmartphoneUIInstance.ShowFriendLanyard(false);
        }
        else
        {
            //close smartphone
            UIManager.Instance.SmartphoneUIInstance.ShowSmartphone(false);
        }
    }

    private void UpdateData()
    {
        //lookup data
        FriendData friendData = FriendsManager.Instance.FriendList[FriendPlayFabID];

        //set player name from title display name
        playerName.text = friendData.AccountData.TitleDisplayName;

        //set status beacon 
        statusImage.gameObject.SetActive(friendData.StatusData.Status == CommConstants.Status.Online);

        //set player since date
        _playerSinceDate = friendData.StatusData.PlayerSince;
        LocalisePlayerSince();

        // The fullness is kept for GoToFriend. The join button is then set by the first matching
        // rule: offline, full, same room and shard, minigame, or else joinable.
        _roomFullnessPercentage = friendData.StatusData.RoomFullnessPercentage;

        //set visibility of Join Button
        if (friendData.StatusData.Status == CommConstants.Status.Offline)
        {
            //button text  and disable button
            joinButtonText.LocalisationTerm = "Join";
            joinButton.interactable = false;
        }
        else if (Mathf.Approximately(_roomFullnessPercentage, 1f))
        {
            //button text  and disable button
            joinButtonText.LocalisationTerm = "Full";
            // Mathf.Approximately counts values within float tolerance of 1 as full.
            joinButton.interactable = false;
        }
        else if (friendData.StatusData.RoomName == ShardManager.Instance.DestinationScene &&
                friendData.StatusData.ShardName == ShardManager.Instance.CurrentShardName)
        {
            //button text  and disable button
            joinButtonText.LocalisationTerm = "Same";
            // The friend's room is compared with this player's destination scene and current
            // shard. A match shows "Same", because the player is already there or heading there.
            joinButton.interactable = false;
        }
        //The rooms are hidden and not permanent they are temporary minigame instances
        else if (SceneConstants.IsMinigameScene(friendData.StatusData.RoomName))
        {
            //button text  and disable button
            joinButtonText.LocalisationTerm = "Join";
            // Minigame rooms are temporary instances, so they cannot be joined even when they are
            // not full.
            joinButton.interactable = false;
        }
        else
        {
            joinButtonText.LocalisationTerm = "Join";
            joinButton.interactable = true;
        }

        //set shard name
        shardName.text = (friendData.StatusData.ShardName == SceneConstants.Shard.None) ? string.Empty : friendData.StatusData.ShardName.ToString();


        //special room name mapping for offline and lobby
        if (friendData.StatusData.Status == CommConstants.Status.Offline)
        {
            roomName.LocalisationTerm = "Offline";
        }
        else
        {
            if (friendData.StatusData.RoomName == SceneConstants.Scene.None)
            {
                // An online friend with no room is shown as being in the lobby.
                roomName.LocalisationTerm = "InLobby";
            }
            else
            {
                // The scene enum name is used as the term, and GoToFriend later parses it back
                // into a scene.
                roomName.LocalisationTerm = friendData.StatusData.RoomName.ToString();
            }
        }

        //set character model 
        friendLanyardAvatarViewUI.UpdateAvatarModel(friendData.StatusData.CharacterVisualData);

        //set membership color
        membershipImage.color = friendData.StatusData.IsMember ? GameConstants.ACTIVE_COLOR : GameConstants.INACTIVE_COLOR;
    }

    /// <summary>
    /// A friend is valid when the id is non-empty, present in FriendList and has any status other
    /// than Offline.
    /// </summary>
    private bool IsValidOnlineFriend
    {
        get
        {
            return !string.IsNullOrEmpty(FriendPlayFabID) &&
                    FriendsManager.Instance.FriendList.ContainsKey(FriendPlayFabID) &&
                    FriendsManager.Instance.FriendList[FriendPlayFabID].StatusData.Status != CommConstants.Status.Offline;
        }
    }
}
