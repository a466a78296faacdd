/*
 * Shows an on-screen IMGUI debug panel on the left fifth of the screen, with network, account,
 * chat and airport-flow status plus test actions such as clearing prefs, changing time scale and
 * switching rooms. Each frame, Update first recomputes the panel and button sizes from the current
 * screen size and then polls F12 or a four-finger hold to flip the shared _showUI flag. OnGUI
 * draws nothing until that flag is set, and uses the sizes from the latest Update. The fuller
 * block of buttons and airport state rows is drawn only when
 * GameSettings.DEBUGUI_MANAGER_FULL_ENABLED is set.
 */
using UnityEngine;

public class DebugUIManager : MonoBehaviour
{
    /// <summary>
    /// Fraction of screen height for the bottom touch band; the right-edge band and the top band
    /// use a literal 0.8 instead, so both corner regions are 20% of the screen.
    /// </summary>
    private const float TOUCH_AREA_PERCENTAGE = 0.2f;
    /// <summary>
    /// Seconds the four-finger gesture must be held before the panel toggles.
    /// </summary>
    private const float TIME_TO_SHOW_DEBUG_UI = 0.4f;

    public GameObject TestCameraPrefab;
    public GUISkin TestUISkin;

    private bool _showUI;
    /// <summary>
    /// Recounted from zero on every frame that has exactly four touches.
    /// </summary>
    private int _validTouches;
    private float _screenWidth;
    private float _screenHeight;
    private float _debugAreaWidth;
    private float _debugAreaHeight;
    private Vector2 _scrollerPosition;
    private GameObject _testCameraInstance;
    /// <summary>
    /// Accumulates only while the gesture is held; it can go negative after a toggle, which adds
    /// extra hold time before the next toggle.
    /// </summary>
    private float _elapsedTimeSinceFirstTouch;
    private GUILayoutOption _debugButtonLayoutWidth;
    private GUILayoutOption _debugButtonLayoutHeight;
    /// <summary>
    /// Text typed into the hangar player ID field; kept in a field so it survives between OnGUI
    /// calls.
    /// </summary>
    private string _myHangarPlayerID;

    #region Monobehaviour Methods

    private void Awake()
    {
        _showUI = false;
        _scrollerPosition = Vector2.zero;
        _myHangarPlayerID = string.Empty;
    }

    public void Update()
    {
        // Sizes are refreshed before input handling because the touch-region checks read
        // _screenWidth and _screenHeight.
        RefreshDebugUIValues();
        HandleDebugInput();
    }

    private void OnGUI()
    {
        if (!_showUI)
        {
            return;
        }

        // The skin is assigned on each call, so the panel always uses TestUISkin whatever skin
        // other GUI code set.
        GUI.skin = TestUISkin;

        GUILayout.BeginArea(new Rect(0f, 0f, _debugAreaWidth, _debugAreaHeight));
        {
            // The returned position is stored back so the scroll offset persists from one OnGUI
            // call to the next.
            _scrollerPosition = GUILayout.BeginScrollView(_scrollerPosition);

            if (PhotonNetwork.inRoom)
            {
				GUILayout.Label(string.Format("Room: {0} {1}/{2}", PhotonNetwork.room.name, PhotonNetwork.room.playerCount, PhotonNetwork.room.maxPlayers));

                if (PhotonNetwork.isMasterClient)
                {
                    GUILayout.Label("Master Client");
                }
            }

            GUILayout.Label(string.Format("Ping: {0}", PhotonNetwork.GetPing()));
            GUILayout.Label(string.Format("Region: {0}", PhotonNetwork.PhotonServerSettings.PreferredRegion));
            GUILayout.Label(string.Format("Internet: {0}", ShardManager.Instance.InternetStatus));
            GUILayout.Label(string.Format("Application ConnectionState: {0}", ApplicationManager.Instance.ConnectionState));
            GUILayout.Label(string.Format("Current localised language: {0}", LocalisationManager.Instance.CurrentLanguage));

            if (PlayerAPI.Instance != null)
            {
                GUILayout.Label(string.Format("Can player move? {0}", PlayerAPI.Instance.PlayerMovement.CanMove));
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Player Name: ");
            if (!string.IsNullOrEmpty(PlayerDataManager.Instance.DisplayName))
            {
                GUILayout.TextField(PlayerDataManager.Instance.DisplayName);
            }
            GUILayout.EndHorizontal();
            
            GUILayout.BeginHorizontal();
            GUILayout.Label("PID: ");
            if (!string.IsNullOrEmpty(PlayerDataManager.Instance.PlayFabId))
            {
                GUILayout.TextField(PlayerDataManager.Instance.PlayFabId);
            }
            GUILayout.EndHorizontal();

            if (PlayerDataManager.Instance.AccountStatusData != null)
            {
                GUILayout.Label(string.Format("Account Status: {0}", PlayerDataManager.Instance.AccountStatusData.ApprovalStatus));
            }
            
            if (CommManager.Instance.IsConnected)
            {
                // For channels "a" and "b" this builds "Comm Channels: [2] a, b", with no
                // separator after the last name.
                System.Text.StringBuilder commChannelsBuilder = new System.Text.StringBuilder("Comm Channels: ");
                int publicChannelCount = CommManager.Instance.CurrentPublicChannels.Count;
                commChannelsBuilder.AppendFormat("[{0}] ", publicChannelCount);
                for (int i = 0; i < publicChannelCount; i++)
                {
                    string channelName = CommManager.Instance.CurrentPublicChannels[i];
                    commChannelsBuilder.Append(channelName);
                    if (i != publicChannelCount - 1)
                    {
                        commChannelsBuilder.Append(", ");
                    }
                }
                GUILayout.Label(commChannelsBuilder.ToString());
            }
            
            GUILayout.Label(string.Format("Is Member: {0}", PlayerDataManager.Instance.IsMember));

            if (GameSettings.DEBUGUI_MANAGER_FULL_ENABLED)
            {
                if (PlayerDataManager.Instance.AllInventoryItems != null)
                {
                    GUILayout.Label("Inventory:");
                    foreach (PlayFab.ClientModels.ItemInstance item in PlayerDataManager.Instance.AllInventoryItems)
                    {
                        GUILayout.Label(string.Format("- {0}", item.ItemId));
                    }
                }

                if (GUILayout.Button("Delete Player Prefs", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                {
                    PlayerPrefs.DeleteAll();
                }

                if (GUILayout.Button("Toggle Membership", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                {
					PlayerDataManager.Instance.IsMember = !PlayerDataManager.Instance.IsMember;
                }

                // The short-circuit means the button is not drawn at all while catalog data is
                // processing.
                if (!VersionManager.Instance.IsProcessing && GUILayout.Button("Reset Catalog Data", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                {
                    VersionManager.Instance.ResetData();
                }
                
                // The button is drawn only while the friends manager reports ready.
                if (FriendsManager.Instance.IsReady && GUILayout.Button("Reset Friends", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                {
                    FriendsManager.Instance.ResetFriends();
                }

                if (PhotonNetwork.inRoom)
                {
                    if (GUILayout.Button("BG Minigame", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
						ShardManager.Instance.SwitchRoom(SceneConstants.Scene.BGMinigame, string.Empty);
                    }

                    if (GameSettings.HANGAR_FEATURE_ENABLED)
                    {
                        // The store button is hidden while the destination scene already is the
                        // hangar store.
                        if (ShardManager.Instance.DestinationScene != SceneConstants.Scene.HangarStore)
                        {
                            if (GUILayout.Button("Go to Hangar Store", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                            {
                                ShardManager.Instance.SwitchRoom(SceneConstants.Scene.HangarStore, string.Empty);
                            }
                        }

                        if (GUILayout.Button("Go to My Hangar", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                        {
                            MyHangarManager.Instance.GoToMyHangar();
                        }

                        GUILayout.Label("Player ID: ");
                        // TextField returns the edited text, and assigning it back is what keeps
                        // the user's typing.
                        _myHangarPlayerID = GUILayout.TextField(_myHangarPlayerID);

                        if (GUILayout.Button("Go to Player Hangar", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                        {
                            // Uses whatever was typed, including an empty string.
                            MyHangarManager.Instance.GoToPlayerHangar(_myHangarPlayerID);
                        }
                    }
                }

                // When time is paused, only a resume button is shown, and it always restores
                // normal speed.
                if (Time.timeScale == 0.0f)
                {
                    if (GUILayout.Button("Toggle Speed", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
                        Time.timeScale = 1.0f;
                    }
                }
                else
                {
                    if (GUILayout.Button("Pause Speed", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
                        Time.timeScale = 0.0f;
                    }

                    if (GUILayout.Button("Toggle Speed", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
                        // The toggle only swaps between 1 and 5; any other time scale is left
                        // unchanged by this button.
                        if (Time.timeScale == 1.0f)
                        {
                            Time.timeScale = 5.0f;
                        }
                        else if (Time.timeScale == 5.0f)
                        {
                            Time.timeScale = 1.0f;
                        }
                    }
                }

                if (CommManager.Instance.IsConnected)
                {
                    if (GUILayout.Button("Simulate Photon Chat\n('Comms') Disconnection", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
                        CommManager.Instance.SimulateDisconnection();
                    }
                }

                if (PhotonNetwork.connected)
                {
                    if (GUILayout.Button("Simulate Photon\n('Shard') Disconnection", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
                        ShardManager.Instance.DisconnectFromPhoton();
                    }
                }

                if (PhotonNetwork.inRoom)
                {
                    if (GUILayout.Button("Toggle Test Camera", _debugButtonLayoutWidth, _debugButtonLayoutHeight))
                    {
                        ToggleTestCamera();
                    }

                    // These rows appear only when StellaCar.Instance exists, and inside the block
                    // the other airport singletons are read with no further checks.
                    if (StellaCar.Instance != null)
                    {
                        GUILayout.Label(string.Format("Airport Receiving Messages from : {0}", AirportManager.Instance.AcceptingRepliesBy));
                        GUILayout.Label(string.Format("Lifty : {0} : {1}", LiftyShiftySwityCars.Instance.IsWaitingForAirportFlowReply, LiftyShiftySwityCars.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Gallon : {0} : {1}", GallonCar.Instance.IsWaitingForAirportFlowReply, GallonCar.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Frank : {0} : {1}", FrankCar.Instance.IsWaitingForAirportFlowReply, FrankCar.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Stella : {0} : {1}", StellaCar.Instance.IsWaitingForAirportFlowReply, StellaCar.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Tilly : {0} : {1}", TillyController.Instance.IsWaitingForAirportFlowReply, TillyController.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Hercules : {0} : {1}", HerculesCar.Instance.IsWaitingForAirportFlowReply, HerculesCar.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Andy : {0} : {1}", AndyController.Instance.IsWaitingForAirportFlowReply, AndyController.Instance.LastStateReceived));
                        // The format puts index 2, the active plane's name, first, followed by its
                        // waiting flag and last state.
                        GUILayout.Label(string.Format("{2} : {0} : {1}", AirportManager.Instance.CurrentActivePlane._isWaitingForAirportFlowReply, AirportManager.Instance.CurrentActivePlane.LastStateReceived, AirportManager.Instance.CurrentActivePlane.name));
                        GUILayout.Label(string.Format("AirportManager : {0} : {1}", AirportManager.Instance._isWaitingForAirportFlowReply, AirportManager.Instance.LastStateReceived));
                        GUILayout.Label(string.Format("Airport landing in : {0}", AirportManager.Instance._timeToNextLanding));
                    }
                }
            }
            
            GUILayout.EndScrollView();
        }
        GUILayout.EndArea();
    }

    #endregion // Monobehaviour Methods

    /// <summary>
    /// On the first use this creates the camera from the prefab, and later uses show or hide that
    /// same instance; if it has been destroyed, Unity's null comparison makes a new one.
    /// </summary>
    private void ToggleTestCamera()
    {
        if (_testCameraInstance == null)
        {
            _testCameraInstance = Instantiate(TestCameraPrefab);
        }
        else
        {
            _testCameraInstance.SetActive(!_testCameraInstance.GetActive());
        }
    }

    private void RefreshDebugUIValues()
    {
        _screenWidth = Screen.width;
        _screenHeight = Screen.height;

        // On a 1920x1080 screen the panel is 384 wide and 1080 tall, and each button is 326.4 by
        // 135.
        _debugAreaWidth = _screenWidth / 5f;
        _debugAreaHeight = _screenHeight;

        _debugButtonLayoutWidth = GUILayout.Width(_debugAreaWidth * 0.85f);
        _debugButtonLayoutHeight = GUILayout.Height(_debugAreaHeight / 8f);
    }

    private void HandleDebugInput()
    {
        // F12 toggles the panel on any key press, independent of the touch gesture.
        if (Input.GetKeyDown(KeyCode.F12))
        {
            ToggleUI();
        }

        // Handles debug logic
        int touchCount = Input.touchCount;
        // Only exactly four simultaneous touches start the check; any other count resets the hold
        // timer.
        if (touchCount == 4)
        {
            _validTouches = 0;
            foreach (Touch touch in Input.touches)
            {
                Vector2 pos = touch.position;
                // Unity screen coordinates start at the bottom-left, so this is the bottom-right
                // corner; the next branch is the top-right corner.
                if (pos.x >= _screenWidth * 0.8f && pos.y <= _screenHeight * TOUCH_AREA_PERCENTAGE)
                {
                    ++_validTouches;
                }
                else if (pos.x >= _screenWidth * 0.8f && pos.y >= _screenHeight * 0.8f)
                {
                    ++_validTouches;
                }
            }

            // Exactly two of the four touches must be in the corners; with four touches placed any
            // other way the timer neither grows nor resets.
            if (_validTouches == 2)
            {
                _elapsedTimeSinceFirstTouch += Time.deltaTime;
                if (_elapsedTimeSinceFirstTouch > TIME_TO_SHOW_DEBUG_UI)
                {
                    ToggleUI();
                    // Setting -2 after a toggle means the gesture must be held another 2.4 seconds
                    // before it toggles back, so one long hold does not flicker the panel.
                    _elapsedTimeSinceFirstTouch = -2.0f;
                }
            }
        }
        else
        {
            _elapsedTimeSinceFirstTouch = 0.0f;
        }
    }

    private void ToggleUI()
    {
        _showUI = !_showUI;
    }
}
