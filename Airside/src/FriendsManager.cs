/*
 * Keeps the player's friend relationships in step with PlayFab: the server friends list, four
 * invite lists (pending, requests, accepted, uninvited), and contacts matched to player accounts.
 * A state machine stepped from Update drives the work. Init waits for the comm connection and the
 * read-only player data, then the friends list is fetched, compared with the previous snapshot to
 * subscribe or unsubscribe status updates, and the manager settles in Ready. Public actions run a
 * cloud script and hold a waiting state until its callback rebuilds the lists, messages the other
 * player, and either returns to Ready or queues AddFriend/RemoveFriend calls that end in a fresh
 * friends list fetch. Private messages and status updates from CommManager are recorded as they
 * arrive, and the status updates are applied on Ready frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Crosstales.BadWord;

using TORBENIA;
using TORBENIA.Airside.CommonCode;

using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

using UnityEngine;

/// <summary>
/// Unity component reached through Instance. Awake builds all the collections and Start subscribes
/// to CommManager, so the lists already exist when the first comm callback arrives. Every PlayFab
/// callback checks the current state before it changes anything, so a reply that arrives in an
/// unexpected state is logged and ignored.
/// </summary>
public class FriendsManager : MonoBehaviour
{
    /// <summary>
    /// Reported through OnInvite by InviteFriendByName and its account lookup callbacks.
    /// InviteFriend itself never raises these codes; its rejections are only logged.
    /// </summary>
    public enum FriendInviteResultCode
    {
        Success,
        FailedInvalidName,
        FailedInvitingSelf,
        FailedManagerNotReady,
        FailedUserNotFound
    }

    /// <summary>
    /// Update does work only in Init, GetFriendsList, ConfigureFriendStatusUpdates,
    /// AddRemoveFriends and Ready. The other states mean a server call is outstanding, and the
    /// manager waits in them until that call's callback sets the next state. Every public action
    /// requires Ready and leaves it before sending, so at most one such action is in flight at a
    /// time.
    /// </summary>
    private enum ManagerConnectionState
    {
        Init,
        GetFriendsList,
        WaitingForFriendsList,
        ConfigureFriendStatusUpdates,
        Ready,
        InvitingFriends,
        AcceptingFriends,
        DecliningFriends,
        UninvitingFriends,
        AcknowledgingFriendUpdates,
        ResetFriends,
        AddRemoveFriends
    }
    /// <summary>
    /// These keys name entries both in the read-only player data read at start-up and in the cloud
    /// script results. The pending key holds summaries in player data and in the invite and
    /// acknowledge results, but plain IDs in the decline result.
    /// </summary>
    private const string FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY = "PendingInvitesList";
    private const string FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY = "FriendRequestsList";
    private const string FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY = "AcceptedFriendsList";
    private const string FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY = "UninvitedFriendList";

    /// <summary>
    /// Set by Awake and read through Instance. It stays null until the component has awoken.
    /// </summary>
    private static FriendsManager _instance;
    /// <summary>
    /// Public delegate field, invoked only through FireOnInviteEvent, which checks it for null
    /// first.
    /// </summary>
    public Action<FriendInviteResultCode> OnInvite;

    /// <summary>
    /// Written only through the ConnectionState property so that every transition is logged.
    /// </summary>
    private ManagerConnectionState _connectionState;
    /// <summary>
    /// Server friends keyed by PlayFab ID, holding account info and the latest status. Friends
    /// without a title display name are left out.
    /// </summary>
    private Dictionary<string, FriendData> _friendList;
    /// <summary>
    /// The friends list as it was before the last refresh. Subscription diffs and status carry-over
    /// read from it.
    /// </summary>
    private Dictionary<string, FriendData> _oldFriendList;
    /// <summary>
    /// Players this player has invited who have not answered yet. A Declined message removes the
    /// sender, and the invite and acknowledge callbacks rebuild it.
    /// </summary>
    private Dictionary<string, FriendSummaryData> _pendingList;
    /// <summary>
    /// Players who have invited this player. AcceptFriend and DeclineFriend accept only IDs found
    /// here.
    /// </summary>
    private Dictionary<string, FriendSummaryData> _requestList;
    /// <summary>
    /// Players who accepted this player's invite, reported by private message. They stay here until
    /// the acknowledgement cloud script confirms them.
    /// </summary>
    private Dictionary<string, FriendSummaryData> _acceptedList;
    /// <summary>
    /// Players who ended the friendship, reported by private message and kept here until
    /// acknowledged.
    /// </summary>
    private Dictionary<string, FriendSummaryData> _uninvitedList;

    /// <summary>
    /// Statuses received since the last Ready frame, at most one per player, with the newest one
    /// winning.
    /// </summary>
    private Dictionary<string, FriendStatus> _pendingStatusUpdates;
    /// <summary>
    /// Queues of PlayFab IDs for AddFriend and RemoveFriend. They are drained one request per frame
    /// while in AddRemoveFriends.
    /// </summary>
    private List<string> _toAddList;
    private List<string> _toRemoveList;

    /// <summary>
    /// Contacts keyed by their external ID (sent as Google IDs in ProcessNewAccountFriends). Each
    /// value carries the matched PlayFabID and a Status that moves as invites progress.
    /// </summary>
    private Dictionary<string, FriendAccountData> _accountFriends;
    /// <summary>
    /// Resolved name invites: title display name mapped to PlayFab ID, each waiting for a Ready
    /// frame to be sent through InviteFriend.
    /// </summary>
    private Dictionary<string, string> _existingFriends;


    public static FriendsManager Instance
    {
        get { return _instance; }
    }

    #region Unity callbacks
    /// <summary>
    /// Awake runs before Start, so all collections exist and the state is Init before any
    /// CommManager event is hooked up.
    /// </summary>
    private void Awake()
    {
        _instance = this;

        ResetState();
        ResetCachedFriendLists();
        ResetFriendRequestsLists();
    }

    private void Start()
    {
        // Start depends on CommManager.Instance already existing, because it dereferences it
        // directly.
        CommManager.Instance.OnPrivateMessageReceived += OnPrivateMessageReceived;
        CommManager.Instance.OnFriendStatusUpdateReceived += OnFriendStatusUpdateReceived;
    }

    private void OnDestroy()
    {
        // Removing the handlers stops CommManager from calling into this component after it is
        // destroyed.
        CommManager.Instance.OnPrivateMessageReceived -= OnPrivateMessageReceived;
        CommManager.Instance.OnFriendStatusUpdateReceived -= OnFriendStatusUpdateReceived;
    }

    private void Update()
    {
        // Each frame does at most the work of the current state. Callbacks that arrive between
        // frames move the state, and the next Update picks it up.
        switch (this.ConnectionState)
        {
            case ManagerConnectionState.Init:
                HandleInitialization();
                break;
            case ManagerConnectionState.GetFriendsList:
                GetFriendsList();
                break;
            case ManagerConnectionState.WaitingForFriendsList:
                break;
            case ManagerConnectionState.ConfigureFriendStatusUpdates:
                ConfigureFriendStatusUpdates();
                break;
            case ManagerConnectionState.AddRemoveFriends:
                ProcessAddRemoveFriendRequests();
                break;
            case ManagerConnectionState.Ready:
                // Buffered statuses are applied and account lookups sent before any action,
                // because an action moves the state out of Ready for the rest of its round trip.
                ProcessFriendStatusUpdates();
                ProcessNewAccountFriends();
                // Invites queued by name take priority. Accepted and uninvited acknowledgements
                // only go out on a frame with no queued name invite.
                if (CheckIfHasOutstandingInviteFriendRequests())
                    HandleInviteFriendRequests();
                else
                    HandleAcceptedAndUninvitedRequests();
                break;
            case ManagerConnectionState.InvitingFriends:
                break;
            case ManagerConnectionState.AcceptingFriends:
                break;
            case ManagerConnectionState.DecliningFriends:
                break;
            case ManagerConnectionState.UninvitingFriends:
                break;
            case ManagerConnectionState.AcknowledgingFriendUpdates:
                break;
            case ManagerConnectionState.ResetFriends:
                break;
            default:
                // Only states missing from the switch reach this branch. The states that wait on a
                // server callback deliberately do nothing each frame.
                TORBENIADebug.Log("FriendsManager.Update - Please handle connection state");
                break;
        }
    }
    #endregion

    #region Public interface
    /// <summary>
    /// Public callers should check this before using the action methods, which reject and log any
    /// call made outside Ready.
    /// </summary>
    public bool IsReady
    {
        get { return (this.ConnectionState == ManagerConnectionState.Ready); }
    }

    /// <summary>
    /// The ID is checked against all five lists, so no invite goes out for a player already at any
    /// stage with this player. On success the state becomes InvitingFriends until
    /// InviteFriendsSuccessCallback or InviteFriendsErrorCallback sets it back.
    /// </summary>
    public void InviteFriend(string friendPlayFabID)
    {
        if (string.IsNullOrEmpty(friendPlayFabID))
        {
            TORBENIADebug.LogWarning("FriendsManager.InviteFriend - Cannot invite friend, invalid PID");
            return;
        }

        if (!this.IsReady)
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriend - Cannot invite friend unless connected, current state: {0}", this.ConnectionState);
            return;
        }

        //Can't invite friend who we already have a relationship with!
        if (this.FriendList.Keys.Contains<string>(friendPlayFabID))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriend - Trying to invite a friend who already makes part of the friend list");
            return;
        }
        else if (this.PendingList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriend - Trying to invite a friend who has already been invited");
            return;
        }
        else if (this.AcceptedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriend - Trying to invite a friend who has already been accepted");
            return;
        }
        else if (this.RequestList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriend - Trying to invite a friend who has already sent you an invite request");
            return;
        }
        else if (this.UninvitedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriend - Trying to invite a friend who has just uninvited you");
            return;
        }

        // The manager leaves Ready until the cloud script replies, which blocks every other
        // action. Both callbacks return it to Ready.
        this.ConnectionState = ManagerConnectionState.InvitingFriends;
        // argsList has one element, a string array holding the single ID. The accept, decline and
        // uninvite calls build the same shape.
        string[] args = { friendPlayFabID };
        List<object> argsList = new List<object>() { args };
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.InviteFriend, argsList, InviteFriendsSuccessCallback, InviteFriendsErrorCallback);
    }

    /// <summary>
    /// Only an ID that is in RequestList and in none of the other four lists gets through. The
    /// callbacks then rebuild RequestList and queue AddFriend for each accepted ID.
    /// </summary>
    public void AcceptFriend(string friendPlayFabID)
    {
        if (string.IsNullOrEmpty(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriend - Cannot accept friend, invalid PID");
            return;
        }

        if (this.IsReady == false)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.AcceptFriend - Cannot accept friend unless connected, current state: {0}", this.ConnectionState);
            return;
        }

        //Can't accept a friend who's not in the request list or in the friend list, or has been accepted or invited already!
        if (this.FriendList.Keys.Contains<string>(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriend - Trying to accept a friend who already makes part of the friend list");
            return;
        }
        else if (this.AcceptedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriend - Trying to accept a friend who has already been accepted");
            return;
        }
        else if (this.PendingList.ContainsKey(friendPlayFabID)) //i.e. this is mutual friend exchange, can't accept your own invite!
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriend - Trying to accept a friend who we have invited");
            return;
        }
        else if (this.UninvitedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriend - Trying to accept a friend who has just uninvited you");
            return;
        }
        else if (!this.RequestList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriend - Trying to accept a friend who is not in the request list");
            return;
        }

        // Leaving Ready here also pauses status processing and account lookups until the callback
        // returns.
        this.ConnectionState = ManagerConnectionState.AcceptingFriends;
        string[] args = { friendPlayFabID };
        List<object> argsList = new List<object>() { args };
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.AcceptFriend, argsList, AcceptFriendsSuccessCallback, AcceptFriendsErrorCallback);
    }

    /// <summary>
    /// Uses the same guards as AcceptFriend and differs only in the cloud script type and the
    /// callbacks. A declined request is not added to any local list.
    /// </summary>
    public void DeclineFriend(string friendPlayFabID)
    {
        if (string.IsNullOrEmpty(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.DeclineFriend - Cannot decline friend, invalid PID");
            return;
        }

        if (this.IsReady == false)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.DeclineFriend - Cannot decline friend unless connected, current state: {0}", this.ConnectionState);
            return;
        }

        //Can't decline a friend who's not in the request list or in the friend list, or have been accepted or invited already!
        if (this.FriendList.Keys.Contains<string>(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.DeclineFriend - Trying to decline a friend who already makes part of the friend list");
            return;
        }
        else if (this.AcceptedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.DeclineFriend - Trying to decline a friend who has already been accepted");
            return;
        }
        else if (this.PendingList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.DeclineFriend - Trying to decline a friend who we have invited");
            return;
        }
        else if (this.UninvitedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.DeclineFriend - Trying to decline a friend who has just uninvited you");
            return;
        }
        else if (!this.RequestList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.DeclineFriend - Trying to decline a friend who is not in the request list");
            return;
        }

        // DeclineFriendsSuccessCallback and DeclineFriendsErrorCallback both end by setting Ready
        // again.
        this.ConnectionState = ManagerConnectionState.DecliningFriends;
        string[] args = { friendPlayFabID };
        List<object> argsList = new List<object>() { args };
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.DeclineFriend, argsList, DeclineFriendsSuccessCallback, DeclineFriendsErrorCallback);
    }

    /// <summary>
    /// The reverse of InviteFriend: the ID must already be in FriendList and in none of the other
    /// four lists. On success the friend is queued for RemoveFriend and the friends list is fetched
    /// again.
    /// </summary>
    public void UninviteFriend(string friendPlayFabID)
    {
        if (string.IsNullOrEmpty(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.UninviteFriend - Cannot uninvite friend, invalid PID");
            return;
        }

        if (this.IsReady == false)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.UninviteFriend - Cannot uninvite friend unless connected, current state: {0}", this.ConnectionState);
            return;
        }

        //Can't uninvite a friend who's not in the friend list or in the pending list, or has been accepted or invite has been accepted, since this is a mutual relationship!
        if (!this.FriendList.Keys.Contains<string>(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.UninviteFriend - Trying to uninvite a friend who does not make part of the friend list");
            return;
        }
        else if (this.PendingList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.UninviteFriend - Trying to uninvite a friend who has been invited");
            return;
        }
        else if (this.AcceptedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.UninviteFriend - Trying to uninvite a friend who has been accepted");
            return;
        }
        else if (this.RequestList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.UninviteFriend - Trying to uninvite a friend who has sent you an invite request");
            return;
        }
        else if (this.UninvitedList.ContainsKey(friendPlayFabID))
        {
            TORBENIADebug.LogError("FriendsManager.UninviteFriend - Trying to uninvite a friend who has just uninvited you");
            return;
        }

        this.ConnectionState = ManagerConnectionState.UninvitingFriends;
        string[] args = { friendPlayFabID };
        List<object> argsList = new List<object>() { args };
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.UninviteFriend, argsList, UninviteFriendsSuccessCallback, UninviteFriendsErrorCallback);
    }

    /// <summary>
    /// Not gated by state, so contacts can be added at any time. Entries whose Status is
    /// RequirePlayFabId are looked up by ProcessNewAccountFriends on the next Ready frame.
    /// </summary>
    public void AddAccountFriends(List<FriendAccountData> newAccountFriends)
    {
        foreach (var newFriendAccountData in newAccountFriends)
        {
            // Duplicates by Id are ignored, so an existing entry keeps its status and is not reset
            // to a new, unmatched copy.
            if (!_accountFriends.ContainsKey(newFriendAccountData.Id))
                _accountFriends.Add(newFriendAccountData.Id, newFriendAccountData);
        }
    }

    /// <summary>
    /// The ID must belong to a matched contact; the match ignores case. InviteFriend then applies
    /// its own state and list checks, so passing this check does not guarantee an invite.
    /// </summary>
    public void InviteAccountFriend(string friendPlayFabID)
    {
        FriendAccountData friendAccountData;
        bool found = CheckIfAccountFriendExists(friendPlayFabID, out friendAccountData);
        if (!found)
        {
            TORBENIADebug.LogFormat("FriendsManager.InviteAccountFriend - Invalid PID: '{0}' was not found in the account friends data and will not be invited", friendPlayFabID);
            return;
        }

        this.InviteFriend(friendPlayFabID);
    }

    /// <summary>
    /// Two steps: validate and resolve the name through GetAccountInfo now, then send the actual
    /// invite later from Update through _existingFriends. OnInvite reports the outcome of the first
    /// step only.
    /// </summary>
    public void InviteFriendByName(string friendName)
    {
        if (string.IsNullOrEmpty(friendName))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriendByName - invalid name '{0}' supplied", friendName);
            return;
        }

        // The name is trimmed and lowercased before the length and filter checks. The lookup uses
        // this lowercased form, while the self check compares without regard to case.
        string lowerCaseFriendName = friendName.Trim().ToLower();
        
        // The check compares the trimmed name, ignoring case, with the player's own display name,
        // so "  MyName " matches "myname". Untrimmed spaces in DisplayName would not match.
        if (string.Compare(lowerCaseFriendName, PlayerDataManager.Instance.DisplayName, true) == 0)
        {
            TORBENIADebug.LogWarning("FriendsManager.InviteFriendByName - cannot add self");
            FireOnInviteEvent(FriendInviteResultCode.FailedInvitingSelf);
            return;
        }
        
        // Names must be 6 to 20 characters long after trimming. For example, "  Bob  " becomes
        // "bob", which has 3 characters and is rejected.
        if (lowerCaseFriendName.Length < 6 || lowerCaseFriendName.Length > 20 || BadWordManager.Contains(lowerCaseFriendName))
        {
            TORBENIADebug.LogWarningFormat("FriendsManager.InviteFriendByName - invalid name '{0}' supplied", friendName);
            FireOnInviteEvent(FriendInviteResultCode.FailedInvalidName);
            return;
        }
        
        // Readiness is checked after the name checks, so a bad name reports FailedInvalidName even
        // when the manager is busy.
        if (!this.IsReady)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.InviteFriendByName - Cannot invite friend by name unless connected, current state: {0}", this.ConnectionState);
            FireOnInviteEvent(FriendInviteResultCode.FailedManagerNotReady);
            return;
        }

        // Only the trimmed, lowercased form is sent as TitleDisplayName.
        GetAccountInfoRequest getAccountInfoRequest = new GetAccountInfoRequest()
        {
            TitleDisplayName = lowerCaseFriendName
        };

        // One lookup request is sent per call. Neither result callback checks the state, so the
        // result is recorded even if the manager has left Ready in the meantime.
        PlayFabClientAPI.GetAccountInfo(getAccountInfoRequest, GetAccountInfoSuccessCallback, GetAccountInfoErrorCallback);
    }

    /// <summary>
    /// Runs the reset cloud script with no arguments. On success every current friend is queued for
    /// RemoveFriend and all local lists are emptied.
    /// </summary>
    public void ResetFriends()
    {
        // The GameSettings flag gates this call, which returns silently when the flag is off.
        if (!GameSettings.FRIENDS_MANAGER_CAN_RESET_FRIENDS)
            return;

        if (!this.IsReady)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.ResetFriends - Cannot reset friends unless connected, current state: {0}", this.ConnectionState);
            return;
        }

        // ResetFriendListsSuccessCallback and ResetFriendListsErrorCallback both end with the
        // state moved off ResetFriends.
        this.ConnectionState = ManagerConnectionState.ResetFriends;
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.ResetFriendLists, null, ResetFriendListsSuccessCallback, ResetFriendListsErrorCallback);
    }
    #endregion

    #region Member properties
    public Dictionary<string, FriendData> FriendList
    {
        get { return _friendList; }
        // Every assignment moves the current dictionary into _oldFriendList.
        // CalculateFriendChanges and RefreshFriendList compare against that snapshot, so
        // FriendList must be assigned exactly once per refresh; a second assignment would replace
        // the snapshot with the list just built.
        private set { _oldFriendList = _friendList; _friendList = value; }
    }

    /// <summary>
    /// The private setters exist so that callbacks can swap in a freshly built dictionary from each
    /// server result instead of editing the current one.
    /// </summary>
    public Dictionary<string, FriendSummaryData> RequestList
    {
        get { return _requestList; }
        private set { _requestList = value; }
    }

    /// <summary>
    /// Rebuilt from the invite and acknowledge results. A Declined message removes single entries
    /// from it.
    /// </summary>
    public Dictionary<string, FriendSummaryData> PendingList
    {
        get { return _pendingList; }
        private set { _pendingList = value; }
    }

    /// <summary>
    /// Entries are added by Accepted messages and removed by the acknowledge callback once the
    /// server confirms them.
    /// </summary>
    public Dictionary<string, FriendSummaryData> AcceptedList
    {
        get { return _acceptedList; }
        private set { _acceptedList = value; }
    }

    /// <summary>
    /// Entries are added by Uninvited messages and removed by the acknowledge callback after
    /// confirmation.
    /// </summary>
    public Dictionary<string, FriendSummaryData> UninvitedList
    {
        get { return _uninvitedList; }
        private set { _uninvitedList = value; }
    }

    /// <summary>
    /// A new list is built on every get, so callers can keep or change it without affecting
    /// _accountFriends. The order follows dictionary enumeration.
    /// </summary>
    public List<FriendSummaryData> AccountFriendList
    {
        get
        {
            List<FriendSummaryData> friendSummaryList = new List<FriendSummaryData>();
            foreach (KeyValuePair<string, FriendAccountData> keyValuePair in _accountFriends)
            {
                // Only contacts that resolved to a player account with no relationship yet are
                // listed as invite candidates.
                if (keyValuePair.Value.Status == FriendAccountData.FriendAccountStatus.PendingUserInvite)
                {
                    FriendSummaryData friendSummaryData = new FriendSummaryData()
                    {
                        DisplayName = keyValuePair.Value.DisplayName,
                        PlayFabId = keyValuePair.Value.PlayFabID
                    };
                    friendSummaryList.Add(friendSummaryData);
                }
            }

            return friendSummaryList;
        }
    }
    #endregion

    #region Member methods
    /// <summary>
    /// Init makes Update retry HandleInitialization every frame until its preconditions hold.
    /// </summary>
    private void ResetState()
    {
        this.ConnectionState = ManagerConnectionState.Init;
    }

    /// <summary>
    /// Writes the fields directly, bypassing the FriendList setter, so _oldFriendList becomes a new
    /// empty dictionary as well. The add/remove queues are reset separately by
    /// ResetFriendRequestsLists.
    /// </summary>
    private void ResetCachedFriendLists()
    {
        _friendList = new Dictionary<string, FriendData>();
        _oldFriendList = new Dictionary<string, FriendData>();
        _pendingList = new Dictionary<string, FriendSummaryData>();
        _requestList = new Dictionary<string, FriendSummaryData>();
        _acceptedList = new Dictionary<string, FriendSummaryData>();
        _uninvitedList = new Dictionary<string, FriendSummaryData>();
        _pendingStatusUpdates = new Dictionary<string, FriendStatus>();
        _accountFriends = new Dictionary<string, FriendAccountData>();
        _existingFriends = new Dictionary<string, string>();
    }

    /// <summary>
    /// These queues are kept apart from the cached lists because they hold requests still in
    /// progress, not relationship data.
    /// </summary>
    private void ResetFriendRequestsLists()
    {
        _toAddList = new List<string>();
        _toRemoveList = new List<string>();
    }

    /// <summary>
    /// Every transition is logged with its old and new value, which gives a trace of the whole
    /// state machine.
    /// </summary>
    private ManagerConnectionState ConnectionState
    {
        get { return _connectionState; }
        set { TORBENIADebug.LogFormat("FriendsManager.ConnectionState - {0} -> {1}", this._connectionState, value); this._connectionState = value; }
    }

    /// <summary>
    /// The state moves to WaitingForFriendsList before the request is sent, so the next Update does
    /// not send a second request. Steam and Facebook friends are excluded from the result.
    /// </summary>
    private void GetFriendsList()
    {
        if (this.ConnectionState != ManagerConnectionState.GetFriendsList)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.GetFriendsList - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.GetFriendsList, this.ConnectionState);
            return;
        }

        TORBENIADebug.Log("FriendsManager.GetFriendsList - Obtaining friends list");

        this.ConnectionState = ManagerConnectionState.WaitingForFriendsList;
        GetFriendsListRequest friendsListRequest = new GetFriendsListRequest()
            {
                IncludeSteamFriends = false,
                IncludeFacebookFriends = false
            };
        PlayFabClientAPI.GetFriendsList(friendsListRequest, this.GetFriendsListSuccessCallback, this.GetFriendsListErrorCallback);
    }

    /// <summary>
    /// Both preconditions are checked again every frame while in Init. Once they hold, the invite
    /// lists are seeded from player data before the first friends list fetch.
    /// </summary>
    private void HandleInitialization()
    {
        // Initialization is retried every frame until the comm connection exists and the read-only
        // player data has loaded.
        if (!CommManager.Instance.IsConnected)
            return;

        var playerReadOnlyData = PlayerDataManager.Instance.ReadOnlyData;
        if (playerReadOnlyData == null)
            return;

        // The same read-only data dictionary is passed on, and the keys it consumes are removed
        // from it.
        ExtractFriendListsFromPlayerData(playerReadOnlyData);

        //Start connection state
        this.ConnectionState = ManagerConnectionState.GetFriendsList;
    }

    /// <summary>
    /// Each of the four keys that is present replaces its list with a freshly parsed one. A missing
    /// key leaves that list as it was, which is empty after Awake. Each value is a JSON array of
    /// summaries keyed into the dictionary by PlayFabId.
    /// </summary>
    private void ExtractFriendListsFromPlayerData(Dictionary<string, UserDataRecord> playerReadOnlyData)
    {
        //Extract the pending friends list
        if (playerReadOnlyData.ContainsKey(FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY))
        {
            FriendSummaryData[] pendingInvitesArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(playerReadOnlyData[FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY].Value);

            TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - There are {0} friends pending", pendingInvitesArray.Length);
            this.PendingList = new Dictionary<string, FriendSummaryData>();
            foreach (FriendSummaryData friend in pendingInvitesArray)
            {
                TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - Pending Friend: {0},{1}", friend.PlayFabId, friend.DisplayName);
                // Dictionary.Add throws if the stored list contains a duplicate PlayFabId.
                this.PendingList.Add(friend.PlayFabId, friend);
            }

            //Remove from player data, to ensure data safety
            playerReadOnlyData.Remove(FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY);
        }

        //Extract the requests list
        if (playerReadOnlyData.ContainsKey(FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY))
        {
            // Same pattern as the pending list: parse, rebuild the dictionary, then drop the key
            // from the player data.
            FriendSummaryData[] friendRequestsArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(playerReadOnlyData[FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY].Value);

            TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - There are {0} invite request(s)", friendRequestsArray.Length);
            this.RequestList = new Dictionary<string, FriendSummaryData>();
            foreach (FriendSummaryData friend in friendRequestsArray)
            {
                TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - Invite Request: {0},{1}", friend.PlayFabId, friend.DisplayName);
                this.RequestList.Add(friend.PlayFabId, friend);
            }

            playerReadOnlyData.Remove(FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY);
        }

        //Extract the acceptedfriends list
        if (playerReadOnlyData.ContainsKey(FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY))
        {
            // Entries in AcceptedList make the first Ready frame send an acknowledgement, unless a
            // name invite is queued.
            FriendSummaryData[] acceptedFriendsArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(playerReadOnlyData[FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY].Value);

            TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - There are {0} friend(s) accepted", acceptedFriendsArray.Length);
            this.AcceptedList = new Dictionary<string, FriendSummaryData>();
            foreach (FriendSummaryData friend in acceptedFriendsArray)
            {
                TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - Accepted Friend: {0},{1}", friend.PlayFabId, friend.DisplayName);
                this.AcceptedList.Add(friend.PlayFabId, friend);
            }

            playerReadOnlyData.Remove(FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY);
        }

        //Extract the uninvited friend list
        if (playerReadOnlyData.ContainsKey(FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY))
        {
            // Like AcceptedList, a non-empty UninvitedList is acknowledged on a Ready frame.
            FriendSummaryData[] uninvitedFriendArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(playerReadOnlyData[FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY].Value);

            TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - There are {0} uninvited friend(s)", uninvitedFriendArray.Length);
            this.UninvitedList = new Dictionary<string, FriendSummaryData>();
            foreach (FriendSummaryData friend in uninvitedFriendArray)
            {
                TORBENIADebug.LogFormat("FriendsManager.ExtractFriendListsFromPlayerData - Uninvited Friend: {0},{1}", friend.PlayFabId, friend.DisplayName);
                this.UninvitedList.Add(friend.PlayFabId, friend);
            }

            playerReadOnlyData.Remove(FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY);
        }
    }

    /// <summary>
    /// If the comm connection has dropped, the state stays ConfigureFriendStatusUpdates and the
    /// step is retried on the next frame.
    /// </summary>
    private void ConfigureFriendStatusUpdates()
    {
        if (this.ConnectionState != ManagerConnectionState.ConfigureFriendStatusUpdates)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.ConfigureToFriendStatusUpdates - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.ConfigureFriendStatusUpdates, this.ConnectionState);
            return;
        }

        if (!CommManager.Instance.IsConnected)
        {
            TORBENIADebug.LogWarning("FriendsManager.ConfigureToFriendStatusUpdates - CommManager needs to be connected!");
            return;
        }

        //Now find out who we need to subscribe or unsubscribe to and then tell the comm manager
        List<string> friendStatusesToSubscribeTo;
        List<string> friendStatusesToUnsubscribeTo;
        // The lists are only sent to CommManager when non-empty, so a refresh that changes nothing
        // makes no comm calls.
        this.CalculateFriendChanges(out friendStatusesToSubscribeTo, out friendStatusesToUnsubscribeTo);

        if (friendStatusesToSubscribeTo.Count > 0)
        {
            TORBENIADebug.LogFormat("FriendsManager.ConfigureToFriendStatusUpdates - Subscribing to {0} friend(s)", friendStatusesToSubscribeTo.Count);
            CommManager.Instance.SubscribeFriendsStatusUpdates(friendStatusesToSubscribeTo);
        }

        if (friendStatusesToUnsubscribeTo.Count > 0)
        {
            TORBENIADebug.LogFormat("FriendsManager.ConfigureToFriendStatusUpdates - Unsubscribing from {0} friend(s)", friendStatusesToUnsubscribeTo.Count);
            CommManager.Instance.UnsubscribeFriendsStatusUpdates(friendStatusesToUnsubscribeTo);
        }

        // Ready is set only after both subscription calls have been issued.
        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// A set difference in both directions between _oldFriendList and FriendList. For example, old
    /// {A, B} and current {B, C} give unsubscribe [A] and subscribe [C]. B appears in neither list,
    /// because its existing subscription stays. Both out lists start empty, so the wrong-state path
    /// returns empty lists.
    /// </summary>
    private void CalculateFriendChanges(out List<string> friendStatusesToSubscribeTo, out List<string> friendStatusesToUnsubscribeTo)
    {
        friendStatusesToSubscribeTo = new List<string>();
        friendStatusesToUnsubscribeTo = new List<string>();

        if (this.ConnectionState != ManagerConnectionState.ConfigureFriendStatusUpdates)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.CalculateFriendChanges - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.ConfigureFriendStatusUpdates, this.ConnectionState);
            return;
        }

        //Collect old and current friend IDs
        List<string> oldFriendIDList = new List<string>();
        oldFriendIDList.AddRange(_oldFriendList.Keys);
        
        List<string> currentFriendIDList = new List<string>(); 
        currentFriendIDList.AddRange(this.FriendList.Keys);

        //Unsubscribe friends who were removed
        foreach (string oldFriendId in oldFriendIDList)
        {
            if (!currentFriendIDList.Contains(oldFriendId))
            {
                friendStatusesToUnsubscribeTo.Add(oldFriendId);
            }
        }

        //Subscribe to new friends
        foreach (string currentfriendID in currentFriendIDList)
        {
            if (!oldFriendIDList.Contains(currentfriendID))
            {
                friendStatusesToSubscribeTo.Add(currentfriendID);
            }
        }
    }

    /// <summary>
    /// Builds the new FriendList from the server result. Each friend keeps the status it had
    /// before, and friends without a title display name are dropped.
    /// </summary>
    private void RefreshFriendList(List<FriendInfo> friends)
    {
        // Assigning through the property stores the previous list in _oldFriendList before the
        // loop, which lets each friend keep the StatusData it already had.
        this.FriendList = new Dictionary<string, FriendData>();
        foreach (var friend in friends)
        {
            string pid = friend.FriendPlayFabId;
            
            FriendData friendData = new FriendData() {AccountData = friend};
            // Friends without a title display name are left out of FriendList. They are therefore
            // never subscribed to for status and count as removed when the subscription changes
            // are calculated.
            if (string.IsNullOrEmpty(friendData.AccountData.TitleDisplayName))
            {
                continue;
            }

            if (_oldFriendList.ContainsKey(pid))
            {
                // StatusData is carried over because a fresh friends list from the server has no
                // online status, and subscriptions only report changes.
                friendData.StatusData = _oldFriendList[pid].StatusData;
            }

            this.FriendList.Add(pid, friendData);
        }
    }

    /// <summary>
    /// Appends to _toAddList with no duplicate check; each entry becomes one AddFriend call. Empty
    /// IDs are skipped, and the whole call is ignored outside AddRemoveFriends.
    /// </summary>
    private void QueueAddFriends(List<string> friendPlayFabIDs)
    {
        if (friendPlayFabIDs == null || friendPlayFabIDs.Count == 0)
        {
            TORBENIADebug.LogWarning("FriendsManager.AddFriends - Calling add friends with no friends to add");
            return;
        }

        if (this.ConnectionState != ManagerConnectionState.AddRemoveFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.AddFriends - Cannot add friends unless in the {0} state, current state: {1}", ManagerConnectionState.AddRemoveFriends, this.ConnectionState);
            return;
        }

        foreach (string friendPlayFabID in friendPlayFabIDs)
        {
            if (string.IsNullOrEmpty(friendPlayFabID))
            {
                TORBENIADebug.LogError("FriendsManager.AddFriends - Cannot add friend, invalid PID");
                continue;
            }

            _toAddList.Add(friendPlayFabID);
        }
    }

    /// <summary>
    /// Mirrors QueueAddFriends for _toRemoveList. Each entry becomes one RemoveFriend call after
    /// all queued adds.
    /// </summary>
    private void QueueRemoveFriends(List<string> friendPlayFabIDs)
    {
        if (friendPlayFabIDs == null || friendPlayFabIDs.Count == 0)
        {
            TORBENIADebug.LogWarning("FriendsManager.RemoveFriends - Calling remove friends with no friends to remove");
            return;
        }

        if (this.ConnectionState != ManagerConnectionState.AddRemoveFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.RemoveFriends - Cannot remove friend unless in the {0} state, current state: {1}", ManagerConnectionState.AddRemoveFriends, this.ConnectionState);
            return;
        }
        
        foreach (string friendPlayFabID in friendPlayFabIDs)
        {
            if (string.IsNullOrEmpty(friendPlayFabID))
            {
                TORBENIADebug.LogError("FriendsManager.RemoveFriends - Cannot remove friend, invalid PID");
                continue;
            }

            _toRemoveList.Add(friendPlayFabID);
        }
    }

    /// <summary>
    /// Sends every accepted and uninvited ID to the server in one cloud script call and waits in
    /// AcknowledgingFriendUpdates for the rebuilt lists.
    /// </summary>
    private void HandleAcceptedAndUninvitedRequests()
    {
        if (!this.IsReady)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.HandleAcceptedUninvitedRequests - Cannot acknowledge friend updates unless in the {0} state, current state: {1}", ManagerConnectionState.Ready, this.ConnectionState);
            return;
        }

        // Acknowledgement is sent only when something from a private message is waiting. Otherwise
        // Ready would call the cloud script on every frame.
        if ((this.AcceptedList.Count == 0) && (this.UninvitedList.Count == 0))
        {
            return;
        }

        this.ConnectionState = ManagerConnectionState.AcknowledgingFriendUpdates;
        List<object> args = new List<object>();
        // The argument order is fixed: accepted IDs first, uninvited IDs second. The reply returns
        // them under separate keys.
        args.Add(this.AcceptedList.Keys.ToArray());
        args.Add(this.UninvitedList.Keys.ToArray());
        
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.AcknowledgeFriendUpdates, args, AcknowledgeFriendUpdatesSuccessCallback, AcknowledgeFriendUpdatesErrorCallback);
    }

    /// <summary>
    /// Sends at most one request per frame, picking the first queued add, or the first queued
    /// remove when no adds are left. With both queues empty it does nothing, and the state stays as
    /// it is.
    /// </summary>
    private void ProcessAddRemoveFriendRequests()
    {
        if (this.ConnectionState != ManagerConnectionState.AddRemoveFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.ProcessAddRemoveFriendRequests - Cannot add/remove friends unless in the {0} state, current state: {1}", ManagerConnectionState.AddRemoveFriends, this.ConnectionState);
            return;
        }
        
        // A copy of the queue is iterated, and the loop returns after one item, so only one
        // AddFriend or RemoveFriend call is in flight at a time. All adds go out before any
        // removes. Each result callback then calls CheckIfFinalAddRemoveRequest.
        string[] friendsToAddArray = _toAddList.ToArray();
        foreach (string toAddPFID in friendsToAddArray)
        {
            _toAddList.Remove(toAddPFID);
            AddFriendRequest addFriendRequest = new AddFriendRequest { FriendPlayFabId = toAddPFID };
            PlayFabClientAPI.AddFriend(addFriendRequest, AddFriendRequestSuccessCallback, AddFriendRequestErrorCallback);
            // This return stops the manager issuing another request on the next frame while this
            // one is still outstanding. Update runs this method every frame while the state is
            // AddRemoveFriends.
            return;
        }

        string[] friendsToRemoveArray = _toRemoveList.ToArray();
        foreach (string toRemovePFID in friendsToRemoveArray)
        {
            _toRemoveList.Remove(toRemovePFID);
            RemoveFriendRequest removeFriendRequest = new RemoveFriendRequest { FriendPlayFabId = toRemovePFID };
            PlayFabClientAPI.RemoveFriend(removeFriendRequest, RemoveFriendRequestSuccessCallback, RemoveFriendRequestErrorCallback);
            return;
        }
    }

    /// <summary>
    /// Called from all four AddFriend/RemoveFriend callbacks. While either queue still has entries
    /// the state stays AddRemoveFriends, so Update sends the next one.
    /// </summary>
    private void CheckIfFinalAddRemoveRequest()
    {
        if (this.ConnectionState != ManagerConnectionState.AddRemoveFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.CheckIfFinalAddRemoveRequest - Cannot check if final add/remove request unless in the {0} state, current state: {1}", ManagerConnectionState.AddRemoveFriends, this.ConnectionState);
            return;
        }

        // When both queues are empty the friends list is fetched again, which in turn reconfigures
        // the status subscriptions. For example, with 2 adds and 1 remove queued, three requests
        // go out over three frames and the third callback triggers the refresh.
        if (_toRemoveList.Count == 0 && _toAddList.Count == 0)
        {
            this.ConnectionState = ManagerConnectionState.GetFriendsList;
        }
    }

    /// <summary>
    /// Applies each buffered status to its friend and then clears the whole buffer, so entries that
    /// were skipped are dropped too.
    /// </summary>
    private void ProcessFriendStatusUpdates()
    {
        if (!this.IsReady)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.ProcessFriendStatusUpdates - Cannot update friends' status unless connected, current state: {0}", this.ConnectionState);
            return;
        }

        if (_pendingStatusUpdates.Count == 0)
        {
            return;
        }

        foreach (var pendingStatusUpdate in _pendingStatusUpdates)
        {
            string friendId = pendingStatusUpdate.Key;
            if (string.IsNullOrEmpty(friendId))
            {
                TORBENIADebug.LogError("FriendsManager.ProcessFriendStatusUpdates - Cannot update friend's status, invalid PID");
                continue;
            }

            // Updates can arrive for players removed since the subscription was made. These are
            // skipped instead of re-adding them.
            if (!this.FriendList.ContainsKey(friendId))
            {
                TORBENIADebug.LogWarningFormat("FriendsManager.ProcessFriendStatusUpdates - Missing friend with PID: {0}, ignore if the friend was just removed", friendId);
                continue;
            }

            // StatusData is changed on the stored FriendData object, so any holder of that object
            // sees the new status.
            this.FriendList[friendId].StatusData = pendingStatusUpdate.Value;
        }

        _pendingStatusUpdates.Clear();
    }

    /// <summary>
    /// Collects every contact still waiting for a PlayFab match and sends all of them in one
    /// lookup. Matched contacts have another Status and are not sent again.
    /// </summary>
    private void ProcessNewAccountFriends()
    {
        List<string> googleIDsToMatch = new List<string>();
        foreach (FriendAccountData friendAccountData in _accountFriends.Values)
        {
            // Only unmatched entries are sent. While a lookup is outstanding their status is still
            // RequirePlayFabId, so the same request is sent again on every Ready frame until a reply
            // arrives.
            if (friendAccountData.Status != FriendAccountData.FriendAccountStatus.RequirePlayFabId)
                continue;

            googleIDsToMatch.Add(friendAccountData.Id);
        }
        
        if (googleIDsToMatch.Count > 0)
        {
            GetPlayFabIDsFromGoogleIDsRequest googleIDsRequest = new GetPlayFabIDsFromGoogleIDsRequest()
            {
                GoogleIDs = googleIDsToMatch
            };

            // The error callback only logs, so unmatched entries keep their status and are sent
            // again on the next Ready frame.
            PlayFabClientAPI.GetPlayFabIDsFromGoogleIDs(googleIDsRequest, GetPlayFabIDsFromGoogleIDsSuccessCallback, GetPlayFabIDsFromGoogleIDsErrorCallback);
        }
    }

    /// <summary>
    /// A linear scan by the matched PlayFabID, not by the dictionary key, which is the external
    /// contact ID. The first case-insensitive match wins.
    /// </summary>
    private bool CheckIfAccountFriendExists(string friendPlayFabID, out FriendAccountData friendAccountData)
    {
        friendAccountData = null;
        foreach (FriendAccountData checkFriendAccountEntry in _accountFriends.Values)
        {
            // PlayFab IDs are compared without regard to case.
            if (string.Compare(checkFriendAccountEntry.PlayFabID, friendPlayFabID, true) == 0)
            {
                friendAccountData = checkFriendAccountEntry;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The checks run in a fixed order: empty ID means NoAccountFound, an ID in PendingList or
    /// RequestList means InInviteProcess, an ID in FriendList means InFriendList, and anything else
    /// becomes PendingUserInvite. For example, a contact whose ID is both a friend and in
    /// RequestList ends up InInviteProcess, because the invite lists are checked first.
    /// </summary>
    private void UpdateAccountFriendStatusAndPlayFabId(string accountFriendId, string playFabId)
    {
        // The indexer throws if the ID is unknown. Both mapping callbacks check ContainsKey before
        // calling this method.
        FriendAccountData updateFriendAccountData = _accountFriends[accountFriendId];
        
        //No account
        if (string.IsNullOrEmpty(playFabId))
        {
            updateFriendAccountData.Status = FriendAccountData.FriendAccountStatus.NoAccountFound;
        }
        //Action already happened
        else if (this.PendingList.ContainsKey(playFabId) || this.RequestList.ContainsKey(playFabId))
        {
            updateFriendAccountData.PlayFabID = playFabId;
            updateFriendAccountData.Status = FriendAccountData.FriendAccountStatus.InInviteProcess;
        }
        //Already friends
        else if (this.FriendList.ContainsKey(playFabId))
        {
            updateFriendAccountData.PlayFabID = playFabId;
            updateFriendAccountData.Status = FriendAccountData.FriendAccountStatus.InFriendList;
        }
        //Found account with potential to be friend
        else
        {
            updateFriendAccountData.PlayFabID = playFabId;
            updateFriendAccountData.Status = FriendAccountData.FriendAccountStatus.PendingUserInvite;
        }
    }

    /// <summary>
    /// Update uses this to decide between sending a name invite and sending the acknowledgement on
    /// a Ready frame.
    /// </summary>
    private bool CheckIfHasOutstandingInviteFriendRequests()
    {
        return _existingFriends.Count > 0;
    }

    /// <summary>
    /// Takes one resolved name per Ready frame. InviteFriend moves the state to InvitingFriends, so
    /// the next queued name waits until the manager is Ready again.
    /// </summary>
    private void HandleInviteFriendRequests()
    {
        if (!this.IsReady)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.HandleInviteFriendRequests - Cannot handle friend invites unless in the {0} state, current state: {1}", ManagerConnectionState.Ready, this.ConnectionState);
            return;
        }

        if (!CheckIfHasOutstandingInviteFriendRequests())
            return;

        List<string> existingFriendsNameList = _existingFriends.Keys.ToList();
        // The entry taken is the first in dictionary enumeration order, which is not guaranteed to
        // be the order the names were resolved in.
        string friendName = existingFriendsNameList[0];
        string friendPlayFabIDToInvite = _existingFriends[friendName];
        // Entries are removed before inviting, so an invite that InviteFriend rejects is dropped
        // rather than retried on every frame.
        _existingFriends.Remove(friendName);
        
        this.InviteFriend(friendPlayFabIDToInvite);
    }

    /// <summary>
    /// Every OnInvite notification in this class passes through here, so listeners may be absent.
    /// </summary>
    private void FireOnInviteEvent(FriendInviteResultCode resultCode)
    {
        if (OnInvite != null)
            OnInvite(resultCode);
    }
    #endregion

    #region Comm message callbacks
    /// <summary>
    /// The sender's ID becomes the summary's PlayFabId and the display name comes from the message.
    /// A message that deserializes to null is ignored.
    /// </summary>
    private void OnPrivateMessageReceived(string sender, byte[] bytes)
    {
        FriendInviteStatusMessage friendInviteStatusMessage = CommUtil.DeserializeMessage<FriendInviteStatusMessage>(bytes);
        if (friendInviteStatusMessage != null)
        {
            FriendSummaryData summary = new FriendSummaryData();
            summary.PlayFabId = sender;
            summary.DisplayName = friendInviteStatusMessage.DisplayName;

            // These handlers run whatever the current state is, so they can change the lists while
            // a cloud script reply is still outstanding.
            switch (friendInviteStatusMessage.StatusType)
            {
                case FriendInviteStatusMessage.InviteStatusType.Invited:
                    TORBENIADebug.LogFormat("FriendsManager.OnPrivateMessageReceived - received friend invite status from friend: {0}", sender);
                    this.OnInvitedPrivateMessageReceived(summary);
                    break;
                case FriendInviteStatusMessage.InviteStatusType.Accepted:
                    TORBENIADebug.LogFormat("FriendsManager.OnPrivateMessageReceived - received friend accept status from friend: {0}", sender);
                    this.OnAcceptedPrivateMessageReceived(summary);
                    break;
                case FriendInviteStatusMessage.InviteStatusType.Declined:
                    TORBENIADebug.LogFormat("FriendsManager.OnPrivateMessageReceived - received friend decline status from friend: {0}", sender);
                    this.OnDeclinedPrivateMessageReceived(summary);
                    break;
                case FriendInviteStatusMessage.InviteStatusType.Uninvited:
                    TORBENIADebug.LogFormat("FriendsManager.OnPrivateMessageReceived - received friend uninvite status from friend: {0}", sender);
                    this.OnUninvitePrivateMessageReceived(summary);
                    break;
                default:
                    TORBENIADebug.LogError("Unhandled friend invite status message type, please handle!");
                    break;
            }
        }
    }

    /// <summary>
    /// RequestList gains the sender unless already present. A later cloud script reply that
    /// rebuilds RequestList replaces this local entry with the server's view.
    /// </summary>
    private void OnInvitedPrivateMessageReceived(FriendSummaryData senderSummary)
    {
        //For now, we only add them to our friend requests list, pending requests waits for playfab to give us a confirmation!
        if (!this.RequestList.ContainsKey(senderSummary.PlayFabId))
        {
            this.RequestList.Add(senderSummary.PlayFabId, senderSummary);
        }

        //Update account info
        FriendAccountData friendAccountData;
        // Any matched contact for the sender is marked as being in an invite, so AccountFriendList
        // stops offering them.
        if (CheckIfAccountFriendExists(senderSummary.PlayFabId, out friendAccountData))
        {
            friendAccountData.Status = FriendAccountData.FriendAccountStatus.InInviteProcess;
        }
    }

    /// <summary>
    /// Adding the sender here makes the next suitable Ready frame send the acknowledgement, which
    /// queues AddFriend for them and ends in a list refresh.
    /// </summary>
    private void OnAcceptedPrivateMessageReceived(FriendSummaryData senderSummary)
    {
        //Add them as friends, also we need to make sure that they are not in our accepted list
        if (!this.AcceptedList.ContainsKey(senderSummary.PlayFabId))
        {
            this.AcceptedList.Add(senderSummary.PlayFabId, senderSummary);
        }

        //Update account info
        FriendAccountData friendAccountData;
        if (CheckIfAccountFriendExists(senderSummary.PlayFabId, out friendAccountData))
        {
            friendAccountData.Status = FriendAccountData.FriendAccountStatus.InFriendList;
        }
    }

    /// <summary>
    /// Only the pending invite is removed; nothing is sent to the server. The matched contact
    /// becomes invitable again.
    /// </summary>
    private void OnDeclinedPrivateMessageReceived(FriendSummaryData senderSummary)
    {
        //Removed from pending list
        if (this.PendingList.ContainsKey(senderSummary.PlayFabId))
        {
            this.PendingList.Remove(senderSummary.PlayFabId);
        }

        //Update account info
        FriendAccountData friendAccountData;
        if (CheckIfAccountFriendExists(senderSummary.PlayFabId, out friendAccountData))
        {
            friendAccountData.Status = FriendAccountData.FriendAccountStatus.PendingUserInvite;
        }
    }

    /// <summary>
    /// The acknowledgement on a later Ready frame turns this entry into a RemoveFriend request.
    /// </summary>
    private void OnUninvitePrivateMessageReceived(FriendSummaryData senderSummary)
    {
        //For now, we only add them to our uninvited list, they will get removed next time a connection with PF is made!
        if (!this.UninvitedList.ContainsKey(senderSummary.PlayFabId))
        {
            this.UninvitedList.Add(senderSummary.PlayFabId, senderSummary);
        }

        //Update account info
        FriendAccountData friendAccountData;
        if (CheckIfAccountFriendExists(senderSummary.PlayFabId, out friendAccountData))
        {
            friendAccountData.Status = FriendAccountData.FriendAccountStatus.PendingUserInvite;
        }
    }

    /// <summary>
    /// Status updates can arrive at any time and are only buffered here. For example, updates for A
    /// of Online then Offline before the next Ready frame leave just Offline to apply.
    /// </summary>
    private void OnFriendStatusUpdateReceived(string friendPlayFabID, FriendStatus friendStatus)
    {
        //Note: Status messages arrive one by one, so the pending list is indexed by player
        //      to make sure that only one status per player is applied per Update call
        if (!_pendingStatusUpdates.ContainsKey(friendPlayFabID))
        {
            _pendingStatusUpdates.Add(friendPlayFabID, friendStatus);
        }
        else
        {
            // Status updates are only buffered here and applied on the next Update in the Ready
            // state, so a later update for the same player overwrites an earlier one and only the
            // newest status is kept.
            _pendingStatusUpdates[friendPlayFabID] = friendStatus;
        }
    }
    #endregion

    #region Playfab callbacks
    /// <summary>
    /// Replaces FriendList from the server result, then hands over to ConfigureFriendStatusUpdates
    /// for the subscription diff on the next frame.
    /// </summary>
    private void GetFriendsListSuccessCallback(GetFriendsListResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.WaitingForFriendsList)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.GetFriendsListSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.WaitingForFriendsList, this.ConnectionState);
            return;
        }

        TORBENIADebug.LogFormat("FriendsManager.GetFriendsListSuccessCallback - Obtained friends list: {0} friend(s)", result.Friends.Count);

        this.RefreshFriendList(result.Friends);
        
        this.ConnectionState = ManagerConnectionState.ConfigureFriendStatusUpdates;
    }

    /// <summary>
    /// No error is passed on to callers; the manager simply stays in the fetch loop until a request
    /// succeeds.
    /// </summary>
    private void GetFriendsListErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.GetFriendsListErrorCallback - Failed to obtain friends: {0}", error.ErrorMessage);

        // A failed fetch returns to GetFriendsList, so Update retries on the next frame with no
        // back-off.
        this.ConnectionState = ManagerConnectionState.GetFriendsList;   //Try again
    }

    /// <summary>
    /// The state check prevents a late reply from moving a manager that is no longer in
    /// AddRemoveFriends.
    /// </summary>
    private void AddFriendRequestSuccessCallback(AddFriendResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.AddRemoveFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.AddFriendRequestSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.AddRemoveFriends, this.ConnectionState);
            return;
        }

        // A reply with Created false is logged but still counted as finished, so the queue keeps
        // draining.
        if (!result.Created)
        {
            TORBENIADebug.LogError("FriendsManager.AddFriendRequestSuccessCallback - Failed to add friend");
        }

        this.CheckIfFinalAddRemoveRequest();
    }

    /// <summary>
    /// This path does not check the state, unlike the success callback.
    /// </summary>
    private void AddFriendRequestErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.AddFriendRequestErrorCallback - Failed to add friend: {0}", error.ErrorMessage);
        // Errors also advance the queue. Otherwise the manager would stay in AddRemoveFriends
        // forever.
        this.CheckIfFinalAddRemoveRequest();
    }

    /// <summary>
    /// The analytics event is sent after the queue check, including when that check starts the
    /// final refresh.
    /// </summary>
    private void RemoveFriendRequestSuccessCallback(RemoveFriendResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.AddRemoveFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.RemoveFriendRequestSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.AddRemoveFriends, this.ConnectionState);
            return;
        }

        this.CheckIfFinalAddRemoveRequest();
        AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.RemovedFriend, null);
    }

    /// <summary>
    /// Like the add error path, a failed removal still counts toward emptying the queues.
    /// </summary>
    private void RemoveFriendRequestErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.RemoveFriendRequestErrorCallback - Failed to remove friend: {0}", error.ErrorMessage);
        this.CheckIfFinalAddRemoveRequest();
    }

    /// <summary>
    /// ResultsEncoded is a JSON object whose values are JSON strings. The pending key holds
    /// summaries of every outstanding invite, and the requests key holds the IDs that were just
    /// invited.
    /// </summary>
    private void InviteFriendsSuccessCallback(RunCloudScriptResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.InvitingFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.InviteFriendsSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.InvitingFriends, this.ConnectionState);
            return;
        }

        TORBENIADebug.LogFormat("FriendsManager.InviteFriendsSuccessCallback - {0} - {1}", result.ResultsEncoded, result.ActionLog);

        Dictionary<string, string> invitesResultDict = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultsEncoded);
        // If the reply lacks a key, the manager goes back to Ready without touching its lists, so
        // the local state keeps its values from before the call.
        if ((invitesResultDict == null) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY)) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY)))
        {
            TORBENIADebug.LogError("FriendsManager.InviteFriendsSuccessCallback - Missing corresponding data for keys: pending invites list key/friend requests list key");
            this.ConnectionState = ManagerConnectionState.Ready;
            return;
        }

        //Extract the pending friends list, this should be the updated list
        FriendSummaryData[] pendingInvitesArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(invitesResultDict[FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY]);
        TORBENIADebug.LogFormat("FriendsManager.InviteFriendsSuccessCallback - There are {0} friend(s) pending", pendingInvitesArray.Length);

        // PendingList is rebuilt from the server's full list, so entries from earlier Declined
        // messages or start-up are superseded.
        this.PendingList = new Dictionary<string, FriendSummaryData>();
        foreach (FriendSummaryData friend in pendingInvitesArray)
        {
            TORBENIADebug.LogFormat("FriendsManager.InviteFriendsSuccessCallback - Pending Friend: {0},{1}", friend.PlayFabId, friend.DisplayName);
            this.PendingList.Add(friend.PlayFabId, friend);
        }
        
        //Tell our new friend invite has been sent!!
        string[] friendRequestsArray = PlayFab.Json.JsonConvert.DeserializeObject<string[]>(invitesResultDict[FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY]);

        //Send private message
        foreach (string friendPlayFabID in friendRequestsArray)
        {
            TORBENIADebug.LogFormat("FriendsManager.InviteFriendsSuccessCallback - Newly-invited friend, sending private message: {0}", friendPlayFabID);

            AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.SentFriendRequest, null);

            FriendInviteStatusMessage friendInviteStatusMessage = new FriendInviteStatusMessage();
            friendInviteStatusMessage.StatusType = FriendInviteStatusMessage.InviteStatusType.Invited;
            friendInviteStatusMessage.DisplayName = PlayerDataManager.Instance.DisplayName;

            // If the comm connection is down the message is skipped and not queued, so the other
            // player learns of the change only through the server lists.
            if (CommManager.Instance.IsConnected)
                CommManager.Instance.SendPrivateMessage(friendPlayFabID, friendInviteStatusMessage);
            else
                TORBENIADebug.LogWarning("FriendsManager.InviteFriendsSuccessCallback - could not send message because not connected");

            //Update account info
            FriendAccountData friendAccountData;
            if (CheckIfAccountFriendExists(friendPlayFabID, out friendAccountData))
            {
                friendAccountData.Status = FriendAccountData.FriendAccountStatus.InInviteProcess;
            }
        }
        
        // The manager returns to Ready after the messages are sent, whether or not they could be
        // delivered.
        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// A failed invite leaves all lists unchanged and does not raise OnInvite.
    /// </summary>
    private void InviteFriendsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.InviteFriendsErrorCallback - Failed to invite friend: {0}", error.ErrorMessage);

        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// RequestList is rebuilt from the server, and each ID under the accepted key is messaged,
    /// marked InFriendList and queued for AddFriend.
    /// </summary>
    private void AcceptFriendsSuccessCallback(RunCloudScriptResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.AcceptingFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.AcceptFriendsSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.AcceptingFriends, this.ConnectionState);
            return;
        }

        TORBENIADebug.LogFormat("FriendsManager.AcceptFriendsSuccessCallback - {0} - {1}", result.ResultsEncoded, result.ActionLog);

        // The key check requires both the requests key and the accepted key; either one missing
        // returns to Ready with nothing changed.
        Dictionary<string, string> invitesResultDict = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultsEncoded);
        if ((invitesResultDict == null) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY)) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY)))
        {
            TORBENIADebug.LogError("FriendsManager.AcceptFriendsSuccessCallback - Missing corresponding data for keys: friend requests list key/accepted friend list key");
            this.ConnectionState = ManagerConnectionState.Ready;
            return;
        }

        FriendSummaryData[] friendRequestArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(invitesResultDict[FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY]);
        
        TORBENIADebug.LogFormat("FriendsManager.AcceptFriendsSuccessCallback - There are {0} friend request(s)", friendRequestArray.Length);
        this.RequestList = new Dictionary<string, FriendSummaryData>();
        foreach (FriendSummaryData friend in friendRequestArray)
        {
            TORBENIADebug.LogFormat("FriendsManager.AcceptFriendsSuccessCallback - Friend Request: {0},{1}", friend.PlayFabId, friend.DisplayName);
            this.RequestList.Add(friend.PlayFabId, friend);
        }

        // Accepting a request locally also requires AddFriend for each new friend. That goes
        // through the AddRemoveFriends pipeline, which ends in a friends list refresh.
        string[] acceptedFriendsArray = PlayFab.Json.JsonConvert.DeserializeObject<string[]>(invitesResultDict[FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY]);
        List<string> pidsToAdd = new List<string>();
        foreach (string friendPlayFabID in acceptedFriendsArray)
        {
            pidsToAdd.Add(friendPlayFabID);
            TORBENIADebug.LogFormat("FriendsManager.AcceptFriendsSuccessCallback - Newly-accepted friend, sending private message and adding friend: {0}", friendPlayFabID);

            //Send our new friend an internal private message that the invite is accepted
            FriendInviteStatusMessage friendInviteStatusMessage = new FriendInviteStatusMessage();
            friendInviteStatusMessage.StatusType = FriendInviteStatusMessage.InviteStatusType.Accepted;
            friendInviteStatusMessage.DisplayName = PlayerDataManager.Instance.DisplayName;

            if (CommManager.Instance.IsConnected)
                CommManager.Instance.SendPrivateMessage(friendPlayFabID, friendInviteStatusMessage);
            else
                TORBENIADebug.LogWarning("FriendsManager.AcceptFriendsSuccessCallback - could not send message because not connected");

            //Update account info
            FriendAccountData friendAccountData;
            if (CheckIfAccountFriendExists(friendPlayFabID, out friendAccountData))
            {
                friendAccountData.Status = FriendAccountData.FriendAccountStatus.InFriendList;
            }
        }

        // When no IDs come back the manager returns straight to Ready, because entering
        // AddRemoveFriends with an empty queue would never reach CheckIfFinalAddRemoveRequest.
        if (pidsToAdd.Count == 0)
        {
            this.ConnectionState = ManagerConnectionState.Ready;
        }
        else
        {
            //Add friends will play nicely with the current refresh pipeline
            this.ConnectionState = ManagerConnectionState.AddRemoveFriends;
            // The state has to be AddRemoveFriends before QueueAddFriends runs, because
            // QueueAddFriends rejects any other state.
            this.QueueAddFriends(pidsToAdd);
        }

        // Sent once per reply that passes the key check, including one with no accepted IDs.
        AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.AcceptedFriendRequest, null);
    }

    /// <summary>
    /// A failed accept leaves the request in RequestList, so AcceptFriend can be called again.
    /// </summary>
    private void AcceptFriendsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.AcceptFriendsErrorCallback - Failed to accept friend: {0}", error.ErrorMessage);

        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// Rebuilds PendingList, then turns the confirmed accepted IDs into AddFriend requests and the
    /// confirmed uninvited IDs into RemoveFriend requests. Local entries are removed only for IDs
    /// the server confirmed.
    /// </summary>
    private void AcknowledgeFriendUpdatesSuccessCallback(RunCloudScriptResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.AcknowledgingFriendUpdates)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.AcknowledgingFriendUpdates, this.ConnectionState);
            return;
        }

        TORBENIADebug.LogFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - {0} - {1}", result.ResultsEncoded, result.ActionLog);
        // The unqualified JsonConvert resolves to the PlayFab.Json version through the using
        // directives.
        Dictionary<string, string> acceptResultDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultsEncoded);
        if ((acceptResultDict == null) || (!acceptResultDict.ContainsKey(FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY) || (!acceptResultDict.ContainsKey(FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY)) || (!acceptResultDict.ContainsKey(FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY))))
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - Missing corresponding data for keys {0}, {1}, {2}", FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY, FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY, FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY);
            this.ConnectionState = ManagerConnectionState.Ready;
            return;
        }

        //Extract Invited friend
        FriendSummaryData[] updatedPendingArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(acceptResultDict[FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY]);
        TORBENIADebug.LogFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - There are {0} pending request(s)", updatedPendingArray.Length);
        this.PendingList = new Dictionary<string, FriendSummaryData>();
        foreach (FriendSummaryData friend in updatedPendingArray)
        {
            TORBENIADebug.LogFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - Pending Friend: {0},{1}", friend.PlayFabId, friend.DisplayName);
            this.PendingList.Add(friend.PlayFabId, friend);
        }

        //Extract and handle accepted friends
        string[] acceptedFriendsArray = PlayFab.Json.JsonConvert.DeserializeObject<string[]>(acceptResultDict[FRIENDS_MANAGER_ACCEPTEDFRIEND_LIST_KEY]);
        List<string> pidsToAdd = new List<string>();
        // IDs the server confirms are removed from AcceptedList. Without this, the next Ready
        // frame would acknowledge them again.
        foreach (string acceptedFriendPlayFabID in acceptedFriendsArray)
        {
            pidsToAdd.Add(acceptedFriendPlayFabID);
            TORBENIADebug.LogFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - Friend request has been accepted by: {0}", acceptedFriendPlayFabID);
            //Remove from the list locally, we are going to re-add them as friends in the next steps
            if (this.AcceptedList.ContainsKey(acceptedFriendPlayFabID))
            {
                this.AcceptedList.Remove(acceptedFriendPlayFabID);
            }

            //Update account info
            FriendAccountData friendAccountData;
            if (CheckIfAccountFriendExists(acceptedFriendPlayFabID, out friendAccountData))
            {
                friendAccountData.Status = FriendAccountData.FriendAccountStatus.InFriendList;
            }
        }
        
        //Extract and handle uninvited friends
        string[] uninvitedFriendsArray = PlayFab.Json.JsonConvert.DeserializeObject<string[]>(acceptResultDict[FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY]);
        List<string> pidsToRemove = new List<string>();
        // Confirmed uninvites leave UninvitedList and the matched contact becomes invitable again.
        foreach (string uninvitedFriendPlayFabID in uninvitedFriendsArray)
        {
            pidsToRemove.Add(uninvitedFriendPlayFabID);
            TORBENIADebug.LogFormat("FriendsManager.AcknowledgeFriendUpdatesSuccessCallback - Uninvite request has been confirmed for friend: {0}", uninvitedFriendPlayFabID);
            //Remove from the list locally, we are going to remove them as friends in the next steps
            if (this.UninvitedList.ContainsKey(uninvitedFriendPlayFabID))
            {
                this.UninvitedList.Remove(uninvitedFriendPlayFabID);
            }

            //Update account info
            FriendAccountData friendAccountData;
            if (CheckIfAccountFriendExists(uninvitedFriendPlayFabID, out friendAccountData))
            {
                friendAccountData.Status = FriendAccountData.FriendAccountStatus.PendingUserInvite;
            }
        }

        // With nothing to add or remove the manager returns to Ready directly. AddRemoveFriends
        // with empty queues would never leave that state, because only a request callback triggers
        // the final check.
        if ((pidsToAdd.Count == 0) && (pidsToRemove.Count == 0))
        {
            this.ConnectionState = ManagerConnectionState.Ready;
        }
        else
        {
            //Add friends will play nicely with the current refresh pipeline
            this.ConnectionState = ManagerConnectionState.AddRemoveFriends;

            // The order of queueing does not affect sending, because
            // ProcessAddRemoveFriendRequests always sends adds before removes.
            if (pidsToAdd.Count > 0)
                this.QueueAddFriends(pidsToAdd);

            if (pidsToRemove.Count > 0)
                this.QueueRemoveFriends(pidsToRemove);
        }
    }
    
    /// <summary>
    /// AcceptedList and UninvitedList stay filled, so the acknowledgement is sent again on a later
    /// suitable Ready frame.
    /// </summary>
    private void AcknowledgeFriendUpdatesErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.AcknowledgeAcceptFriendsErrorCallback - Failed to acknowledge accept friend: {0}", error.ErrorMessage);
        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// RequestList is rebuilt from the server. The IDs under the pending key are the declined
    /// players, and each one is sent a Declined message.
    /// </summary>
    private void DeclineFriendsSuccessCallback(RunCloudScriptResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.DecliningFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.DeclineFriendsSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.DecliningFriends, this.ConnectionState);
            return;
        }

        TORBENIADebug.LogFormat("FriendsManager.DeclineFriendsSuccessCallback - {0} - {1}", result.ResultsEncoded, result.ActionLog);

        Dictionary<string, string> invitesResultDict = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultsEncoded);
        if ((invitesResultDict == null) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY)) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY)))
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.DeclineFriendsSuccessCallback - Missing corresponding data for keys {0}, {1}", FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY, FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY);
            this.ConnectionState = ManagerConnectionState.Ready;
            return;
        }

        FriendSummaryData[] friendRequestArray = PlayFab.Json.JsonConvert.DeserializeObject<FriendSummaryData[]>(invitesResultDict[FRIENDS_MANAGER_FRIENDREQUESTS_LIST_KEY]);
        TORBENIADebug.LogFormat("FriendsManager.DeclineFriendsSuccessCallback - There are {0} friend request(s)", friendRequestArray.Length);

        this.RequestList = new Dictionary<string, FriendSummaryData>();
        foreach (FriendSummaryData friend in friendRequestArray)
        {
            TORBENIADebug.LogFormat("FriendsManager.DeclineFriendsSuccessCallback - Friend Request: {0},{1}", friend.PlayFabId, friend.DisplayName);
            this.RequestList.Add(friend.PlayFabId, friend);
        }

        string[] declinedFriendsArray = PlayFab.Json.JsonConvert.DeserializeObject<string[]>(invitesResultDict[FRIENDS_MANAGER_PENDINGINVITES_LIST_KEY]);
        foreach (string friendPlayFabID in declinedFriendsArray)
        {
            TORBENIADebug.LogFormat("FriendsManager.DeclineFriendsSuccessCallback - Newly-declined friend, sending private message: {0}", friendPlayFabID);

            // One analytics event is sent per declined ID, not per call.
            AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.DeclinedFriendRequest, null);

            //Send the friend an internal private message that the invite is declined
            FriendInviteStatusMessage friendInviteStatusMessage = new FriendInviteStatusMessage();
            friendInviteStatusMessage.StatusType = FriendInviteStatusMessage.InviteStatusType.Declined;
            friendInviteStatusMessage.DisplayName = PlayerDataManager.Instance.DisplayName;

            if (CommManager.Instance.IsConnected)
                CommManager.Instance.SendPrivateMessage(friendPlayFabID, friendInviteStatusMessage);
            else
                TORBENIADebug.LogWarning("FriendsManager.DeclineFriendsSuccessCallback - could not send message because not connected");

            //Update account info
            FriendAccountData friendAccountData;
            if (CheckIfAccountFriendExists(friendPlayFabID, out friendAccountData))
            {
                friendAccountData.Status = FriendAccountData.FriendAccountStatus.PendingUserInvite;
            }
        }

        // Declining adds no friends, so the manager goes straight back to Ready without a list
        // refresh.
        this.ConnectionState = ManagerConnectionState.Ready;
        
    }

    private void DeclineFriendsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.DeclineFriendsErrorCallback - Failed to decline friend: {0}", error.ErrorMessage);

        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// Each ID under the uninvited key is messaged, marked PendingUserInvite and queued for
    /// RemoveFriend. The following refresh then drops it from FriendList.
    /// </summary>
    private void UninviteFriendsSuccessCallback(RunCloudScriptResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.UninvitingFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.UninviteFriendsSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.UninvitingFriends, this.ConnectionState);
            return;
        }

        TORBENIADebug.LogFormat("FriendsManager.UninviteFriendsSuccessCallback - {0} - {1}", result.ResultsEncoded, result.ActionLog);

        Dictionary<string, string> invitesResultDict = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(result.ResultsEncoded);
        if ((invitesResultDict == null) || (!invitesResultDict.ContainsKey(FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY)))
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.UninviteFriendsSuccessCallback - Missing corresponding data for keys {0}", FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY);
            this.ConnectionState = ManagerConnectionState.Ready;
            return;
        }

        // The uninvited key alone is required here; no other list in the reply is read.
        string[] uninvitedFriendsArray = PlayFab.Json.JsonConvert.DeserializeObject<string[]>(invitesResultDict[FRIENDS_MANAGER_UNINVITEDFRIEND_LIST_KEY]);
        List<string> playFabIDsToRemove = new List<string>();
        foreach (string friendPlayFabID in uninvitedFriendsArray)
        {
            playFabIDsToRemove.Add(friendPlayFabID);
            TORBENIADebug.LogFormat("FriendsManager.UninviteFriendsSuccessCallback - Uninvited friend, sending private message and removing friend: {0}", friendPlayFabID);

            //Send the friend an internal private message that they have been uninvited
            FriendInviteStatusMessage friendInviteStatusMessage = new FriendInviteStatusMessage();
            friendInviteStatusMessage.StatusType = FriendInviteStatusMessage.InviteStatusType.Uninvited;
            friendInviteStatusMessage.DisplayName = PlayerDataManager.Instance.DisplayName;

            if (CommManager.Instance.IsConnected)
                CommManager.Instance.SendPrivateMessage(friendPlayFabID, friendInviteStatusMessage);
            else
                TORBENIADebug.LogWarning("FriendsManager.UninviteFriendsSuccessCallback - could not send message because not connected");

            //Update account info
            FriendAccountData friendAccountData;
            if (CheckIfAccountFriendExists(friendPlayFabID, out friendAccountData))
            {
                friendAccountData.Status = FriendAccountData.FriendAccountStatus.PendingUserInvite;
            }
        }

        // With no IDs returned there is nothing to remove, so the manager returns to Ready instead
        // of entering AddRemoveFriends with empty queues.
        if (playFabIDsToRemove.Count == 0)
        {
            this.ConnectionState = ManagerConnectionState.Ready;
        }
        else
        {
            //Remove friends will play nicely with the current refresh pipeline
            this.ConnectionState = ManagerConnectionState.AddRemoveFriends;
            this.QueueRemoveFriends(playFabIDsToRemove);
        }
    }

    /// <summary>
    /// The friend stays in FriendList, and UninviteFriend can be tried again once Ready.
    /// </summary>
    private void UninviteFriendsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.UninviteFriendsErrorCallback - Failed to uninvite friend: {0}", error.ErrorMessage);

        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// Clears every local list and queue, then removes each former friend one request at a time.
    /// The final refresh rebuilds FriendList from the server.
    /// </summary>
    private void ResetFriendListsSuccessCallback(RunCloudScriptResult result)
    {
        if (this.ConnectionState != ManagerConnectionState.ResetFriends)
        {
            TORBENIADebug.LogErrorFormat("FriendsManager.ResetFriendListsSuccessCallback - This method should only be called from the {0} state, current state {1}", ManagerConnectionState.ResetFriends, this.ConnectionState);
            return;
        }

        // The ID list is copied before ResetCachedFriendLists replaces the dictionaries. Otherwise
        // there would be nothing left to remove on the server.
        this.ResetFriendRequestsLists();
        List<string> playFabIDsToRemove = this.FriendList.Keys.ToList();
        // This also replaces _oldFriendList with an empty dictionary. After the removes and the
        // refresh, nothing is left to unsubscribe from.
        this.ResetCachedFriendLists();

        // With no friends to remove, the manager goes straight to Ready; the cleared lists then
        // stay empty until the next messages or replies.
        if (playFabIDsToRemove.Count > 0)
        {
            // The state must be AddRemoveFriends before queueing, or QueueRemoveFriends drops the
            // IDs.
            this.ConnectionState = ManagerConnectionState.AddRemoveFriends;
            this.QueueRemoveFriends(playFabIDsToRemove);
        }
        else
        {
            this.ConnectionState = ManagerConnectionState.Ready;
        }
    }

    /// <summary>
    /// Nothing was cleared, so the local lists remain as they were before the reset.
    /// </summary>
    private void ResetFriendListsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.ResetFriendListsErrorCallback - Failed to reset friend lists: {0}", error.ErrorMessage);
        this.ConnectionState = ManagerConnectionState.Ready;
    }

    /// <summary>
    /// Each returned pair updates the matching contact's PlayFabID and Status through
    /// UpdateAccountFriendStatusAndPlayFabId. Contacts missing from the reply keep RequirePlayFabId
    /// and are sent again.
    /// </summary>
    private void GetPlayFabIDsFromGoogleIDsSuccessCallback(GetPlayFabIDsFromGoogleIDsResult result)
    {
        foreach (GooglePlayFabIdPair keyValuePair in result.Data)
        {
            // IDs returned for contacts that are no longer in _accountFriends are skipped, because
            // UpdateAccountFriendStatusAndPlayFabId would throw on them.
            if (!_accountFriends.ContainsKey(keyValuePair.GoogleId))
            {
                TORBENIADebug.LogWarning("FriendsManager.GetPFIDsFromGoogleIDsSuccessCallback - Friend ID missing from third party list!");
                continue;
            }

            this.UpdateAccountFriendStatusAndPlayFabId(keyValuePair.GoogleId, keyValuePair.PlayFabId);
        }
    }

    /// <summary>
    /// No status is changed, so the same contacts are looked up again on the next Ready frame.
    /// </summary>
    private void GetPlayFabIDsFromGoogleIDsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.GetPFIDsFromGoogleIDsErrorCallback - Failed to map PIDs: {0}", error.ErrorMessage);
    }
    
    /// <summary>
    /// Works like the Google callback but keys the contacts by GameCenterId, so the same dictionary
    /// serves both kinds of ID.
    /// </summary>
    private void GetPlayFabIDsFromGameCenterIDsSuccessCallback(GetPlayFabIDsFromGameCenterIDsResult result)
    {
        foreach (GameCenterPlayFabIdPair keyValuePair in result.Data)
        {
            if (!_accountFriends.ContainsKey(keyValuePair.GameCenterId))
            {
                TORBENIADebug.LogWarning("FriendsManager.GetPFIDsFromGameCenterIDsSuccessCallback - Friend ID missing from third party list!");
                continue;
            }

            this.UpdateAccountFriendStatusAndPlayFabId(keyValuePair.GameCenterId, keyValuePair.PlayFabId);
        }
    }

    /// <summary>
    /// Only logs the error; the contacts involved are left unchanged.
    /// </summary>
    private void GetPlayFabIDsFromGameCenterIDsErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("FriendsManager.GetPFIDsFromGameCenterIDsErrorCallback - Failed to map PIDs: {0}", error.ErrorMessage);
    }

    /// <summary>
    /// Records the resolved name and ID for the next Ready frame and reports Success to OnInvite.
    /// </summary>
    private void GetAccountInfoSuccessCallback(GetAccountInfoResult result)
    {
        // Add throws if the same display name is already queued. The invite itself is sent later
        // from Update in the Ready state, through HandleInviteFriendRequests.
        _existingFriends.Add(result.AccountInfo.TitleInfo.DisplayName, result.AccountInfo.PlayFabId);
        // Success here only means the name was resolved to a player account. The cloud script
        // invite has not been sent yet.
        FireOnInviteEvent(FriendInviteResultCode.Success);
    }

    /// <summary>
    /// The lookup's error is logged, and listeners get FailedUserNotFound; nothing is queued.
    /// </summary>
    private void GetAccountInfoErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogWarningFormat("FriendsManager.GetAccountInfoErrorCallback - Failed to map username to PID: {0}-{1}", error.Error, error.ErrorMessage);
        FireOnInviteEvent(FriendInviteResultCode.FailedUserNotFound);
    }
    #endregion
}
