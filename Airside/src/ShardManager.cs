/*
 * Moves one Photon client between shards and rooms, and brings it back after a connection loss. A
 * room move runs SwitchRoomAndShard or SwitchRoom, then the empty scene, then a LeaveRoom whose
 * return to the lobby reaches HandleLoginFlow, and then ResumeSwitchingRoom, which preloads the
 * target scene and joins or creates the room. Update activates that scene once the client is
 * inside the room. Shard choice rests on two caches: TorbeniaRooms, polled from the lobby room
 * list, and KnownShards, built from population replies to a chat broadcast. Disconnects run a
 * coroutine that waits for internet, chat and Photon in turn, after which OnJoinedLobby resumes
 * play through HandleReconnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using UnityEngine.Analytics;

/// <summary>
/// The attribute makes Unity add an InternetReachabilityVerifier next to this component; the
/// connectivity properties and the status subscription in Start all go through
/// InternetReachabilityVerifier.Instance.
/// </summary>
[RequireComponent(typeof (InternetReachabilityVerifier))]
public class ShardManager : Photon.PunBehaviour
{
    /// <summary>
    /// Seconds between rebuilds of TorbeniaRooms in GetAvailableRooms while the client is outside a
    /// room.
    /// </summary>
    private const float TIME_TO_REFRESH_ROOM_LIST = 2f;

    /// <summary>
    /// The cooldown is counted from the OK press recorded in NOWIFI_OK_BUTTONINFO, not from when
    /// the warning first appeared.
    /// </summary>
    public const int NO_WIFI_WARNING_COOLDOWN_SECONDS = 300;    // Not to annoy the player, after showing the NoWifi warning we want to wait at least 5 minutes before 
    /// <summary>
    /// Period of ShouldShowNoWifiWarning_Coroutine, so a warning can appear up to this long after
    /// the cooldown ends.
    /// </summary>
    public const float NO_WIFI_COROUTINE_WAIT_FOR_SECONDS = 5f; // Not to be called to often, after checking for No Wifi connection, 
    /// <summary>
    /// Set only by OnApplicationQuit; HandleDisconnection_Coroutine checks it before it starts and
    /// after every polling frame, so no recovery keeps running during shutdown.
    /// </summary>
    private bool _isQuitting;
    private bool _isLoadingLevel;
    /// <summary>
    /// True from the start of HandleDisconnection_Coroutine until HandleReconnection clears it;
    /// OnJoinedLobby uses it to choose the reconnection path over the normal login flow.
    /// </summary>
    private bool _isReconnecting;
    /// <summary>
    /// Set when SwitchRoom has to leave a room first; HandleLoginFlow checks it on the lobby rejoin
    /// and continues the move with ResumeSwitchingRoom.
    /// </summary>
    private bool _isSwitchingRooms;
    /// <summary>
    /// OnDisconnectedFromPhoton treats a disconnect as expected while this is true and then resets
    /// it, so each forced flag covers only the next disconnect callback.
    /// </summary>
    private bool _forcedDisconnect;     // We force a disconnection when we leave a Room or swicth lobbies
    private Coroutine _noWifiCoroutine; //coroutine to keep track of when it's safe to show no wifi warning again
    /// <summary>
    /// UTC time of the last OK press on the no-wifi warning; it starts at DateTime.MinValue, so the
    /// cooldown never holds back the first check.
    /// </summary>
    private DateTime _noWifiWarningLastShown;

    /// <summary>
    /// Shard populations gathered from RoomPopulationMessage replies; cleared at the start of each
    /// UpdateKnownShardsDataAndConnect and filled by OnPrivateMessageReceived during its wait.
    /// </summary>
    public List<Shard> KnownShards = new List<Shard>();

    private Coroutine _reconnectionCoroutine;
    private Coroutine _multipleLoginsCoroutine;
    private Coroutine _getAvailableRoomsCoroutine;
    private SceneConstants.Shard _currentShardName;
    public SceneConstants.Shard CurrentShardName
    {
        get { return _currentShardName; }
        // Each assignment, even of the same value, first copies the old value into
        // PreviousShardName. For example, HandleDisconnection_Coroutine setting None leaves the
        // lost shard in PreviousShardName, and the next SwitchRoomAndShard then moves None there.
        private set
        {
            PreviousShardName = _currentShardName;
            _currentShardName = value;
        }
    }
    public SceneConstants.Shard PreviousShardName { get; set; }
    public SceneConstants.Scene PreviousScene { get; private set; }
    /// <summary>
    /// Scene the client is moving to or sits in; it is also the scene reported in population
    /// replies and part of FullDestinationName.
    /// </summary>
    public SceneConstants.Scene DestinationScene { get; private set; }
    /// <summary>
    /// Owner id for a player room, empty for shared rooms; SwitchRoom overwrites it on every move,
    /// so it applies only to the move that set it.
    /// </summary>
    public string DestinationPlayerRoomPlayerID { get; private set; }
    /// <summary>
    /// Lobby room-list snapshot keyed by full Photon room name; rebuilt every
    /// TIME_TO_REFRESH_ROOM_LIST seconds while outside a room and left as is while inside one.
    /// </summary>
    public Dictionary<string, TorbeniaRoom> TorbeniaRooms { get; private set; }
    /// <summary>
    /// Fill ratio of the current room, with any value at or above 0.8 reported as 1 so other
    /// clients see near-full rooms as full: 12 of 20 gives 0.6, and 16 of 20 gives 1. Returns 0
    /// outside a room.
    /// </summary>
    public float RoomPercentageFull {
        get {
            if (PhotonNetwork.room == null) {
                return  0f;
            }
            // Multiplying by 1f forces float division; integer division would give 0 for any room
            // that is not completely full.
            float populationPercentage = PhotonNetwork.room.playerCount / (PhotonNetwork.room.maxPlayers * 1f);
            return populationPercentage < 0.8f ? populationPercentage : 1f;
        }
    }
    /// <summary>
    /// Photon room name built from the current shard, the destination scene and the player-room
    /// owner id; JoinOrCreateRoom and the GameFull handler both key on it, so it changes whenever
    /// any of the three changes.
    /// </summary>
    private string FullDestinationName => TorbeniaRoom.GetFullRoomName(CurrentShardName, DestinationScene, DestinationPlayerRoomPlayerID);
    private bool _isLoadingLevelInAsync;
    /// <summary>
    /// Async scene load kept between ResumeSwitchingRoom and Update; null when no load is waiting
    /// for activation.
    /// </summary>
    private UnityEngine.AsyncOperation _loadLevelAsync;
    /// <summary>
    /// Weight of one room in its shard's summed population: 1 divided by the number of room scenes,
    /// so a shard whose every room scene reports full sums to 1.
    /// </summary>
    private float _roomWeightMultiplier;
    /// <summary>
    /// True only once the verifier has confirmed real internet access, not merely a reachable
    /// network.
    /// </summary>
    public bool ConnectedToInternet { get { return InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified; } }
    /// <summary>
    /// Wifi here means Unity's local-area reachability, which also covers cabled connections.
    /// </summary>
    private bool ConnectedToInternetViaISP { get { return ConnectedToInternet && Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; } }
    private bool ConnectedToInternetViaDataCarrier { get { return ConnectedToInternet && Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork; } }

    /// <summary>
    /// Verified internet over the local network maps to WifiConnection and over carrier data to
    /// DataCarrierConnection; anything unverified reports Disconnected, even when a network is
    /// reachable.
    /// </summary>
    public DataConnectionStatus InternetStatus
    {
        get
        {
            if (ConnectedToInternetViaISP)
            {
                return DataConnectionStatus.WifiConnection;
            }

            if (ConnectedToInternetViaDataCarrier)
            {
                return DataConnectionStatus.DataCarrierConnection;
            }

            return DataConnectionStatus.Disconnected;
        }
    }

    public enum DataConnectionStatus
    {
        Disconnected,
        WifiConnection,
        DataCarrierConnection
    }
    #region INIT
    /// <summary>
    /// Set in Awake with no duplicate check, so the most recently awoken ShardManager is the one
    /// reached by the static button actions and by other classes.
    /// </summary>
    private static ShardManager _instance;
    public static ShardManager Instance { get { return _instance; } }
    private void Awake()
    {
        _instance = this;

        TorbeniaRooms = new Dictionary<string, TorbeniaRoom>();
        _forcedDisconnect = false;
        _reconnectionCoroutine = null;
        _noWifiCoroutine = null;
        _multipleLoginsCoroutine = null;
        _isQuitting = false;
        _isReconnecting = false;
        _noWifiWarningLastShown = DateTime.MinValue;

        // Computed once, because SceneConstants.RoomScenes is read only here. For example, with
        // four room scenes each room report would count as a quarter.
        _roomWeightMultiplier = 1f/(SceneConstants.RoomScenes.Length * 1f);
        // Empty marks a shared room rather than a player room; IsAttemptingToGoToPlayerRoom tests
        // for it.
        DestinationPlayerRoomPlayerID = string.Empty;
    }

    private void Start()
    {
        // With autoJoinLobby, every connection and every LeaveRoom ends in OnJoinedLobby, which
        // drives both login and the second half of a room switch.
        PhotonNetwork.autoJoinLobby = true;
        // Lets the master client's scene loads carry over to the other clients in the room.
        PhotonNetwork.automaticallySyncScene = true;

        // Chat supplies population requests and replies, chat drop notices and duplicate-login
        // notices; OnDestroy removes the same four handlers.
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived += OnPrivateMessageReceived;
        CommManager.Instance.OnUnexpectedServiceDisconnect += HandlePhotonChatDisconnection;
        CommManager.Instance.OnMultiplePlayerLoginsDetected += OnMultiplePlayerLoginsDetected;

        InternetReachabilityVerifier.Instance.statusChangedDelegate += OnInternetStatusChanged;

        // Runs for the life of the component and is stopped only in OnDestroy.
        _noWifiCoroutine = StartCoroutine(ShouldShowNoWifiWarning_Coroutine()); //started to keep track of whether to show warning
    }

    private void OnDestroy()
    {
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived -= OnPrivateMessageReceived;
        CommManager.Instance.OnUnexpectedServiceDisconnect -= HandlePhotonChatDisconnection;
        CommManager.Instance.OnMultiplePlayerLoginsDetected -= OnMultiplePlayerLoginsDetected;

        InternetReachabilityVerifier.Instance.statusChangedDelegate -= OnInternetStatusChanged;

        StopHandleDisconnectionCoroutine();
        StopHandleNoWifiCoroutine();
        StopHandleMultiplePlayerLoginWarning();
    }

    /// <summary>
    /// Unity message sent after each scene load, with its build index.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        // Indexes up to DefaultScenesLastIndex are non-room scenes and are ignored.
        if (level <= SceneConstants.DefaultScenesLastIndex)
        {
            return;
        }

        // Refresh the room the player is in - need to tell server where the player's going after each load now
        if (OnRoomActivated != null)
        {
            // The empty transit scene from LoadEmptyRoom also passes the index check, so it is
            // excluded by name. Only a real room scene marks the client ConnectedToRoom and sends
            // the analytics event, and both run only when OnRoomActivated has a subscriber.
            Scene activeScene = SceneManager.GetActiveScene();
            if (!string.Equals(activeScene.name, SceneConstants.GetSceneName(SceneConstants.Scene.Empty)))
            {
                OnRoomActivated();
                TORBENIADebug.Log(string.Format("ShardManager.OnLevelWasLoaded - Level index: {0}. Updating connection to 'ConnectedToRoom' now", level));
                ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.ConnectedToRoom;
                AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.RoomTransition, new Dictionary<string, object> {
                    {AnalyticsConstants.RoomIndex, level}
                });
            }
        }
    }
    #endregion

    #region UPDATE
    /// <summary>
    /// Completes the second half of ResumeSwitchingRoom. The target scene was loaded with
    /// activation held off, and it is activated only once the client is inside the Photon room, so
    /// it never appears before the room join succeeds.
    /// </summary>
    private void Update()
    {
        if (!PhotonNetwork.inRoom)
        {
            return;
        }

        if (!_isLoadingLevel || _loadLevelAsync == null)
        {
            return;
        }

        // With allowSceneActivation off, Unity stops an async load at progress 0.9, so 0.9 means
        // the scene is ready; isDone covers loads that have already finished.
        if (_loadLevelAsync.progress >= 0.9f || _loadLevelAsync.isDone)
        {
            _isLoadingLevel = false;
            _loadLevelAsync.allowSceneActivation = true;
            // Clearing the reference keeps this branch from running again on later frames.
            _loadLevelAsync = null;

            TORBENIADebug.Log("ShardManager.Update - Level loaded, Activated scene.");
        }
    }
    #endregion

    #region LOW LEVEL CONNECTION HANDLING
    /// <summary>
    /// Pausing disconnects from Photon except while the login-attempt flag is set.
    /// _forcedDisconnect is not set here, so OnDisconnectedFromPhoton treats the drop as unexpected
    /// and starts recovery, unless the purchase flag is set, which that callback checks itself.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        TORBENIADebug.LogFormat("ShardManager.OnApplicationPause - Pause: {0}", paused);

        if (paused)
        {
            // Only this branch keeps the connection up during the pause; the linking and purchase
            // branches disconnect just as the default path does.
            if (PlayerDataManager.Instance.GoogleLoginAttempt)
            {
                return;
            }

            if (PlayerDataManager.Instance.GoogleLinkingAttempt)
            {
                DisconnectFromPhoton();
                return;
            }

            if (PlayerDataManager.Instance.IAPPurchaseAttempt)
            {
                DisconnectFromPhoton();
                return;
            }

            DisconnectFromPhoton();
        }
    }

    /// <summary>
    /// Setting both flags makes the final disconnect count as expected, and any recovery coroutine
    /// stops at its next check.
    /// </summary>
    private void OnApplicationQuit()
    {
        _isQuitting = true;
        _forcedDisconnect = true;
    }

    /// <summary>
    /// Entry point for joining play; runs the population poll with connectToPreferredServer true,
    /// so it ends in a room join.
    /// </summary>
    public void ConnectToInitialShard()
    {
        StartCoroutine(UpdateKnownShardsDataAndConnect(true));
    }

    /// <summary>
    /// Asks every room's master client over global chat for its population, waits a fixed time
    /// while the replies build up KnownShards, lets ShardHelper adjust the list, and can then join
    /// the best shard. Replies that arrive after the wait are still added to KnownShards but do not
    /// affect this join.
    /// </summary>
    public IEnumerator UpdateKnownShardsDataAndConnect(bool connectToPreferredServer)
    {
        // Cleared first so totals from an earlier poll are not summed into the new replies.
        KnownShards.Clear();
        
        CommManager.Instance.SendGlobalPublicMessage(new RequestPopulationMessage());

        if (connectToPreferredServer && !UIManager.Instance.LoadingScreenUIInstance.IsShowing)
        {
            UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(true, 6f);
        }

        // Wait for shards populations to come in then connect to least populated room found
        yield return new WaitForSeconds(ShardHelper.TIME_TO_WAIT_SERVERS_RESPONSE);

        // Both helpers run after the wait so they see every reply that arrived in time;
        // CreateNewServerIfRequired gets the list by ref, so KnownShards afterwards is whatever it
        // leaves there.
        ShardHelper.UpdateFriendsStatusOnShard(KnownShards);
        ShardHelper.CreateNewServerIfRequired(ref KnownShards);

        if (connectToPreferredServer)
        {
            JoinPreferredServer();
        }
    }

    /// <summary>
    /// Uses custom authentication: the player id serves as both UserId and the username parameter,
    /// and the stored token goes with it for the server to check. The version string given to
    /// ConnectUsingSettings separates clients by game version, so clients with a different string
    /// do not see these rooms.
    /// </summary>
    public void ConnectToPhoton()
    {
        PhotonNetwork.AuthValues = new AuthenticationValues
        {
            AuthType = CustomAuthenticationType.Custom,
            UserId = PlayerDataManager.Instance.PlayFabId
        };

        PhotonNetwork.AuthValues.AddAuthParameter("username", PlayerDataManager.Instance.PlayFabId);
        PhotonNetwork.AuthValues.AddAuthParameter("token", PlayerDataManager.Instance.PhotonAuthenticationToken);

        PhotonNetwork.ConnectUsingSettings("v1.0");
    }

    /// <summary>
    /// Does nothing when the client is neither connected nor connecting, so repeated calls raise no
    /// extra disconnect callback.
    /// </summary>
    public void DisconnectFromPhoton()
    {
        if (PhotonNetwork.connected || PhotonNetwork.connecting)
        {
            PhotonNetwork.Disconnect();
        }
    }
    #endregion

    #region MOVING BETWEEN SHARDS
    /// <summary>
    /// Three cases. With no previous shard, or a previous scene that is not a room, it picks a
    /// preferred room on the current shard and avoids the destination that just failed. With the
    /// same shard, it switches back to the previous scene. Otherwise it switches both shard and
    /// scene. After a disconnect and rejoin, PreviousShardName is None, so the first case applies.
    /// </summary>
    public void GotoPreviousRoom()
    {
        if ((PreviousShardName == SceneConstants.Shard.None) || !SceneConstants.IsRoomScene(PreviousScene))
        {
            // Passing DestinationScene as sceneToAvoid keeps a full or failed target from being
            // picked again.
            SceneConstants.Scene newScene = GetPreferredRoom(CurrentShardName,DestinationScene);
            TORBENIADebug.LogWarningFormat("ShardManager.GotoPreviousRoom - No previous shard or previous scene {1} is not a room scene. Going to next best scene {0}.",newScene, PreviousScene);
            SwitchRoom(newScene);
            return;
        }

        if (PreviousShardName == CurrentShardName)
        {
            TORBENIADebug.LogWarningFormat("ShardManager.GotoPreviousRoom - Going to previous Scene {0}.",PreviousScene);
            SwitchRoom(PreviousScene);
            return;
        }

        TORBENIADebug.LogWarningFormat("ShardManager.GotoPreviousRoom - Going to previous shard: {0} and scene: {1}.",PreviousShardName, PreviousScene);
        SwitchRoomAndShard(PreviousScene,PreviousShardName);
    }

    #endregion

    #region MOVING BETWEEN ROOMS

    #pragma warning disable 0067

    /// <summary>
    /// Raised from OnLevelWasLoaded when a room scene finishes loading; the room state update and
    /// analytics there run only if something subscribes.
    /// </summary>
    public static event Action OnRoomActivated;

    /// <summary>
    /// Raised by SwitchRoom before the move when IsANewShard reports the target shard as new.
    /// </summary>
    public static event Action OnCreatedNewShard;

    /// <summary>
    /// Raised by SwitchRoom on every move, before any scene or room change.
    /// </summary>
    public static event Action OnStartingRoomTransition;

    #pragma warning restore 0067

    public void RequestShardPopulation()
    {
    }

    /// <summary>
    /// Ignores a repeat of the current target so that PreviousScene keeps the last distinct scene:
    /// going from A to B and then to B again leaves PreviousScene as A.
    /// </summary>
    public void SetDestinationScene(SceneConstants.Scene targetScene)
    {
        if (DestinationScene == targetScene)
        {
            return;
        }

        PreviousScene = DestinationScene;
        DestinationScene = targetScene;
    }

    /// <summary>
    /// AirportManager.RestartFlow runs only when leaving a real room. The shard is set before
    /// SwitchRoom because IsANewShard and FullDestinationName both read CurrentShardName.
    /// </summary>
    public void SwitchRoomAndShard(SceneConstants.Scene targetScene, SceneConstants.Shard destinationShard, string playerRoomPlayerID = "")
    {
        if (PhotonNetwork.inRoom)
        {
            AirportManager.Instance.RestartFlow();
        }

        CurrentShardName = destinationShard;
        SwitchRoom(targetScene, playerRoomPlayerID);
    }

    /// <summary>
    /// Order matters: the events fire first, then the destination is recorded, the HUD hides, the
    /// loading screen shows and the empty scene loads. Inside a room the client leaves, and the
    /// switch resumes from HandleLoginFlow after the lobby rejoin; outside a room
    /// ResumeSwitchingRoom runs at once.
    /// </summary>
    public void SwitchRoom(SceneConstants.Scene targetScene, string playerRoomPlayerID = "")
    {
        // The shard from whom we're receiving presense might not be the one we want to visit
        if (IsANewShard(CurrentShardName) && OnCreatedNewShard != null)
        {
            OnCreatedNewShard();
            TORBENIADebug.LogWarning("[ShardManager.SwitchRoom:r] - This is a new shard - firing event.");
        }

        if (OnStartingRoomTransition != null)
        {
            OnStartingRoomTransition();
        }

        // Reset on every call; the default empty string makes the move target a shared room.
        DestinationPlayerRoomPlayerID = playerRoomPlayerID;
        SetDestinationScene(targetScene);
        UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(false);

        if (!UIManager.Instance.LoadingScreenUIInstance.IsShowing)
        {
            UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(true, 6f);
        }

        // The empty scene holds the client between rooms, so no room scene stays active while
        // Photon leaves and rejoins.
        LoadEmptyRoom();

        if (PhotonNetwork.inRoom)
        {
            // Read by HandleLoginFlow on the next OnJoinedLobby.
            _isSwitchingRooms = true;
            PhotonNetwork.LeaveRoom();
        }
        else
        {
            ResumeSwitchingRoom();
        }
    }
    #endregion

    #region SHARD READING
    public bool IsANewShard(SceneConstants.Shard shardName)
    {
        //we shouldn't be flagging a player as on a new shard just because we already had rooms they were on in the rooms pool
        if (PhotonNetwork.inRoom) {
            return false;
        }

        // Counts the local player plus the cached players on that shard. A shard whose cached
        // rooms are empty or absent gives 1 and is new; any cached player makes it at least 2.
        return GetPlayerCountInShard(shardName) < 2;
    }

    /// <summary>
    /// Makes two passes over a fixed order that starts with Workshop. The first takes the earliest
    /// known room under 80% full; the second takes the earliest scene with no known room on that
    /// shard, which JoinOrCreateRoom would then create. Both passes skip sceneToAvoid, and Store is
    /// returned when every scene is known and nearly full or avoided.
    /// </summary>
    public SceneConstants.Scene GetPreferredRoom(SceneConstants.Shard targetShardName, [Optional] [DefaultParameterValue(SceneConstants.Scene.None)] SceneConstants.Scene sceneToAvoid )
    {
        Dictionary<SceneConstants.Scene, TorbeniaRoom> targetRooms = new Dictionary<SceneConstants.Scene, TorbeniaRoom>();
        
        // Keyed by scene, so when several cached rooms share a scene, such as player rooms of
        // different owners, the last one enumerated is the one checked.
        foreach (TorbeniaRoom torbeniaRoom in TorbeniaRooms.Values.Where(torbeniaRoom => torbeniaRoom.ShardName == targetShardName))
        {
            targetRooms[torbeniaRoom.RoomName] = torbeniaRoom;
        }

        SceneConstants.Scene[] preferredScenes = {SceneConstants.Scene.Workshop, SceneConstants.Scene.ControlRoom, SceneConstants.Scene.Airfield,SceneConstants.Scene.Warehouse,SceneConstants.Scene.Store, SceneConstants.Scene.Office};

        foreach (SceneConstants.Scene scene in preferredScenes)
        {
            // Example with 20-player rooms: Workshop at 16 gives 0.8, which is not below the
            // limit, so it is skipped; ControlRoom at 5 gives 0.25 and is returned.
            if (targetRooms.ContainsKey(scene) && (GetPercentageFullForRoom(targetRooms[scene]) < 0.8f) && (scene != sceneToAvoid))
            {
                TORBENIADebug.LogWarningFormat("ShardManager.GetPreferredRoom - Preferred room is: {0}.", scene);
                return scene;
            }
        }

        foreach (SceneConstants.Scene scene in preferredScenes)
        {
            if (!targetRooms.ContainsKey(scene) && (scene != sceneToAvoid))
            {
                TORBENIADebug.LogWarningFormat("ShardManager.GetPreferredRoom - All known rooms where almost full - return second best: {0}.", scene);
                return scene;
            }
        }

        TORBENIADebug.LogErrorFormat("ShardManager.GetPreferredRoom - No good room found for shard {0}. Returning Store.", targetShardName);

        return SceneConstants.Scene.Store;
    }

    /// <summary>
    /// Raw ratio without the 0.8 rounding of RoomPercentageFull; a room marked full after a
    /// GameFull error gives 1.
    /// </summary>
    public float GetPercentageFullForRoom(TorbeniaRoom torbeniaRoom)
    {
        return torbeniaRoom.TotalPlayerCount/(torbeniaRoom.MaxPlayersInRoom*1f);
    }

    /// <summary>
    /// Compares names ignoring case and loads only when a different scene is active, so a call made
    /// while already in the empty scene does not reload it.
    /// </summary>
    public void LoadEmptyRoom()
    {
        string emptySceneName = SceneConstants.GetSceneName(SceneConstants.Scene.Empty);

        if (String.Compare(SceneManager.GetActiveScene().name, emptySceneName, StringComparison.OrdinalIgnoreCase) != 0)
        {
            SceneManager.LoadScene(emptySceneName);
        }
    }
    #endregion

    #region DISCONNECTION HANDLING

    /// <summary>
    /// Raised from OnDisconnectedFromPhoton on every disconnect, expected or not.
    /// </summary>
    public event Action OnDisconnectedFromPhotonServer;

    /// <summary>
    /// Stopping any running recovery first keeps one HandleDisconnection_Coroutine at a time; a new
    /// call restarts it from the beginning.
    /// </summary>
    public void HandleDisconnection()
    {
        TORBENIADebug.LogWarning("ShardManager.HandleDisconnection - Handling Disconnection, starting reconnection co-routine");
        StopHandleDisconnectionCoroutine();
        _reconnectionCoroutine = StartCoroutine(HandleDisconnection_Coroutine());
    }

    /// <summary>
    /// Starts whichever of Photon and chat is idle, then runs the recovery coroutine, which waits
    /// for both before clearing its warnings.
    /// </summary>
    public void RefreshPhotonAndChat()
    {
        TORBENIADebug.LogWarning("ShardManager.RefreshPhotonAndChat");

        if (!PhotonNetwork.connected && !PhotonNetwork.connecting)
        {
           ConnectToPhoton();
        }

        if (!CommManager.Instance.IsConnected)
        {
            CommManager.Instance.Connect();
        }

        HandleDisconnection();
    }

    /// <summary>
    /// Handles population requests. Only the master client of a room replies, so each room answers
    /// once, privately to the asker, with its rounded fill ratio, destination scene and shard. A
    /// non-null result is taken as a request; other public messages are ignored here.
    /// </summary>
    private void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        var population = CommUtil.DeserializeMessage<RequestPopulationMessage>(bytes);
        if (population != null && PhotonNetwork.isMasterClient)
        {            
            TORBENIADebug.Log(string.Format("ShardManager.OnPublicMessageReceived - Sending population in this room: {0}:{1}-{2}", Instance.CurrentShardName,Instance.DestinationScene,Instance.RoomPercentageFull));

            RoomPopulationMessage populationMessage = new RoomPopulationMessage
            {
               PercentageFull = RoomPercentageFull,
               Scene = DestinationScene,
               Shard = CurrentShardName
            };

            TORBENIADebug.Log(string.Format("ShardManager.OnPublicMessageReceived() - Sending private message to {0} - {1}", sender, populationMessage));
            CommManager.Instance.SendPrivateMessage(sender, populationMessage);
        }
    }

    /// <summary>
    /// Adds each room reply to its shard's total, weighted by _roomWeightMultiplier, and creates
    /// the shard the first time it is seen. With a weight of 0.25, replies of 1.0 and then 0.5 from
    /// one shard give 0.25 and then 0.375.
    /// </summary>
    private void OnPrivateMessageReceived(string sender, byte[] bytes)
    {
        RoomPopulationMessage roomPopulationMessage = CommUtil.DeserializeMessage<RoomPopulationMessage>(bytes);

        if (roomPopulationMessage != null)
        {
            bool shardExists = false;
            foreach (Shard shard in KnownShards)
            {
                if (shard.ShardName == roomPopulationMessage.Shard)
                {
                    shardExists = true;
                    // Sums rather than replaces, so two replies from the same room within one poll
                    // both count.
                    shard.PercentageFull += roomPopulationMessage.PercentageFull*_roomWeightMultiplier;
                    break;
                }
            }

            if (!shardExists)
            {
                Shard newShard = new Shard {ShardName = roomPopulationMessage.Shard, PercentageFull = roomPopulationMessage.PercentageFull*_roomWeightMultiplier};
                KnownShards.Add(newShard);
            }

            TORBENIADebug.Log(string.Format("ShardManager.OnPrivateMessageReceived() - Received another update from: {1} - Now we have {0} known shards now.", KnownShards.Count, sender));
            foreach (Shard shard in KnownShards)
            {
                TORBENIADebug.Log(string.Format("Shard {0} - Percentage: {1}.", shard.ShardName, shard.PercentageFull));
            }
        }
    }
    
    private void OnMultiplePlayerLoginsDetected()
    {
        ShowMultiplePlayerLoginWarning();
    }

    #endregion

    #region HANDLING LOGIN AND CONNECTIONS
    /// <summary>
    /// Picks a shard through ShardHelper from the polled KnownShards. A new shard always starts in
    /// the Workshop; an existing one keeps the current scene when already in a room and otherwise
    /// asks GetPreferredRoom.
    /// </summary>
    private void JoinPreferredServer()
    {
        Shard destinationShard = ShardHelper.GetPreferredShard(KnownShards);

        bool isANewShard = IsANewShard(destinationShard.ShardName);
        if (isANewShard)
        {
            // Assigning DestinationScene directly bypasses SetDestinationScene, so PreviousScene
            // stays as it was, and the SetDestinationScene call inside SwitchRoom then sees no
            // change.
            DestinationScene = SceneConstants.Scene.Workshop;
        }
        else
        {
            DestinationScene = PhotonNetwork.inRoom ? DestinationScene : GetPreferredRoom(destinationShard.ShardName);
        }
       
        SwitchRoomAndShard(DestinationScene,destinationShard.ShardName);
    }

    private int GetPlayerCountInShard(SceneConstants.Shard shard)
    {
        // Looking for "Left" inside of a room so we add this player as well
        int playerCount = 1;
        
        if (!PhotonNetwork.inRoom)
        {
            // "Fresh" and from the room select screen so we need to count our rooms.
            playerCount += TorbeniaRooms.Values.Where(torbeniaRoom => Equals(shard, torbeniaRoom.ShardName)).Sum(torbeniaRoom => torbeniaRoom.TotalPlayerCount);
        }

        return playerCount;
    }

    /// <summary>
    /// Second half of a room switch. It starts loading the destination scene with activation held,
    /// so that Update can activate it once the join completes, then joins or creates the Photon
    /// room named by FullDestinationName with 20 slots.
    /// </summary>
    private void ResumeSwitchingRoom()
    {
        _isLoadingLevel = true;

        string levelToLoadName = SceneConstants.GetSceneName(DestinationScene);

        // Loading starts before the join so the scene is ready by the time the room is entered.
        _loadLevelAsync = SceneManager.LoadSceneAsync(levelToLoadName);
        _loadLevelAsync.allowSceneActivation = false;

        const byte MAX_PLAYERS_PERROOM = 20;

        RoomOptions roomOptions = new RoomOptions {isOpen = true, isVisible = true, maxPlayers = MAX_PLAYERS_PERROOM};

        // If this is the player room and the user doesn't exist in this shard there's no point in trying to create it in here
        // So we need to do a quick search.
        if (IsAttemptingToGoToPlayerRoom)
        {
            string existingRoomName = CheckIfPlayerRoomAlreadyExistsInAnotherShard();
            if (!string.IsNullOrEmpty(existingRoomName))
            {
                // Moves to the shard where that owner's room already exists; the setter also
                // records the old shard as previous.
                CurrentShardName = TorbeniaRoom.GetShardNameFromFullRoomName(existingRoomName);
            }
        }
        
        // Joins if a room with this name exists and creates it otherwise; failures come back
        // through OnPhotonJoinRoomFailed or OnPhotonCreateRoomFailed.
        PhotonNetwork.JoinOrCreateRoom(FullDestinationName, roomOptions, null);

        TORBENIADebug.LogFormat("ShardManager.ResumeSwitchingRoom - {0}", TorbeniaRoom.GetSceneFromFullRoomName(FullDestinationName));
    }

    /// <summary>
    /// True only for a MyHangar move with a non-empty owner id.
    /// </summary>
    private bool IsAttemptingToGoToPlayerRoom { get { return !string.IsNullOrEmpty(DestinationPlayerRoomPlayerID) && DestinationScene == SceneConstants.Scene.MyHangar; } }

    /// <summary>
    /// Searches the cached room list and returns the first full room name that
    /// TorbeniaRoom.SceneIsPlayerRoomScene matches for the destination scene and owner, or an empty
    /// string when none matches.
    /// </summary>
    private string CheckIfPlayerRoomAlreadyExistsInAnotherShard()
    {
        foreach (KeyValuePair<string, TorbeniaRoom> torbeniaRoom in TorbeniaRooms.Where(torbeniaRoom => TorbeniaRoom.SceneIsPlayerRoomScene(torbeniaRoom.Key, DestinationScene, DestinationPlayerRoomPlayerID)))
        {
            return torbeniaRoom.Key;
        }

        return string.Empty;
    }

    /// <summary>
    /// Runs from OnConnectedToPhoton until OnDisconnectedFromPhoton stops it. Outside a room it
    /// rebuilds TorbeniaRooms from Photon's lobby room list, keeping only rooms of the configured
    /// environment; inside a room it leaves the last snapshot as it is.
    /// </summary>
    private IEnumerator GetAvailableRooms()
    {
        while (true)
        {
            if (!PhotonNetwork.inRoom)
            {
                // Rebuilt from scratch, so rooms that closed since the last pass drop out.
                TorbeniaRooms.Clear();

                foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList())
                {
                    SceneConstants.Environment roomEnvironmentName = TorbeniaRoom.GetEnvironmentNameFromFullRoomName(roomInfo.name);

                    if (roomEnvironmentName != GameSettings.SHARD_MANAGER_CURRENT_ROOM_ENVIRONMENT)
                    {
                        continue;
                    }

                    SceneConstants.Shard shardName = TorbeniaRoom.GetShardNameFromFullRoomName(roomInfo.name);
                    SceneConstants.Scene roomName = TorbeniaRoom.GetSceneFromFullRoomName(roomInfo.name);
                    string playerRoomPlayerID = TorbeniaRoom.GetPlayerRoomPlayerIdFromFullRoomName(roomInfo.name);
                    TorbeniaRoom torbeniaRoom = new TorbeniaRoom
                    {
                        EnvironmentName = roomEnvironmentName,
                        ShardName = shardName,
                        RoomName = roomName,
                        PlayerRoomPlayerID = playerRoomPlayerID,
                        TotalPlayerCount = roomInfo.playerCount,
                        MaxPlayersInRoom = roomInfo.maxPlayers
                    };
                    // Keyed by the full room name, the same form FullDestinationName produces for
                    // lookups.
                    TorbeniaRooms.Add(roomInfo.name, torbeniaRoom);
                }
            }

            yield return new WaitForSeconds(TIME_TO_REFRESH_ROOM_LIST);
        }
    }

    /// <summary>
    /// Losing chat also drops Photon on purpose. Marking the drop as forced keeps
    /// OnDisconnectedFromPhoton from starting a second recovery, since this method starts one
    /// itself.
    /// </summary>
    private void HandlePhotonChatDisconnection()
    {
        TORBENIADebug.LogWarning("ShardManager.HandleChatDisconnection - Handling Chat Disconnection");
        _forcedDisconnect = true;
        DisconnectFromPhoton();
        HandleDisconnection();
    }

    /// <summary>
    /// Reached from an unexpected Photon drop: a chat service that is still connected is made to
    /// reconnect too, then the shared recovery coroutine runs.
    /// </summary>
    private void HandlePhotonDisconnection()
    {
        TORBENIADebug.LogWarning("ShardManager.HandleServiceDisconnection - Handling Service Disconnection");
        if (CommManager.Instance.IsConnected)
        {
            CommManager.Instance.ForceReconnectService();
        }
        HandleDisconnection();
    }

    /// <summary>
    /// Logs the three states the recovery coroutine waits on.
    /// </summary>
    private void OutputConnectionStatus()
    {
        TORBENIADebug.LogFormat("ShardManager.OutputConnectionStatus - Connected: Internet: {0}, Chat: {1}, Service: {2}", ConnectedToInternet, CommManager.Instance.IsConnected, PhotonNetwork.connected);
    }


    /// <summary>
    /// Recovers in stages, polled once per frame: it waits for verified internet while showing the
    /// lost-internet warning, then for chat, then for Photon, calling ConnectToPhoton whenever
    /// Photon is not already connecting. It does not rejoin a room; _isReconnecting makes the next
    /// OnJoinedLobby run HandleReconnection for that. It exits early whenever the app is quitting.
    /// </summary>
    private IEnumerator HandleDisconnection_Coroutine()
    {
        if (_isQuitting)
        {
            yield break;
        }

        _isReconnecting = true;
		// Clearing shard and scene means FullDestinationName no longer names the lost room; the
		// shard setter keeps the lost shard in PreviousShardName.
		CurrentShardName = SceneConstants.Shard.None;
        DestinationScene = SceneConstants.Scene.Empty;

        if (!UIManager.Instance.LoadingScreenUIInstance.IsShowing)
        {
            UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(true, 12f);
        }

        // Leaves any room scene while disconnected.
        LoadEmptyRoom();

        // There are several way for this method to get called. 
        // The main objective of this method is to check in which state the connection is and to update it when it gets back online.

        // First we check if the internet connection is there to reestablish connection
        while (!ConnectedToInternet)
        {
            OutputConnectionStatus();

            if (!UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.InternetLost))
            {
                StartCoroutine(ShowInternetConnectionLostWarning(0));
            }

            yield return null;

            if (_isQuitting)
            {
                yield break;
            }
        }

        // Second we check if the chat is up and reestablish it
        while (!CommManager.Instance.IsConnected)
        {
            OutputConnectionStatus();

            if (!UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.ReestablishingConnection))
            {
                ShowReestablishingConnectionWarning();
            }

            yield return null;

            if (_isQuitting)
            {
                yield break;
            }
        }

        // Photon is retried here only after the chat stage above has finished.
        while (!PhotonNetwork.connected)
        {
            OutputConnectionStatus();

            if (!PhotonNetwork.connecting)
            {
                ConnectToPhoton();
            }

            if (!UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.ReestablishingConnection))
            {
                ShowReestablishingConnectionWarning();
            }

            yield return null;

            if (_isQuitting)
            {
                yield break;
            }
        }

        // Reset back anything for the loading screen here
        if (UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.InternetLost) ||
            UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.ReestablishingConnection))
        {
            // Only these two warnings are hidden, so a warning shown for any other reason during
            // recovery stays up.
            UIManager.Instance.WarningScreensInstance.HideWarning();
        }
    }

    /// <summary>
    /// Each Stop helper accepts a null handle and clears the one it stops, so a second call has no
    /// effect.
    /// </summary>
    private void StopHandleDisconnectionCoroutine()
    {
        if (_reconnectionCoroutine != null)
        {
            StopCoroutine(_reconnectionCoroutine);
            _reconnectionCoroutine = null;
        }
    }

    private void StopHandleNoWifiCoroutine()
    {
        if (_noWifiCoroutine != null)
        {
            StopCoroutine(_noWifiCoroutine);
            _noWifiCoroutine = null;
        }
    }

    private void StopHandleMultiplePlayerLoginWarning()
    {
        if (_multipleLoginsCoroutine != null)
        {
            StopCoroutine(_multipleLoginsCoroutine);
            _multipleLoginsCoroutine = null;
        }
    }
    #endregion //

    #region LOGIN FLOW HANDLING
    /// <summary>
    /// Runs on the lobby join that follows a recovered connection. It clears the reconnecting flag,
    /// reloads player data and then, like the login flow, goes to character creation, the time-up
    /// handling, the name change, or a fresh shard poll and join. If the logged-in menu is showing,
    /// it only hides the loading screen and stays in the lobby.
    /// </summary>
    private void HandleReconnection()
    {
        _isReconnecting = false;

        if (!UIManager.Instance.LoadingScreenUIInstance.IsShowing)
        {
            UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(true, 12f);
        }

        PlayerDataManager.Instance.HasMembershipActive();

        PlayerDataManager.Instance.GetUserDataOnLogin(
            () =>
            {
                if (GameManager.Instance.GoToCharacterCreation)
                {
                    // Keep loading screen on, showign until loaded. show main UI manually
                    HandleGoToCharacterCreation(() =>
                    {
                        UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(false, 6f);
                    });
                }
                else if (PlayerDataManager.Instance.IsTimeUp)
                {
                    HandleTimeUp();
                }
                else if (PlayerDataManager.Instance.PlayerRequiresNameChange)
                {
                    HandleRequireNameChange();
                    UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(false, 6f);
                }
                else
                {
                    // If you've hidden the UI/menu shortcuts
                    if (UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing)
                    {
                        UIManager.Instance.LoadingScreenUIInstance.ShowLoadingScreen(false, 6f);
                        return;
                    }
                    // This is where we quickly hide the main UI since we're checking to join the initial server
                    UIManager.Instance.HideUI();
                    UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(false);

                    // Starts the population poll that ends in JoinPreferredServer.
                    ConnectToInitialShard();
                }
            },
            // Handle failure here
            () =>
            {
                TORBENIADebug.LogError("ShardManager.HandleReconnection - Failed reloading inventory on reconnection.");
                // On failure the player is left on a warning whose only button is the quit button.
                ShowReconnectionFailedWarning();
            }
            );
    }

    /// <summary>
    /// Runs on each lobby join outside recovery. Character creation comes first, then a pending
    /// room switch, which resumes and skips the rest; time-up ends the flow; otherwise the parent
    /// reminder runs and the player gets either the name change or the logged-in menu.
    /// </summary>
    private void HandleLoginFlow()
    {
        if (GameManager.Instance.GoToCharacterCreation)
        {
            HandleGoToCharacterCreation(null);
            return;
        }
        
        // A lobby join reached through SwitchRoom's LeaveRoom lands here and carries on with the
        // move.
        if (_isSwitchingRooms)
        {
            ResumeSwitchingRoom();
            return;
        }
        
        if (!PlayerDataManager.Instance.IsTimeUp)
        {
            HandleParentReminder();
        }
        else
        {
            HandleTimeUp();
            return;
        }

        if (PlayerDataManager.Instance.PlayerRequiresNameChange)
        {
            HandleRequireNameChange();
        }
        else
        {
            TORBENIADebug.Log("ShardManager.HandleLoginFlow - Existing account, showing logged-in menu");
            UIManager.Instance.LoggedInUIInstance.ShowLoggedInUI(true);
        }
    }

    /// <summary>
    /// Fetches all usernames first, then loads the scene named by DestinationScene in a coroutine
    /// and calls onLoaded, which may be null, once the load finishes.
    /// </summary>
    private void HandleGoToCharacterCreation(Action onLoaded)
    {
        TORBENIADebug.Log("ShardManager.HandleGoToCharacterCreation - Heading to CharacterCreation: Getting all names");
        PlayerDataManager.Instance.GetAllUsernames(() =>
            StartCoroutine(HandleGoToCharacterCreation_Coroutine(onLoaded)));
    }

    private IEnumerator HandleGoToCharacterCreation_Coroutine(Action onLoaded)
    {
        string levelToLoadName = SceneConstants.GetSceneName(DestinationScene);

        _loadLevelAsync = SceneManager.LoadSceneAsync(levelToLoadName);
        // Activation is allowed at once here, unlike in ResumeSwitchingRoom, so this load depends
        // neither on Update nor on being in a room.
        _loadLevelAsync.allowSceneActivation = true;

        yield return _loadLevelAsync;

        _loadLevelAsync = null;

        TORBENIADebug.Log("ShardManager.HandleGoToCharacterCreation - New account, loading character creation scene");

        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    /// <summary>
    /// The time-up warning appears whether the delete succeeds or fails, and the state is set to
    /// Disconnected at once without waiting for that result.
    /// </summary>
    private void HandleTimeUp()
    {
        PlayerDataManager.Instance.DeleteUserAfterTimeUp(onSuccess: ShowTimeUpWarning, onFailure: ShowTimeUpWarning);
        ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.Disconnected;
    }

    private void HandleParentReminder()
    {
        PlayerDataManager.Instance.ParentReminder();
    }

    private void HandleRequireNameChange()
    {
        PlayerDataManager.Instance.GetAllUsernames(() => UIManager.Instance.ChangeNameUIInstance.ShowChangeNameUI(true));
    }
    #endregion

    /// <summary>
    /// All four conditions must hold: carrier data in use, the cooldown since the last OK press
    /// over, and no warning showing. If OK was pressed at 10:00:00 UTC, the next qualifying check
    /// is the first 5-second tick after 10:05:00.
    /// </summary>
    private  bool ShouldShowNoWifiWarning
    {
        get
        {
            return ConnectedToInternetViaDataCarrier &&
                   DateTime.UtcNow > _noWifiWarningLastShown + new TimeSpan(0, 0, NO_WIFI_WARNING_COOLDOWN_SECONDS) &&
                   !UIManager.Instance.WarningScreensInstance.IsShowing &&
                   !UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.NoWifi);
        }
    }

    // If we get wifi again while waiting, fine, will just wait and skip this time - will catch this 5 seconds afterwards
    private IEnumerator ShouldShowNoWifiWarning_Coroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(NO_WIFI_COROUTINE_WAIT_FOR_SECONDS);
            if (ShouldShowNoWifiWarning)
            {
                ShowNoWifiWarning();
            }
        }
    }

    #region WARNINGS - POPUPS
    /// <summary>
    /// Static, so the click handler reaches the manager through Instance at click time; it stamps
    /// the cooldown start before hiding the warning.
    /// </summary>
    private readonly static WarningScreensUI.WarningScreenButtonInfo NOWIFI_OK_BUTTONINFO = new WarningScreensUI.WarningScreenButtonInfo {Key = WarningScreensUI.WarningButtonKeys.Ok, OnClick = () =>
    {
        Instance._noWifiWarningLastShown = DateTime.UtcNow;
        UIManager.Instance.WarningScreensInstance.HideWarning();
    }};
    private void ShowNoWifiWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.NoWifi,
            WarningScreensUI.WarningMessageKeys.NotConnectedToWifi,
            WarningScreensUI.WarningMessageKeys.UsingMobileData,
            NOWIFI_OK_BUTTONINFO, null);
    }

    private void ShowTimeUpWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.AccountNotApproved,
            WarningScreensUI.WarningMessageKeys.ParentDidNotApprove,
            WarningScreensUI.WarningMessageKeys.UnapprovedTimeHasExpired,
            WarningScreensUI.APPLICATIONQUIT_BUTTONINFO, null);
    }

    private void ShowReestablishingConnectionWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.ReestablishingConnection,
            WarningScreensUI.WarningMessageKeys.HoldOnWeAreReconnecting,
            WarningScreensUI.WarningMessageKeys.IfFailsTryAgainLater,
            WarningScreensUI.WarningLabelKeys.Retrying,
            WarningScreensUI.WarningLabelAnimation.Dots);
    }

    /// <summary>
    /// Shared by the Retry and OK buttons of the room-failure warnings: it goes back through
    /// GotoPreviousRoom and then hides the warning.
    /// </summary>
    public readonly static Action JOINROOMFAILED_BUTTON_ACTION = () =>
    {
        Instance.GotoPreviousRoom();
        UIManager.Instance.WarningScreensInstance.HideWarning();

    };

    private readonly static WarningScreensUI.WarningScreenButtonInfo JOINROOMFAILED_RETRY_BUTTONINFO = new WarningScreensUI.WarningScreenButtonInfo {Key = WarningScreensUI.WarningButtonKeys.Retry, OnClick = JOINROOMFAILED_BUTTON_ACTION};

    private readonly static WarningScreensUI.WarningScreenButtonInfo JOINROOMFAILED_OK_BUTTONINFO = new WarningScreensUI.WarningScreenButtonInfo {Key = WarningScreensUI.WarningButtonKeys.Ok, OnClick = JOINROOMFAILED_BUTTON_ACTION};

    /// <summary>
    /// Retry here does not repeat the same create; like the other room failures, it goes through
    /// GotoPreviousRoom.
    /// </summary>
    private void ShowPhotonCreateRoomFailedWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.ConnectionFailed,
            WarningScreensUI.WarningMessageKeys.FailToJoinRoom,
            WarningScreensUI.WarningMessageKeys.LetsRetry,
            JOINROOMFAILED_RETRY_BUTTONINFO, null);
    }

    private void ShowPhotonJoinRoomFailedWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.TransitionFailed,
            WarningScreensUI.WarningMessageKeys.FailToJoinRoom,
            WarningScreensUI.WarningMessageKeys.LetsRetry,
            JOINROOMFAILED_RETRY_BUTTONINFO,null);
    }

    private void ShowPhotonJoinFullGameFailedWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.TransitionFailed,
            WarningScreensUI.WarningMessageKeys.RoomFull,
            WarningScreensUI.WarningMessageKeys.TakingYouBackToAnotherRoom,
            JOINROOMFAILED_OK_BUTTONINFO, null);
    }

    /// <summary>
    /// The delay lets a brief drop recover unseen, because the warning appears only if internet is
    /// still unverified when the delay ends. HandleDisconnection_Coroutine passes 0, and
    /// OnInternetStatusChanged passes 2 seconds.
    /// </summary>
    private IEnumerator ShowInternetConnectionLostWarning(float delayBeforeShowingWarning)
    {
        yield return new WaitForSeconds(delayBeforeShowingWarning);
        if (!ConnectedToInternet)
        {
            UIManager.Instance.WarningScreensInstance.ShowWarning(
                WarningScreensUI.WarningTitles.InternetLost,
                WarningScreensUI.WarningMessageKeys.InternetConnectionLost,
                WarningScreensUI.WarningMessageKeys.CheckInternetConnection,
                WarningScreensUI.APPLICATIONQUIT_BUTTONINFO, null);
        }
    }

    /// <summary>
    /// Shown when chat reports that the same player has logged in more than once; the only button
    /// quits the app.
    /// </summary>
    private void ShowMultiplePlayerLoginWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.MultipleLogin,
            WarningScreensUI.WarningMessageKeys.MultipleLoginDetected,
            WarningScreensUI.WarningMessageKeys.MultipleLoginCloseButton,
            WarningScreensUI.APPLICATIONQUIT_BUTTONINFO, null);
    }

    private void ShowReconnectionFailedWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.ConnectionFailed,
            WarningScreensUI.WarningMessageKeys.LoginFailed,
            WarningScreensUI.WarningMessageKeys.PleaseTryLater,
            WarningScreensUI.APPLICATIONQUIT_BUTTONINFO, null);
    }

    private void ShowAccountClosedWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.AccountNotApproved,
            WarningScreensUI.WarningMessageKeys.ParentDidNotApprove,
            WarningScreensUI.WarningMessageKeys.AccountClosed,
            WarningScreensUI.APPLICATIONQUIT_BUTTONINFO, null);
    }
    #endregion

    #region PHOTON: TORBENIA Game Service (Photon Server) CALLBACKS
    public override void OnConnectedToMaster()
    {
        base.OnConnectedToMaster();
        TORBENIADebug.Log("ShardManager.OnConnectedToMaster");
    }

    /// <summary>
    /// Each connection starts the room-list poll and keeps its handle so that
    /// OnDisconnectedFromPhoton can stop it.
    /// </summary>
    public override void OnConnectedToPhoton()
    {
        base.OnConnectedToPhoton();
        TORBENIADebug.Log("ShardManager.OnConnectedToService");

        _getAvailableRoomsCoroutine = StartCoroutine(GetAvailableRooms());
        ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.ConnectedToPhoton;
    }

    /// <summary>
    /// With autoJoinLobby this follows both the first connection and every LeaveRoom, so it is the
    /// point that chooses between recovery and normal login, and normal login includes any pending
    /// room switch.
    /// </summary>
    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        TORBENIADebug.LogFormat("ShardManager.OnJoinedLobby - Joined default lobby: {0}", PhotonNetwork.lobby.Name);

        if (_isReconnecting)
        {
            HandleReconnection();
        }
        else
        {
            HandleLoginFlow();
        }
    }

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
        TORBENIADebug.LogFormat("ShardManager.OnCreatedRoom - Joining created room '{0}' now", PhotonNetwork.room.name);
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        TORBENIADebug.LogFormat("ShardManager.OnJoinedRoom - Joined room '{0}'", PhotonNetwork.room.name);
    }

    public override void OnLeftRoom()
    {
        base.OnLeftRoom();
        TORBENIADebug.LogFormat("ShardManager.OnLeftRoom - In a lobby right now? {0}", PhotonNetwork.insideLobby);
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        base.OnConnectionFail(cause);
        TORBENIADebug.LogErrorFormat("ShardManager.OnConnectionFail - Cause: {0}", cause);
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        base.OnFailedToConnectToPhoton(cause);
        TORBENIADebug.LogError(string.Format("ShardManager.OnFailedToConnectToService - Cause: {0}", cause));
    }

    /// <summary>
    /// Steps run in order: the room poll stops, listeners hear of the drop, and then the drop is
    /// judged. It counts as unexpected unless it was forced or the purchase flag is set, and only
    /// then does recovery start. The forced flag is reset after every callback.
    /// </summary>
    public override void OnDisconnectedFromPhoton()
    {
        base.OnDisconnectedFromPhoton();

        if (_getAvailableRoomsCoroutine != null)
        {
            StopCoroutine(_getAvailableRoomsCoroutine);
            _getAvailableRoomsCoroutine = null;
        }

        TORBENIADebug.Log("ShardManager.OnDisconnectedFromService");

        if (OnDisconnectedFromPhotonServer != null)
        {
            OnDisconnectedFromPhotonServer();
        }

        bool unexpectedDisconnect = !_forcedDisconnect;
        if (PlayerDataManager.Instance.IAPPurchaseAttempt)
        {
            unexpectedDisconnect = false;
        }
        if (unexpectedDisconnect)
        {
            HandlePhotonDisconnection();
        }
        
        _forcedDisconnect = false;
        ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.ConnectedToPlayFab;
    }

    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonCreateRoomFailed(codeAndMsg);

        ShowPhotonCreateRoomFailedWarning();
        TORBENIADebug.LogError(string.Format("ShardManager.OnServiceCreateRoomFailed"));
    }

    /// <summary>
    /// The first entry of codeAndMsg is the Photon error code. A full room is marked full in the
    /// cache so GetPreferredRoom will not choose it again. With no usable previous room the player
    /// is moved to another room without a warning; otherwise a warning explains the move, and its
    /// OK button calls GotoPreviousRoom. Other errors show a retry warning.
    /// </summary>
    public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        base.OnPhotonJoinRoomFailed(codeAndMsg);
        int returnCode = int.Parse(codeAndMsg[0].ToString());
        if (returnCode == ErrorCode.GameFull)
        {
            if (TorbeniaRooms.ContainsKey(FullDestinationName))
            {
                // Setting the player count to capacity gives a ratio of 1, above the 0.8 limit.
                TorbeniaRooms[FullDestinationName].TotalPlayerCount = TorbeniaRooms[FullDestinationName].MaxPlayersInRoom;
            }

            if ((PreviousShardName==SceneConstants.Shard.None) || !SceneConstants.IsRoomScene(PreviousScene))
            {
                TORBENIADebug.Log("ShardManager.OnServiceJoinRoomFailed - Failed to join room right away, taking care of it without showing a warning");
                GotoPreviousRoom();
            }
            else
            {
                TORBENIADebug.LogWarningFormat("ShardManager.OnServiceJoinRoomFailed - Game Full: Failed to go from {0}_{1} to {2}_{3} ", PreviousShardName,PreviousScene,CurrentShardName,DestinationScene);
                ShowPhotonJoinFullGameFailedWarning();
            }
        }
        else
        {
            ShowPhotonJoinRoomFailedWarning();
            TORBENIADebug.LogErrorFormat("ShardManager.OnServiceJoinRoomFailed");
        }
    }

    public override void OnPhotonMaxCccuReached()
    {
        base.OnPhotonMaxCccuReached();
        TORBENIADebug.LogWarning("ShardManager.OnServiceMaxCccuReached");
    }

    /// <summary>
    /// Only logged; the room list is read by the GetAvailableRooms poll instead.
    /// </summary>
    public override void OnReceivedRoomListUpdate()
    {
        TORBENIADebug.Log("ShardManager.OnReceivedRoomListUpdate");
    }

    public override void OnLeftLobby()
    {
        base.OnLeftLobby();
        TORBENIADebug.Log("ShardManager.OnLeftLobby");
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);
        TORBENIADebug.LogFormat("ShardManager.OnServicePlayerConnected - Player: {0}", newPlayer.ToStringFull());
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer disconnectedPlayer)
    {
        base.OnPhotonPlayerDisconnected(disconnectedPlayer);
        TORBENIADebug.LogFormat("ShardManager.OnServicePlayerDisconnected - Player: {0}", disconnectedPlayer.ToStringFull());
    }

    public override void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        base.OnMasterClientSwitched(newMasterClient);
        TORBENIADebug.LogFormat("ShardManager.OnMasterClientSwitched - New master client is: {0}", newMasterClient.name);
    }

    public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        base.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
        TORBENIADebug.Log("ShardManager.OnServiceCustomRoomPropertiesChanged");
    }

    public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        base.OnPhotonPlayerPropertiesChanged(playerAndUpdatedProps);
        TORBENIADebug.Log("ShardManager.OnServicePlayerPropertiesChanged");
    }

    public override void OnUpdatedFriendList()
    {
        base.OnUpdatedFriendList();
        TORBENIADebug.Log("ShardManager.OnUpdatedFriendList");
    }

    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        base.OnCustomAuthenticationFailed(debugMessage);
        TORBENIADebug.LogError("ShardManager.OnCustomAuthenticationFailed");
    }

    public override void OnWebRpcResponse(ExitGames.Client.Photon.OperationResponse response)
    {
        base.OnWebRpcResponse(response);
        TORBENIADebug.Log("ShardManager.OnWebRpcResponse");
    }

    public override void OnOwnershipRequest(object[] viewAndPlayer)
    {
        base.OnOwnershipRequest(viewAndPlayer);
        TORBENIADebug.LogWarning("ShardManager.OnOwnershipRequest");
    }
    #endregion

    #region NEW INTERNET REACHABILITY VERIFIER
    /// <summary>
    /// Acts only while the connection state is Disconnected, since during play the recovery
    /// coroutine handles lost internet. When internet returns it hides whatever warning is showing.
    /// </summary>
    private void OnInternetStatusChanged(InternetReachabilityVerifier.Status newStatus)
    {
        if (ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.Disconnected)
        {
            if (!ConnectedToInternet)
            {
                if (!UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.InternetLost))
                {
                    StartCoroutine(ShowInternetConnectionLostWarning(2f));
                }
            }
            else
            {
                UIManager.Instance.WarningScreensInstance.HideWarning();
            }
        }
    }
    #endregion
}
