/*
 * Keeps one Photon Chat connection for the game as a state machine that Update advances each
 * frame. RetryConnecting calls ConnectService, and OnConnected moves to StartSubscribing.
 * RefreshChannelSubscriptions then works out and sends the channel changes and moves to
 * IsSubscribing. The OnSubscribed and OnUnsubscribed callbacks drain the pending lists until
 * CheckIfSubscribedToAllChannels enters Connected, where the full friend status is republished at
 * intervals. A room change reported by ApplicationManager starts or restarts this pass, and the
 * flags set by DisconnectService decide in OnDisconnected whether to reconnect and whether to
 * raise the unexpected-disconnect event.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using ExitGames.Client.Photon.Chat;
using TORBENIA.GeneralExtensions;
using UnityEngine;

/// <summary>
/// Acts as the ChatClient's IChatClientListener. Awake stores the most recently awoken instance in
/// the static Instance, so a second copy replaces the first.
/// </summary>
public class CommManager : MonoBehaviour, IChatClientListener
{
    /// <summary>
    /// Raised once for each accepted channel message, with the channel, the sender and the payload.
    /// The payload is null when the message is not a byte array.
    /// </summary>
    public event System.Action<string, string, byte[]> OnPublicMessageReceived;
    /// <summary>
    /// Raised with the sender and byte payload for private messages not sent by this player, and
    /// only while Connected.
    /// </summary>
    public event System.Action<string, byte[]> OnPrivateMessageReceived;
    /// <summary>
    /// Raised with a full FriendStatus when a Friend-typed status payload arrives. When no payload
    /// came, it carries a FriendStatus holding only the numeric status.
    /// </summary>
    public event System.Action<string, FriendStatus> OnFriendStatusUpdateReceived;
    /// <summary>
    /// Raised from OnDisconnected unless the disconnect was flagged as forced.
    /// </summary>
    public event System.Action OnUnexpectedServiceDisconnect;
    /// <summary>
    /// Raised when this player's own Online status arrives with PingReply set, just before a
    /// disconnect that does not reconnect.
    /// </summary>
    public event System.Action OnMultiplePlayerLoginsDetected;
    
    /// <summary>
    /// Base name of the global channel; GetActualChannelName adds the game prefix before it is
    /// used.
    /// </summary>
    private const string COMM_CHANNEL_GLOBAL = "Global";
    // The amount of time that we wait before resending friend status updates (in seconds)
    private const int STATUS_REFRESH_INTERVAL = 10;
    
    // The components used for connecting to the Photon Chat service
    private static CommManager _instance;
    /// <summary>
    /// Created once in Awake with this object as listener. The callbacks below are delivered while
    /// Update pumps it with Service.
    /// </summary>
    private ChatClient _chatClient;
    // Internal flags used to track the connection state of this Manager
    private ManagerConnectionState _connectionState = ManagerConnectionState.Disconnected;
    /// <summary>
    /// Time.time of the last ConnectionState assignment. The periodic friend status timer measures
    /// from it, so any state change restarts that timer.
    /// </summary>
    private float _connectionStateStartTime;
    // Internal flags used to track which channels we should be subscribed to
    private List<string> _eligibleChannels;
    /// <summary>
    /// Channels still awaiting an unsubscribe result, paired with _eligibleChannels for channels
    /// awaiting a subscribe result. DetectChannelChanges fills both, the callbacks drain them, and
    /// Connected is entered only when both are empty.
    /// </summary>
    private List<string> _unnecessaryChannels;
    // Internal state containing additional reconnection logic for the Service
    private bool _automaticallyReconnect;
    /// <summary>
    /// Read only in OnDisconnected. A true _forcedDisconnect suppresses
    /// OnUnexpectedServiceDisconnect, and _automaticallyReconnect chooses RetryConnecting over
    /// Disconnected. ResetInternalState restores them to false and true after every disconnect, so
    /// each setting applies to one disconnect only.
    /// </summary>
    private bool _forcedDisconnect;
    
    /// <summary>
    /// Returns the last instance that ran Awake, or null before any has.
    /// </summary>
    public static CommManager Instance
    {
        get { return _instance; }
    }
    

    // Unity Methods

    private void Awake()
    {
        _instance = this;
        
        // The state is written to the field rather than the property, so this initial value is not
        // logged. ResetInternalState then creates empty channel lists and sets the default
        // reconnect flags.
        _chatClient = new ChatClient(this);
        _connectionState = ManagerConnectionState.Disconnected;
        ResetInternalState();
    }

    private void Start()
    {
        // Room changes reported by ApplicationManager drive connecting and resubscribing; see
        // OnConnectionStateChanged.
        ApplicationManager.Instance.OnConnectionStateChanged += OnConnectionStateChanged;
    }

    private void OnDestroy()
    {
        // Removes the handler added in Start so the destroyed manager is no longer called back.
        ApplicationManager.Instance.OnConnectionStateChanged -= OnConnectionStateChanged;
    }

    private void OnApplicationQuit()
    {
        // If a disconnect is reported after quitting begins, it ends in Disconnected without
        // reconnecting and without raising OnUnexpectedServiceDisconnect.
        _automaticallyReconnect = false;
        _forcedDisconnect = true;
    }

    private void Update()
    {
        // Takes one step per frame. RetryConnecting calls ConnectService again every frame until
        // an attempt starts, and StartSubscribing runs its one-shot subscription pass. The waiting
        // states only pump the client with Service so that its callbacks can move the state on.
        switch (ConnectionState)
        {
            case ManagerConnectionState.Disconnected:
                // No-op
                break;
            case ManagerConnectionState.RetryConnecting:
                ConnectService();
                break;
            case ManagerConnectionState.IsConnecting:
                _chatClient.Service();
                break;
            case ManagerConnectionState.StartSubscribing:
                RefreshChannelSubscriptions();
                break;
            case ManagerConnectionState.IsSubscribing:
                _chatClient.Service();
                break;
            case ManagerConnectionState.Connected:
                // Sends the full friend status on each frame that crosses a
                // STATUS_REFRESH_INTERVAL boundary measured from entering Connected.
                UpdateFriendsWithFullStatusDataPeriodically();
                _chatClient.Service();
                break;
            default:
                TORBENIADebug.LogErrorFormat("CommManager.Update - Connection state '{0}' is not being handled", ConnectionState);
                break;
        }
    }
    

    // Private types and methods

    private void OnConnectionStateChanged(GameConstants.ConnectionState gameState)
    {
        // Only ConnectedToRoom is acted on. From Disconnected it starts a connection, and from
        // Connected it republishes friend status and runs a new subscription pass; in every other
        // state the change is ignored.
        if (gameState == GameConstants.ConnectionState.ConnectedToRoom)
        {
            if (ConnectionState == ManagerConnectionState.Disconnected)
            {
                ConnectService();
            }
            else if (ConnectionState == ManagerConnectionState.Connected)
            {
                UpdateFriendsWithFriendStatusData();
                // The next Update sees StartSubscribing and runs RefreshChannelSubscriptions.
                ConnectionState = ManagerConnectionState.StartSubscribing;
            }
        }
    }
    
    private ManagerConnectionState ConnectionState
    {
        get { return _connectionState; }
        // Every assignment is logged and restamps _connectionStateStartTime, even when the new
        // value equals the old one.
        set
        {
            TORBENIADebug.LogFormat("CommManager.ConnectionState - {0} -> {1}", _connectionState, value);
            _connectionState = value;
            _connectionStateStartTime = Time.time;
        }
    }

    private string GlobalChannelName
    {
        get { return GetActualChannelName(COMM_CHANNEL_GLOBAL); }
    }

    /// <summary>
    /// Joins the game prefix and the name, adding '@' and the suffix only when the suffix is
    /// non-empty. For example, name Lobby with suffix P7 gives the prefix followed by Lobby@P7,
    /// while a null or empty suffix gives the prefix followed by Lobby.
    /// </summary>
    private string GetActualChannelName(string channelName, string channelSuffix = "")
    {
        var actualChannel = string.Format("{0}{1}", GameSettings.COMM_MANAGER_CHANNEL_PREFIX, channelName);
        if (!string.IsNullOrEmpty(channelSuffix))
        {
            actualChannel = string.Format("{0}@{1}", actualChannel, channelSuffix);
        }

        return actualChannel;
    }

    /// <summary>
    /// Clears the per-connection bookkeeping: fresh empty channel lists, reconnect on, forced off
    /// and a new start time. It does not change _connectionState.
    /// </summary>
    private void ResetInternalState()
    {
        _connectionStateStartTime = Time.time;
        _eligibleChannels = new List<string>();
        _unnecessaryChannels = new List<string>();
        _automaticallyReconnect = true;
        _forcedDisconnect = false;
    }

    /// <summary>
    /// Makes one connection attempt. With no internet, or when Connect returns false, it sets
    /// RetryConnecting so that Update calls it again next frame. Otherwise it waits in IsConnecting
    /// for OnConnected.
    /// </summary>
    private void ConnectService()
    {
        if (ShardManager.Instance.InternetStatus == ShardManager.DataConnectionStatus.Disconnected)
        {
            TORBENIADebug.LogFormat("CommManager.ConnectService - Internet is unavailable");
            ConnectionState = ManagerConnectionState.RetryConnecting;
            return;
        }
        
        // Obtain the login data used for connecting to the service
        var playfabID = PlayerDataManager.Instance.PlayFabId;
        var photonToken = PlayerDataManager.Instance.PhotonAuthenticationToken;
        // Authentication type is None with the PlayFab ID as UserId; the ID and the token are also
        // sent as the username and token parameters.
        var authValues = new AuthenticationValues
        {
            AuthType = CustomAuthenticationType.None,
            UserId = playfabID
        };
        authValues.AddAuthParameter("username", playfabID);
        authValues.AddAuthParameter("token", photonToken);

        // Attempt to connect to the Photon Chat service
        var connectionCommenced = _chatClient.Connect("YOUR_PHOTON_CHAT_APP_ID",
            "1.0", authValues);
        // A false return is handled only by retrying next frame through RetryConnecting.
        if (!connectionCommenced)
        {
            TORBENIADebug.LogWarningFormat("CommManager.ConnectService - Failed while attempting to connect to Chat Service with PID: '{0}', retrying again...", playfabID);
            ConnectionState = ManagerConnectionState.RetryConnecting;
            return;
        }
            
        TORBENIADebug.LogFormat("CommManager.ConnectService - Attempting to connect to Chat Service with PID: '{0}'", playfabID);
        ConnectionState = ManagerConnectionState.IsConnecting;

        // Otherwise OnConnected() will be called after successfully connecting to the service
    }

    /// <summary>
    /// Stores both flags before Disconnect so that OnDisconnected can read them. With the argument
    /// order (forced, reconnect): true,true reconnects silently; false,true reconnects and raises
    /// OnUnexpectedServiceDisconnect; true,false stays disconnected silently.
    /// </summary>
    private void DisconnectService(bool forcedDisconnect, bool automaticallyReconnect)
    {
        _forcedDisconnect = forcedDisconnect;
        _automaticallyReconnect = automaticallyReconnect;

        // This will lead to an OnDisconnected callback after the connection is gracefully closed
        _chatClient.Disconnect();
        
        // Clear any leftover channel objects, their details will be refreshed upon reconnection
        _chatClient.PrivateChannels.Clear();
        _chatClient.PublicChannels.Clear();
    }

    /// <summary>
    /// True only on the frame where the time since the last state change crosses a multiple of
    /// STATUS_REFRESH_INTERVAL. Example: 20.01 s now with a deltaTime of 0.02 gives 19.99 s one
    /// frame earlier. The int cast happens before the division, giving 20 and 19, so 20/10 = 2
    /// against 19/10 = 1 and it fires. On the next frame both give 2 and it does not.
    /// </summary>
    private bool ShouldUpdateFriendsWithFullStatusData
    {
        get
        {
            // Determine if the last somewhat significant interval has passed
            var durationOnConnection = Time.time - _connectionStateStartTime;
            var durationOneFrameAgo = durationOnConnection - Time.deltaTime;
            var numIntervalsToCurrentDuration = (int) durationOnConnection / STATUS_REFRESH_INTERVAL;
            var numIntervalsToOneFrameAgo = (int) durationOneFrameAgo / STATUS_REFRESH_INTERVAL;

            return numIntervalsToOneFrameAgo < numIntervalsToCurrentDuration;
        }
    }
    
    /// <summary>
    /// Publishes Online with an OnlineStatus payload carrying the ping flag. False is the
    /// announcement made when Connected is reached; true is the reply sent from OnStatusUpdate when
    /// this player's own non-ping status arrives.
    /// </summary>
    private void UpdateAllWithOnlineStatusData(bool ping)
    {
        // This should only be called when we are connected to the service
        var status = CommConstants.Status.Online;
        TORBENIADebug.LogFormat("CommManager.UpdateAllWithOnlineStatusData - Updating Chat Status to: {0} - Checking for multiple logins, ping: {1}", status, ping);

        var onlineStatus = new OnlineStatus { PingReply = ping };
        _chatClient.SetOnlineStatus((int) status, onlineStatus.Serialize());
    }
    
    /// <summary>
    /// Publishes Online with a full FriendStatus built from ShardManager and PlayerDataManager.
    /// With an empty friend list nothing is sent, not even the plain Online status.
    /// </summary>
    private void UpdateFriendsWithFriendStatusData()
    {
        // Only update our friends with a full update if we actually have some
        if (FriendsManager.Instance.FriendList.Count <= 0)
        {
            return;
        }
        
        var status = CommConstants.Status.Online;
        TORBENIADebug.LogFormat("CommManager.UpdateFriendsWithFriendStatusData - Updating Chat Status to: {0} - Sending friend status data", status);

        var friendStatus = new FriendStatus
        {
            Status = status,
            EnvironmentName = GameSettings.COMM_MANAGER_FRIEND_ENVIRONMENT,
            ShardName = ShardManager.Instance.CurrentShardName,
            RoomName = ShardManager.Instance.DestinationScene,
            RoomFullnessPercentage = ShardManager.Instance.RoomPercentageFull,
            PlayerSince = PlayerDataManager.Instance.PlayerSince,
            CharacterVisualData = PlayerDataManager.Instance.CharacterVisualDataInstance,
            IsMember = PlayerDataManager.Instance.IsMember
        };
        _chatClient.SetOnlineStatus((int) status, friendStatus.Serialize());
    }
    
    private void UpdateFriendsWithFullStatusDataPeriodically()
    {
        if (ShouldUpdateFriendsWithFullStatusData)
        {
            UpdateFriendsWithFriendStatusData();
        }
    }
    
    /// <summary>
    /// Runs once per pass from Update and refuses to run outside StartSubscribing. It sends one
    /// Unsubscribe batch and one Subscribe batch for the lists that DetectChannelChanges filled.
    /// </summary>
    private void RefreshChannelSubscriptions()
    {
        TORBENIADebug.Log("CommManager.RefreshChannelSubscriptions - Updating channel subscriptions");
        if (ConnectionState != ManagerConnectionState.StartSubscribing)
        {
            LogConnectionStateError(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.StartSubscribing);
            return;
        }
        
        DetectChannelChanges();

        // Perform the subscription operations
        if (_unnecessaryChannels.Count > 0)
        {
            var unsubscribeLog = new StringBuilder();
            unsubscribeLog.AppendFormat("CommManager.RefreshChannelSubscriptions - Unsubscribing from {0} channel(s):", _unnecessaryChannels.Count);
            foreach (var channel in _unnecessaryChannels)
            {
                unsubscribeLog.AppendFormat("\n- {0}", channel);
            }
            TORBENIADebug.Log(unsubscribeLog.ToString());
            
            // Results come back as OnUnsubscribed and OnSubscribed callbacks, which remove each
            // reported channel from these lists.
            _chatClient.Unsubscribe(_unnecessaryChannels.ToArray());
        }
        
        if (_eligibleChannels.Count > 0)
        {
            var subscribeLog = new StringBuilder();
            subscribeLog.AppendFormat("CommManager.RefreshChannelSubscriptions - Subscribing to {0} channel(s):", _eligibleChannels.Count);
            foreach (var channel in _eligibleChannels)
            {
                subscribeLog.AppendFormat("\n+ {0}", channel);
            }
            TORBENIADebug.Log(subscribeLog.ToString());
            
            _chatClient.Subscribe(_eligibleChannels.ToArray());
        }

        ConnectionState = ManagerConnectionState.IsSubscribing;
        
        // Channel life cycle notifications may be received now depending on which channels were un / subscribed from,
        // these callbacks will check if this Manager should advance to the next ConnectionState. If we aren't subscribing
        // or unsubscribing from any channels then just advancing ahead to the next ConnectionState right away.
        CheckIfSubscribedToAllChannels();
    }

    /// <summary>
    /// Adds to the pending lists rather than replacing them. Every public channel other than global
    /// (compared ignoring case) is first marked for unsubscribe, then the shard and room channels
    /// for the current ShardManager values are taken back out or queued for subscribe. Example:
    /// subscribed to global and an old room channel with a new room destination gives an
    /// unsubscribe of the old room and a subscribe to the new room. The shard channel is kept if
    /// already subscribed, or queued if not.
    /// </summary>
    private void DetectChannelChanges()
    {
        // Determine which channels we should be subscribed to and unsubscribed from
        var currentChannels = new List<string>(_chatClient.PublicChannels.Keys);

        foreach (var channel in currentChannels)
        {
            if (string.Compare(channel, GlobalChannelName, true) != 0)
            {
                _unnecessaryChannels.Add(channel);
            }
        }

        if (!currentChannels.Contains(GlobalChannelName))
        {
            _eligibleChannels.Add(GlobalChannelName);
        }
        
        // Our current shard & destination channel are final at this point
        var currentShardName = ShardManager.Instance.CurrentShardName;
        var destinationShardName = ShardManager.Instance.CurrentShardName;
        var currentShardChannel = GetActualChannelName(currentShardName.ToString());
        var destinationShardChannel = GetActualChannelName(destinationShardName.ToString());
        if (currentShardName != SceneConstants.Shard.None)
        {
            if (currentShardName == destinationShardName)
            {
                // We are staying in the same shard, this now means that we should be subscribed to it
                if (_unnecessaryChannels.Contains(destinationShardChannel))
                {
                    _unnecessaryChannels.Remove(destinationShardChannel);
                }
            }
            else
            {
                // The destination is the newly joined channel, this now means that we should not be subscribed to the current shard
                if (!_unnecessaryChannels.Contains(currentShardChannel))
                {
                    _unnecessaryChannels.Add(currentShardChannel);
                }
            }
        }

        if (destinationShardName != SceneConstants.Shard.None)
        {
            // Always subscribe to the destination as its a newly joined channel
            if (!currentChannels.Contains(destinationShardChannel) && !_eligibleChannels.Contains(destinationShardChannel))
            {
                _eligibleChannels.Add(destinationShardChannel);
            }
        }
        
        // Our destination room channel is final at this point
        var destinationRoomName = ShardManager.Instance.DestinationScene.ToString();
        var destinationRoomPlayerID = ShardManager.Instance.DestinationPlayerRoomPlayerID;
        var destinationRoomChannel = GetActualChannelName(destinationRoomName, destinationRoomPlayerID);
        
        // If the connected destination is a new room, ensure we subscribe to the new room
        if (SceneConstants.IsRoomScene(destinationRoomName) || SceneConstants.IsMinigameScene(destinationRoomName))
        {
            if (_unnecessaryChannels.Contains(destinationRoomChannel))
            {
                _unnecessaryChannels.Remove(destinationRoomChannel);
            }

            if (!currentChannels.Contains(destinationRoomChannel) && !_eligibleChannels.Contains(destinationRoomChannel))
            {
                _eligibleChannels.Add(destinationRoomChannel);
            }
        }
    }

    /// <summary>
    /// Both lists being empty means every requested change has reported back. Failed subscriptions
    /// are also removed in OnSubscribed, so they count as done. On completion it announces Online
    /// with ping false, updates the application state and then enters Connected.
    /// </summary>
    private void CheckIfSubscribedToAllChannels()
    {
        if (_unnecessaryChannels.Count == 0 && _eligibleChannels.Count == 0)
        {
            UpdateAllWithOnlineStatusData(false);
            UpdateApplicationState();
            ConnectionState = ManagerConnectionState.Connected;
        }
    }

    /// <summary>
    /// Moves the application to ConnectedToChannels only when the global, current shard and
    /// destination room channels are all in PublicChannels. Otherwise the application state is left
    /// unchanged, although this manager still reaches Connected.
    /// </summary>
    private void UpdateApplicationState()
    {
        var currentChannels = new List<string>(_chatClient.PublicChannels.Keys);
        if (currentChannels.Contains(GlobalChannelName) && 
            currentChannels.Contains(GetActualChannelName(ShardManager.Instance.CurrentShardName.ToString())) &&
            currentChannels.Contains(GetActualChannelName(ShardManager.Instance.DestinationScene.ToString(), ShardManager.Instance.DestinationPlayerRoomPlayerID)))
        {
            ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.ConnectedToChannels;
            TORBENIADebug.Log("CommManager.UpdateApplicationState - Updating Game State to ConnectedToChannels");
        }
    }
    
    /// <summary>
    /// Drops the message with an error log unless Connected; otherwise the output of the message's
    /// Serialize is published to the channel.
    /// </summary>
    private void SendPublicMessage<T>(string channel, T message)
        where T : CommMessageBase
    {
        if (!IsConnected)
        {
            LogConnectionStateError(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.Connected);
            return;
        }

        _chatClient.PublishMessage(channel, message.Serialize());
    }
    
    /// <summary>
    /// Same text as LogConnectionStateError but at warning level. It is used by the subscribe
    /// callbacks, where calls outside the expected state are anticipated.
    /// </summary>
    private void LogConnectionStateWarning(string methodName, ManagerConnectionState validConnectionState)
    {
        TORBENIADebug.LogWarningFormat("CommManager.{0} - This method should only be called when in the {1} state, current state {2}", methodName, validConnectionState, ConnectionState);
    }

    private void LogConnectionStateError(string methodName, ManagerConnectionState validConnectionState)
    {
        TORBENIADebug.LogErrorFormat("CommManager.{0} - This method should only be called when in the {1} state, current state {2}", methodName, validConnectionState, ConnectionState);
    }


    // Public types and methods

    public void SendGlobalPublicMessage<T>(T message)
        where T : CommMessageBase
    {
        SendPublicMessage(GlobalChannelName, message);
    }
    
    public void SendShardPublicMessage<T>(T message)
        where T : CommMessageBase
    {
        // Shard channel names have no suffix, matching the form DetectChannelChanges subscribes
        // to.
        var channel = GetActualChannelName(ShardManager.Instance.CurrentShardName.ToString());
        SendPublicMessage(channel, message);
    }
    
    public void SendRoomPublicMessage<T>(T message)
        where T : CommMessageBase
    {
        // Uses the same name plus player ID form as the room channel subscription, so the message
        // reaches the channel this client joined.
        var channel = GetActualChannelName(ShardManager.Instance.DestinationScene.ToString(), 
            ShardManager.Instance.DestinationPlayerRoomPlayerID);
        SendPublicMessage(channel, message);
    }
    
    public void SendPrivateMessage<T>(string recipientPlayFabID, T message)
        where T : CommMessageBase
    {
        // We should be filtering self-sent messages at the moment, there is a request to get support for this being
        // a configurable option per client that gets flagged when connecting to the service
        if (PlayerDataManager.Instance.PlayFabId.AreEqualIgnoreCase(recipientPlayFabID))
        {
            TORBENIADebug.Log("CommManager.SendPrivateMessage - Attempting to send message to ourselves! Message will not be sent.");
            return;
        }

        if (!IsConnected)
        {
            LogConnectionStateError(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.Connected);
            return;
        }

        _chatClient.SendPrivateMessage(recipientPlayFabID, message.Serialize());
    }

    /// <summary>
    /// Requires Connected. A null or empty list is a silent no-op; otherwise the IDs go to
    /// ChatClient.AddFriends, and their status changes later arrive in OnStatusUpdate.
    /// </summary>
    public void SubscribeFriendsStatusUpdates(List<string> friendPlayFabIDs)
    {
        if (!IsConnected)
        {
            LogConnectionStateError(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.Connected);
            return;
        }
        
        // There is no explicit callback for this, so just let the user know that friends were added to the subscriptions list
        if (friendPlayFabIDs == null || friendPlayFabIDs.Count == 0)
        {
            return;
        }
        
        TORBENIADebug.LogFormat("CommManager.SubscribeFriendsStatusUpdates - Subscribing to {0} friend(s)", friendPlayFabIDs.Count);
        
        _chatClient.AddFriends(friendPlayFabIDs.ToArray());
    }
    
    /// <summary>
    /// Mirrors SubscribeFriendsStatusUpdates: requires Connected, a null or empty list does
    /// nothing, and otherwise the IDs go to RemoveFriends.
    /// </summary>
    public void UnsubscribeFriendsStatusUpdates(List<string> friendPlayFabIDs)
    {
        if (!IsConnected)
        {
            LogConnectionStateError(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.Connected);
            return;
        }
        
        // There is no explicit callback for this, so just let the user know that friends were removed from the subscriptions list
        if (friendPlayFabIDs == null || friendPlayFabIDs.Count == 0)
        {
            return;
        }
        
        TORBENIADebug.LogFormat("CommManager.UnsubscribeFriendsStatusUpdates - Unsubscribing to {0} friend(s)", friendPlayFabIDs.Count);
        
        _chatClient.RemoveFriends(friendPlayFabIDs.ToArray());
    }

    public bool IsConnected
    {
        get { return ConnectionState == ManagerConnectionState.Connected; }
    }
    
    /// <summary>
    /// Builds a new list on each call, empty unless Connected, so callers can change it without
    /// touching the client's channel table.
    /// </summary>
    public List<string> CurrentPublicChannels
    {
        get
        {
            var allActiveChannels = new List<string>();
            if (IsConnected)
            {
                allActiveChannels.AddRange(_chatClient.PublicChannels.Keys);
            }

            return allActiveChannels;
        }
    }

    // For debugging purposes
    // Force reconnection to the service
    public void ForceReconnectService()
    {
        // Forced with reconnect: the client comes back through RetryConnecting and no
        // unexpected-disconnect event is raised.
        DisconnectService(true, true);
    }
    
    /// <summary>
    /// Not forced, so OnDisconnected raises OnUnexpectedServiceDisconnect before reconnecting.
    /// </summary>
    public void SimulateDisconnection()
    {
        // Similar to Force but reconnect is true, unlike ForceReconnectService this method
        // will not perform the extra logic that happens when forcibly disconnecting from the service
        DisconnectService(false, true);
    }

    public void ForceDisconnectService()
    {
        // Forced without reconnect: it ends in Disconnected with no event, and only Connect or a
        // later room change starts it again.
        DisconnectService(true, false);
    }

    // Public for testing sake
    public void Connect()
    {
        // Works only from Disconnected. It does not connect directly; the next Update calls
        // ConnectService.
        if (ConnectionState != ManagerConnectionState.Disconnected)
        {
            TORBENIADebug.LogWarningFormat("CommManager.Connect - Connect should only be called if we are properly disconnected");
            return;
        }
        
        ConnectionState = ManagerConnectionState.RetryConnecting;
    }
    

    // IChatClientListener interface methods

    public void OnConnected()
    {
        // An OnConnected that arrives outside IsConnecting is logged as an error and ignored.
        if (ConnectionState != ManagerConnectionState.IsConnecting)
        {
            LogConnectionStateError(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.IsConnecting);
            return;
        }
        
        ConnectionState = ManagerConnectionState.StartSubscribing;
    }
    
    public void OnDisconnected()
    {
        // During an in-app purchase attempt the disconnect always ends in Disconnected, with no
        // reconnect and no event, whatever the flags say.
        if (PlayerDataManager.Instance.IAPPurchaseAttempt)
        {
            ConnectionState = ManagerConnectionState.Disconnected;
            ResetInternalState();
            return;
        }
        
        if (_automaticallyReconnect)
        {
            ConnectionState = ManagerConnectionState.RetryConnecting;
        }
        else
        {
            ConnectionState = ManagerConnectionState.Disconnected;
        }

        if (!_forcedDisconnect && OnUnexpectedServiceDisconnect != null)
        {
            OnUnexpectedServiceDisconnect();
        }
        
        // Runs last so the flags are read before they are restored for the next disconnect.
        ResetInternalState();
    }

    public void OnUnsubscribed(string[] channels)
    {
        if (ConnectionState != ManagerConnectionState.IsSubscribing)
        {
            // This can happen when we are moving around the world and unsubscribing from multiple channels all at once,
            // this should be ignored unless we are attempting to subscribe to multiple channels
            LogConnectionStateWarning(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.IsSubscribing);
            return;
        }
        
        TORBENIADebug.LogFormat("CommManager.OnUnsubscribed - Unsubscribed from {0} channel(s), Total channel count: {1}", channels.Length, _chatClient.PublicChannels.Count);

        for (var i = 0; i < channels.Length; i++)
        {
            var channel = channels[i];

            // Removing a channel that is not in the list does nothing, so extra names in the
            // callback are harmless.
            _unnecessaryChannels.Remove(channel);

            TORBENIADebug.LogFormat("CommManager.OnUnsubscribed - Unsubscribed from the {0} channel", channel);
        }
        
        CheckIfSubscribedToAllChannels();
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
        if (ConnectionState != ManagerConnectionState.IsSubscribing)
        {
            // This can happen when we are moving around the world and unsubscribing from multiple channels all at once,
            // this should be ignored unless we are attempting to subscribe to multiple channels
            LogConnectionStateWarning(MethodBase.GetCurrentMethod().Name, ManagerConnectionState.IsSubscribing);
            return;
        }
        
        TORBENIADebug.LogFormat("CommManager.OnSubscribed - Attempted to subscribe to {0} channel(s), Total channel count: {1}", channels.Length, _chatClient.PublicChannels.Count);

        for (var i = 0; i < channels.Length; i++)
        {
            var channel = channels[i];

            var logMessage = string.Format("CommManager.OnSubscribed - {0} to the {1} channel",
                results[i] ? "Successfully subscribed" : "Failed to subscribe", channel);
            // Removed whether or not the subscription succeeded, so a failure still lets the pass
            // finish. results[i] is read as the outcome for channels[i].
            _eligibleChannels.Remove(channel);

            if (results[i])
            {
                TORBENIADebug.Log(logMessage);
            }
            else
            {
                TORBENIADebug.LogError(logMessage);
            }
        }
        
        CheckIfSubscribedToAllChannels();
    }

    public void OnGetMessages(string channel, string[] senders, object[] messages)
    {
        // Self-sent messages are filtered first, so a batch made only of this player's own
        // messages returns before the connection check and logs nothing.
        var validSenders = new List<string>();
        var validMessages = new List<object>();
        
        for (var i = 0; i < messages.Length; i++)
        {
            var sender = senders[i];
            var message = messages[i];

            // Ignore messages we sent ourselves
            if (PlayerDataManager.Instance.PlayFabId.AreEqualIgnoreCase(sender))
            {
                continue;
            }
            
            validSenders.Add(sender);
            validMessages.Add(message);
        }

        if (validMessages.Count == 0)
        {
            return;
        }
        
        if (!IsConnected)
        {
            TORBENIADebug.LogWarning("CommManager.OnGetMessages - Messages received will be ignored since we are not connected!");
            return;
        }

        if (OnPublicMessageReceived == null)
        {
            return;
        }
        
        for (var i = 0; i < validMessages.Count; i++)
        {
            // A payload that is not a byte array is passed on as null.
            OnPublicMessageReceived(channel, validSenders[i], validMessages[i] as byte[]);
        }
    }

    public void OnPrivateMessage(string sender, object message, string channel)
    {
        var byteMessage = message as byte[];
        // Ignore messages we sent ourselves
        if (PlayerDataManager.Instance.PlayFabId.AreEqualIgnoreCase(sender))
        {
            return;
        }
        
        if (!IsConnected)
        {
            TORBENIADebug.LogWarning("CommManager.OnPrivateMessage - Private message received will be ignored since we are not connected!");
            return;
        }
        
        if (OnPrivateMessageReceived != null)
        {
            OnPrivateMessageReceived(sender, byteMessage);
        }
    }

    public void OnStatusUpdate(string friendPlayFabID, int status, bool gotMessage, object message)
    {
        // The numeric status is cast to CommConstants.Status here only for the log text.
        TORBENIADebug.LogFormat("CommManager.OnStatusUpdate - Received status update from: {0} [{1}]", friendPlayFabID, (CommConstants.Status) status);
        if (!IsConnected)
        {
            return;
        }
        
        if (gotMessage && message != null)
        {
            // Let's quickly determine the type of message being sent to us so we can deserialize it appropriately
            var messageBase = new CommStatusBase(message as byte[]);
            switch (messageBase.Type)
            {
                case CommUtil.CommStatusType.Online:
                    var onlineStatus = new OnlineStatus(message as byte[]);

                    // This player's own status drives the duplicate-login check. A non-ping
                    // announcement is answered with a ping and a new subscription pass. A ping
                    // raises OnMultiplePlayerLoginsDetected and disconnects without reconnecting.
                    if (string.Compare(friendPlayFabID, PlayerDataManager.Instance.PlayFabId) == 0)
                    {
                        if (!onlineStatus.PingReply)
                        {
                            UpdateAllWithOnlineStatusData(true);
                            ConnectionState = ManagerConnectionState.StartSubscribing;
                        }
                        else
                        {
                            if (OnMultiplePlayerLoginsDetected != null)
                            {
                                OnMultiplePlayerLoginsDetected();
                            }

                            DisconnectService(true, false);
                        }
                    }
                    // An Online status from any other ID is ignored.
                    break;
                case CommUtil.CommStatusType.Friend:
                    var friendStatus = new FriendStatus(message as byte[]);

                    if (OnFriendStatusUpdateReceived != null)
                    {
                        OnFriendStatusUpdateReceived(friendPlayFabID, friendStatus);
                    }
                    break;
            }
        }
        else
        {
            // We were given a notification to stay up to date with our friends status' but we haven't received any more information
            var partialFriendStatus = new FriendStatus();
            partialFriendStatus.Status = (CommConstants.Status) status;

            if (OnFriendStatusUpdateReceived != null)
            {
                OnFriendStatusUpdateReceived(friendPlayFabID, partialFriendStatus);
            }
        }
    }

    public void OnChatStateChange(ChatState state)
    {
        TORBENIADebug.LogFormat("CommManager.OnChatStateChange - {0}", state);
    }

    public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
    {
        TORBENIADebug.LogFormat("CommManager.DebugReturn - {0}:{1}", level, message);
    }

    
    // Private classes

    private enum ManagerConnectionState
    {
        /// <summary>
        /// Order of a normal pass: RetryConnecting, IsConnecting, StartSubscribing, IsSubscribing,
        /// Connected. Disconnected stays idle until Connect or a room change.
        /// </summary>
        Disconnected,
        IsConnecting,
        /// <summary>
        /// While in this state, Update calls ConnectService every frame.
        /// </summary>
        RetryConnecting,
        StartSubscribing,
        IsSubscribing,
        Connected
    }
}
