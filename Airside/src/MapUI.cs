/*
 * Shows and hides the map overlay with a timed alpha fade driven from Update, and while it is open
 * equips a map prop, plays the map animation and blocks player movement. Room population travels
 * over shard public messages: opening the map broadcasts a request, each room's master client
 * answers with its room's fill percentage, and answers update the matching RoomTransition while
 * the map shows. StartTransition disables every room button, closes the map and asks ShardManager
 * to switch rooms. Its _isRoomTransitioning flag is read by that close to change the last argument
 * of the item re-equip call, then reset.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TORBENIA.Airside.CommonCode;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// This Script is  used for Map related functions.
/// </summary>
public class MapUI : MonoBehaviour
{
    /// <summary>
    /// Seconds for a full fade; Update divides elapsed time by this, so 0.375 s into a fade gives
    /// alpha 0.5.
    /// </summary>
    private const float TIME_TO_FADE = 0.75f;

    /// <summary>
    /// Item id equipped as the map prop while the map is open.
    /// </summary>
    private const string MAP_PROP_ITEM = "Generic_Props_Map";

    public CanvasGroup MapCanvasGroup;

    /// <summary>
    /// Rooms listed here get their map button disabled in EnableAvailableRooms even when they are
    /// not the current room.
    /// </summary>
    [Tooltip("Add any rooms that you want to show in the map but are de-activated to the user")]
    public SceneConstants.Scene[] UnavailableRoomsList;

    private bool _isShowing;
    private bool _isFading;
    private float _elapsedTimeFading;
    private bool _isRoomTransitioning;
    private RoomTransition[] _allRoomTransitions;
    /// <summary>
    /// Item displaced when the map prop was equipped; restored on close and then cleared. When null
    /// at close, the map prop is unequipped instead.
    /// </summary>
    private ItemInstance _unequippedItemInstance;

    private void Start()
    {
        // Passing true includes inactive children, so buttons under a hidden map canvas are still
        // collected.
        _allRoomTransitions = GetComponentsInChildren<RoomTransition>(true);
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
        _isRoomTransitioning = false;
    }

    private void Update()
    {
        if (!_isFading)
            return;

        _elapsedTimeFading += Time.deltaTime;
        // Linear progress from 0 to 1; for example 0.9 s into a 0.75 s fade gives 1.2, which the
        // clamp turns into 1.
        var alpha = _elapsedTimeFading / TIME_TO_FADE;
        alpha = Mathf.Clamp (alpha, 0.0f, 1.0f);

        // Fading out uses the inverse, so the same progress drives both directions.
        if (_isShowing)
            MapCanvasGroup.alpha = alpha;
        else
            MapCanvasGroup.alpha = 1.0f - alpha;

        if (Mathf.Approximately(alpha, 1.0f))
        {
            _isFading = false;
            // Deactivating the canvas once fully faded out matters because ShowMapUI compares its
            // state argument with the canvas object's active flag.
            if (!_isShowing)
                MapCanvasGroup.gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
    }

    private void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        // The bytes are tried as both message types; only a non-null result is handled as that
        // type.
        var requestPopulationMessage = CommUtil.DeserializeMessage<RequestPopulationMessage>(bytes);
        if (requestPopulationMessage != null)
        {
            // Only the room's master client answers, so the requester gets one reply per room
            // rather than one per player.
            if (PhotonNetwork.isMasterClient)
            {
                TORBENIADebug.Log(string.Format("MapUI.OnPublicMessageReceived - Sending population in this room: {0}:{1}-{2}",
                    ShardManager.Instance.CurrentShardName, ShardManager.Instance.DestinationScene, ShardManager.Instance.RoomPercentageFull));

                var roomPopulationMessage = new RoomPopulationMessage()
                {
                    PercentageFull = ShardManager.Instance.RoomPercentageFull,
                    Shard = ShardManager.Instance.CurrentShardName,
                    Scene = ShardManager.Instance.DestinationScene
                };

                CommManager.Instance.SendShardPublicMessage(roomPopulationMessage);
            }
        }

        var roomPopulationData = CommUtil.DeserializeMessage<RoomPopulationMessage>(bytes);
        if (roomPopulationData != null)
        {
            TORBENIADebug.LogFormat("MapUI.OnPublicMessageReceived - Received population for room: {0}:{1}-{2}",
                roomPopulationData.Shard, roomPopulationData.Scene, roomPopulationData.PercentageFull);

            // Replies arriving while the map is hidden are logged but dropped; the next opening
            // requests fresh values anyway.
            if (!_isShowing)
                return;

            foreach (var roomTransition in _allRoomTransitions)
            {
                // Only the first transition whose destination matches gets the value, because of
                // the break.
                if (roomTransition.destinationLobby == roomPopulationData.Scene)
                {
                    roomTransition.PercentageFull = roomPopulationData.PercentageFull;
                    break;
                }
            }
        }
    }


    #region Public Methods

    public bool MapUIIsShowing { get { return _isShowing; } }

    public void ToggleMapView()
    {
        // ShowMapUI sets _isShowing again from its argument, and returns early if the canvas
        // active state already matches it.
        _isShowing = !_isShowing;
        ShowMapUI(_isShowing);
    }

    public void ShowMapUI(bool state)
    {
        // The canvas object's active flag, not _isShowing, is the current state here; during a
        // fade-out the object stays active until the fade completes.
        if (state == MapCanvasGroup.gameObject.activeSelf)
            return;

        _isShowing = state;
        // Restarting elapsed time means any fade in progress starts over from zero.
        _isFading = true;
        _elapsedTimeFading = 0.0f;

        if (_isShowing)
        {
            MapCanvasGroup.gameObject.SetActive(true);

            // After ShowMapUI obtain the Rooms Population level in current shard.
            GetRoomsPopulationLevelInShard();

            // check for rooms to be inactive.
            EnableAvailableRooms();

            // Runs only when both singletons exist: the player stands up from any chair, the map
            // prop replaces the equipped item (kept in _unequippedItemInstance), and the map
            // animation plays.
            if (PlayerAPI.Instance != null && PlayerDataManager.Instance != null)
            {
                PlayerAPI.Instance.PlayerChairHelperInstance.StandUp();
                PlayerDataManager.Instance.EquipItem(MAP_PROP_ITEM, out _unequippedItemInstance, false, true);
                PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.UseMap, true);
            }
        }
        else
        {
            // Returning here also skips the movement re-enable at the end.
            if (PlayerAPI.Instance == null || PlayerDataManager.Instance == null)
                return;

            PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.StopMap, true);
            if (_unequippedItemInstance != null)
            {
                // The last argument is false while a room transition is in progress; the field is
                // nulled afterwards whatever the out parameter produced.
                PlayerDataManager.Instance.EquipItem(_unequippedItemInstance.ItemId, out _unequippedItemInstance, false, !_isRoomTransitioning);
                _unequippedItemInstance = null;
            }
            else
            {
                PlayerDataManager.Instance.UnequipItem(MAP_PROP_ITEM, false, !_isRoomTransitioning);
            }
            // Reset so only the close triggered by StartTransition sees the flag.
            _isRoomTransitioning = false;
        }

        // Movement is blocked while the map is open and allowed again when it closes.
        if (PlayerAPI.Instance != null)
            PlayerAPI.Instance.PlayerMovement.ToggleMovement(!state, true, true);
    }

    public void StartTransition(SceneConstants.Scene destinationScene, bool transitFromMap = false)
    {
        // Set before ShowMapUI(false) so that close passes false as the last item-equip argument.
        _isRoomTransitioning = true;
        TORBENIADebug.Log(string.Format("MapUI.StartTransition() - Destination: {0}", destinationScene));

        // Disabling the buttons stops a second room from being picked during the switch.
        SetMapButtonsState(false);
        ShowMapUI(false);

        if (transitFromMap)
        {
            TORBENIADebug.LogWarning("transitioning from map");

            // ShowMapUI(false) has just re-enabled movement, so it is frozen again here, and the
            // HUD is hidden, before switching.
            PlayerAPI.Instance.PlayerMovement.ToggleMovement (false, true, true);

            UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(false);
            ShardManager.Instance.SwitchRoom(destinationScene);
        }
        else
        {
            ShardManager.Instance.SwitchRoom(destinationScene);
        }
    }

    #endregion



    #region Private Methods

    private void GetRoomsPopulationLevelInShard()
    {
        TORBENIADebug.Log("MapUI.GetRoomsPopulationLevelInShard - Requesting room population state...");
        // Replies come back through OnPublicMessageReceived and update PercentageFull on the
        // transitions.
        CommManager.Instance.SendShardPublicMessage(new RequestPopulationMessage());
    }

    private void EnableAvailableRooms()
    {
        foreach (var roomTransition in _allRoomTransitions)
        {
            // The current room's button is disabled first; any room in UnavailableRoomsList is
            // then disabled too, and RefreshUI applies the result.
            roomTransition.AllowInteractions = (roomTransition.destinationLobby != ShardManager.Instance.DestinationScene);

            if (UnavailableRoomsList != null)
            {
                foreach (var unavailableRoom in UnavailableRoomsList)
                {
                    if (unavailableRoom == roomTransition.destinationLobby)
                    {
                        roomTransition.AllowInteractions = false;
                    }
                }
            }

            roomTransition.RefreshUI();
        }
    }

    private void SetMapButtonsState(bool state)
    {
        foreach (var roomTransition in _allRoomTransitions)
        {
            roomTransition.AllowInteractions = state;
        }
    }

    #endregion
}
