/*
 * Runs Tilly, a singleton NPC that takes repair jobs from a FIFO queue one at a time and tracks
 * spare parts taken from shelves. A coroutine polls every five seconds. It starts the next queued
 * job, or starts a restock once enough parts are used, by sending the job's name as an event to
 * the FSM. Job completion is guarded by IsJobInteractionDone and broadcast shard-wide, so every
 * client raises OnTillyFinishingAction. State is packed into TillyStateMessage: the master client
 * answers a late joiner's request with it and re-broadcasts it after parts change, and every
 * receiver applies it in TillyStateRPC.
 */
using DarkTonic.MasterAudio;
using TORBENIA.GeneralExtensions;
using TORBENIA.UnityExtensions;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TillyController : NPCController
{
    #region Internal Classes
    /// <summary>
    /// Pairs the outbound and return waypoint paths for one job.
    /// </summary>
    public class TillyJobDestinations
    {
        public NavHelper.WayPointsPath JobPathTo;
        public NavHelper.WayPointsPath JobPathBack;

        public TillyJobDestinations(NavHelper.WayPointsPath pathTo, NavHelper.WayPointsPath pathBack)
        {
            JobPathTo = pathTo;
            JobPathBack = pathBack;
        }
    }
    #endregion

    #region Enums
    /// <summary>
    /// Numeric values matter: job completions arrive over the network as an int and are cast back
    /// to this enum.
    /// </summary>
    public enum TillyInteraction
    {
        None = 0,
        FixLss = 1,
        FixStella = 2,
        UpdatingPartsStock = 3,
        FixFrank = 4,
        FixGallon = 5,
    }

    /// <summary>
    /// Names are used through ToString as dialogue playlist keys, as Awake does for the poked
    /// playlist.
    /// </summary>
    public enum DialoguePlaylistName
    {
        TillyNeedsToGoToALocation,
        TillyOptionsWhenPoked,
        TillyFixingInProgress
    }
    #endregion

    #region Constants
    /// <summary>
    /// Must match the [PunRPC] method names below, since Photon resolves RPCs by name.
    /// </summary>
    private const string TILLY_STATE_RPC_CALL = "TillyStateRPC";
    public const string TILLY_PART_ITEM_ID = "Consumable_TillyPart";
    private const string TAKE_PART_FROM_SHELVE_RPC_CALL = "TakePartFromShelveRPC";
    #endregion

    #region Static Fields
    /// <summary>
    /// Assigned in Awake; with several instances the last one to wake wins.
    /// </summary>
    private static TillyController _instance;
    /// <summary>
    /// Raised by FinishJob with the finished job, for both local completions and ones received from
    /// other clients.
    /// </summary>
    public static System.Action<TillyInteraction> OnTillyFinishingAction;
    #endregion

    #region Inspector Variables
    /// <summary>
    /// Restock threshold: e.g. with 3, once three parts are taken and Tilly is idle with an empty
    /// queue, the coroutine starts UpdatingPartsStock.
    /// </summary>
    public int MaxSpareParts;

    public Transform SparePartSpawnPoint;
    public GameObject TillySparePartsPrefab;
    #endregion

    #region Public Properties
    public static TillyController Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// None means idle; the coroutine also uses it to clear InJob.
    /// </summary>
    public TillyInteraction CurrentJob { get; private set; }

    /// <summary>
    /// Picks between the normal dialogue clip and its "_AP" variant when Tilly or Andy speaks.
    /// </summary>
    public bool IsInSameRoom { get { return ShardManager.Instance.DestinationScene == TillyIsInRoom; } }

    /// <summary>
    /// Throws KeyNotFoundException for None or UpdatingPartsStock, which have no destination entry.
    /// </summary>
    public NavHelper.WayPointsPath JobPathTo
    {
        get
        {
            if (_destinationDict == null)
                SetupDestinationDictionary();

            return _destinationDict[CurrentJob].JobPathTo;
        }
    }

    public NavHelper.WayPointsPath JobPathBack
    {
        get
        {
            if (_destinationDict == null)
                SetupDestinationDictionary();

            return _destinationDict[CurrentJob].JobPathBack;
        }
    }
    #endregion

    #region Private Variables
    /// <summary>
    /// FIFO queue with no duplicates; replaced wholesale by GetNextJob and by synced state.
    /// </summary>
    private List<TillyInteraction> _joblist = new List<TillyInteraction>();
    /// <summary>
    /// LocationIndex values of shelf parts taken since the last release; drives hiding and the
    /// restock threshold.
    /// </summary>
    private List<int> _usedPartIndices;
    private GameObject _tillySparePartsInstance;
    private TillySparePartConsumable[] _tillyParts;
    private Dictionary<TillyInteraction, TillyJobDestinations> _destinationDict;

    public SceneConstants.Scene TillyIsInRoom = SceneConstants.Scene.Warehouse;
    #endregion

    #region Public Methods
    /// <summary>
    /// A job already queued is ignored silently. Otherwise it is queued, and a roll in 0..1 picks
    /// the announcement: below 0.5 Andy's airfield call plays, otherwise Roger asks players for
    /// help.
    /// </summary>
    public void AddJob(TillyInteraction newJob)
    {
        if (_joblist.Contains(newJob))
            return;

        _joblist.Add(newJob);

        float chance = Random.Range(0, 1f);
        if (chance < 0.5f)
            MasterAudio.PlaySound3DAndForget(AndyController.Instance.IsInSameRoom ? SoundNames.AA_DIAL_ANDY_Tilly_please_report_to_the_Airfield.ToString() : SoundNames.AA_DIAL_ANDY_Tilly_please_report_to_the_Airfield_AP.ToString() , transform);
        else
            RogerController.Instance.PlayRandomClipAskingPlayersForHelp();

        TORBENIADebug.Log($"[Tilly-b] Added job: {newJob}.");
    }

    /// <summary>
    /// True only when Tilly is in a job whose car no longer shows the breaking interaction or has
    /// already started it. FixLss never reports done here, and idle always returns false.
    /// </summary>
    public bool CheckIfCurrentJobIsDone()
    {
        if (InJob)
        {
            switch (CurrentJob)
            {
                case TillyInteraction.FixLss:
                    break;
                case TillyInteraction.FixGallon:
                    {
                        if (!GallonCar.Instance.CurrentGallonState.HasFlag(GallonState.ShowBreakingInteraction) || GallonCar.Instance.HasInteractionStarted)
                            return true;
                    }
                    break;
                case TillyInteraction.FixFrank:
                    {
                        if (!FrankCar.Instance.CurrentFrankState.HasFlag(FrankState.ShowBreakingInteraction) || FrankCar.Instance.HasInteractionStarted)
                            return true;
                    }
                    break;
                case TillyInteraction.FixStella:
                    {
                        if (!StellaCar.Instance.CurrentStellaState.HasFlag(StellaState.ShowBreakingInteraction) || StellaCar.Instance.HasInteractionStarted)
                            return true;
                    }
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// The completion is broadcast to the shard before the local logic runs; receivers route it
    /// through the same guarded FinishCurrentJobLogic.
    /// </summary>
    public void FinishCurrentJob()
    {
        //This is so that in case of lag or etc. the event raised from the car is only processed once
        if (!IsJobInteractionDone)
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.TillyFinishJob, CurrentJob);

            FinishCurrentJobLogic();

            MasterAudio.PlaySound3DAndForget(IsInSameRoom ? SoundNames.AA_DIAL_TILLY_Andy_the_part_has_been_delivered.ToString() : SoundNames.AA_DIAL_TILLY_Andy_the_part_has_been_delivered_AP.ToString(), transform);
        }
    }

    /// <summary>
    /// Clears the job after the base teardown so the coroutine's None check resets InJob on its
    /// next tick.
    /// </summary>
    public override void EndJob()
    {
        base.EndJob();
        CurrentJob = TillyInteraction.None;
        RogerController.Instance.PlayClipSayThanksToTilly();
    }

    /// <summary>
    /// Sends to Others and then applies locally, so every client records the same index; the master
    /// then publishes the new state.
    /// </summary>
    public void TakePartFromShelve(int partIndex)
    {
        PhotonViewInstance.RPC(TAKE_PART_FROM_SHELVE_RPC_CALL, PhotonTargets.Others, partIndex);
        TakePartFromShelveRPC(partIndex);
    }

    /// <summary>
    /// The new instance sits at the spawn point with zero local offset and is kept for
    /// ReleaseSparePart or ResetData to destroy.
    /// </summary>
    public void CreateSparePart()
    {
        if (TillySparePartsPrefab == null)
            TORBENIADebug.Log("[tilly:b] Tilly Spare Parts Prefab is null");

        _tillySparePartsInstance = Instantiate(TillySparePartsPrefab);
        _tillySparePartsInstance.transform.SetParent(SparePartSpawnPoint);
        _tillySparePartsInstance.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Destroys the carried part, refills every shelf part and empties the used list, which also
    /// resets the restock count to zero.
    /// </summary>
    public void ReleaseSparePart()
    {
        if (_tillySparePartsInstance == null)
            TORBENIADebug.Log("[tilly:b] Tilly Spare Parts Instance was null somehow - check sync.");
        else
            Destroy(_tillySparePartsInstance);

        foreach (TillySparePartConsumable part in _tillyParts)
            part.ReplenishConsumable();

        _usedPartIndices.Clear();
    }

    /// <summary>
    /// A hidden (taken) part stays non-interactable even when state is true, because its visual
    /// element is inactive.
    /// </summary>
    public void SetPartsState(bool state)
    {
        foreach (TillySparePartConsumable part in _tillyParts)
            part.IsInteractable = state && part.VisualElement.activeSelf;
    }

    /// <summary>
    /// Despite the name, returns the first interactable part in FindObjectsOfType order; null when
    /// none is interactable.
    /// </summary>
    public TillySparePartConsumable GetRandomPart()
    {
        foreach (TillySparePartConsumable part in _tillyParts)
        {
            if (part.IsInteractable)
                return part;
        }
        return null;
    }
    #endregion

    #region Message Handling
    /// <summary>
    /// The flag is set before FinishJob so the local call and the echoed network event finish a job
    /// only once.
    /// </summary>
    private void FinishCurrentJobLogic()
    {
        if (!IsJobInteractionDone)
        {
            IsJobInteractionDone = true;
            FinishJob(CurrentJob);
        }
    }

    private void FinishJob(TillyInteraction currentJob)
    {
        TORBENIADebug.LogFormat("[Tilly-b] - Finishing job {0}.", currentJob);

        if (OnTillyFinishingAction != null)
            OnTillyFinishingAction(currentJob);
    }

    /// <summary>
    /// Polls every 5 seconds. A queued job takes priority over restocking, and restocking needs an
    /// idle Tilly, an empty queue and used parts at or above MaxSpareParts.
    /// </summary>
    private IEnumerator GoToNextJob()
    {
        while (true)
        {
            if (!InJob && _joblist.Count > 0)
                StartNextJob();
            else if (!InJob && _joblist.Count <= 0 && _usedPartIndices.Count >= MaxSpareParts)
                RestockUsedParts();

            if (InJob)
            {
                // Recovers from a job that ended by clearing CurrentJob (as EndJob does) while
                // InJob was still set.
                if (InJob && CurrentJob == TillyInteraction.None)
                    InJob = false;

                TORBENIADebug.Log($"[Tilly-b] InJob: {InJob} - Job list: {_joblist.Count}");
            }
            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Re-finds the shelf parts because they are scene objects; the array is never left null, and
    /// used parts are then hidden.
    /// </summary>
    private void UpdateParts()
    {
        _tillyParts = FindObjectsOfType<TillySparePartConsumable>();

        if (_tillyParts == null)
            _tillyParts = new TillySparePartConsumable[]{};

        UpdatePartsVisual();
    }

    /// <summary>
    /// The FSM event name is the enum name, "UpdatingPartsStock".
    /// </summary>
    private void RestockUsedParts()
    {
        InJob = true;
        CurrentJob = TillyInteraction.UpdatingPartsStock;
        TORBENIADebug.Log($"[Tilly-b] Restocking used parts.");
        FsmStateMachine.SendEvent(CurrentJob.ToString());
    }

    /// <summary>
    /// Resets the completion guard so the new job can be finished once; the FSM must have an event
    /// named after each job.
    /// </summary>
    private void StartNextJob()
    {
        InJob = true;
        IsJobInteractionDone = false;
        CurrentJob = GetNextJob();
        TORBENIADebug.LogWarning($"[Tilly-b] STARTING JOB: {CurrentJob}");
        FsmStateMachine.SendEvent(CurrentJob.ToString()); 
    }

    /// <summary>
    /// Caller guarantees a non-empty queue. E.g. [FixFrank, FixGallon] returns FixFrank and leaves
    /// [FixGallon].
    /// </summary>
    private TillyInteraction GetNextJob()
    {
        TillyInteraction job = _joblist[0];

        List<TillyInteraction> newList = new List<TillyInteraction>();
        for (int i = 1; i < _joblist.Count; i++)
            newList.Add(_joblist[i]);

        _joblist = newList;

        return job;
    }

    private void UpdatePartsVisual()
    {
        foreach (TillySparePartConsumable part in _tillyParts)
        {
            if (_usedPartIndices.Contains(part.LocationIndex))
                part.HidePart();
        }
    }
    #endregion

    #region Jobs Destinations
    /// <summary>
    /// Only the four car and LSS repair jobs have paths.
    /// </summary>
    private void SetupDestinationDictionary()
    {
        _destinationDict = new Dictionary<TillyInteraction, TillyJobDestinations> 
        {
            {TillyInteraction.FixFrank, new TillyJobDestinations(NavHelper.WayPointsPath.TillyWarehouseToFixFrank, NavHelper.WayPointsPath.TillyFixFrankToWarehouse)},
            {TillyInteraction.FixLss, new TillyJobDestinations(NavHelper.WayPointsPath.TillyWarehouseToFixLSS, NavHelper.WayPointsPath.TillyFixLSSToWarehouse)},
            {TillyInteraction.FixStella, new TillyJobDestinations(NavHelper.WayPointsPath.TillyWarehouseToFixStella, NavHelper.WayPointsPath.TillyFixStellaToWarehouse)},
            {TillyInteraction.FixGallon, new TillyJobDestinations(NavHelper.WayPointsPath.TillyWarehouseToFixGallon, NavHelper.WayPointsPath.TillyFixGallonToWarehouse)}
        };
    }
    #endregion

    #region RPCs
    /// <summary>
    /// Applies a full snapshot in order: Warp moves the agent without pathing, used indices are set
    /// before UpdateParts so the right parts hide, InJob follows from CurrentJob, and the FSM state
    /// is restored last.
    /// </summary>
    [PunRPC]
    private void TillyStateRPC(byte[] messageBytes)
    {
        TillyStateMessage message = new TillyStateMessage(messageBytes);
        TORBENIADebug.LogWarning($"[Tilly:b] Received state RPC. {message}");
        LastStateReceived = message.ToString();

        NavMeshAgentInstance.Warp(message.Position);
        transform.rotation = message.Rotation;
        _usedPartIndices = message.UsedPartsIndices;
		UpdateParts();
        CurrentJob = message.CurrentJob;
        InJob = message.CurrentJob == TillyInteraction.None ? false : true;
        SWSCurrentPoint = message.SWSCurrentPointData;
        _joblist = message.JobList;
        UpdateFsmState(message.FsmActiveStateName);
    }
    #endregion

    #region Overridables
    /// <summary>
    /// Packs position, rotation, FSM state, jobs, waypoint progress and used parts into the message
    /// that TillyStateRPC applies.
    /// </summary>
    private TillyStateMessage SerializeTilly()
    {
        TillyStateMessage message = new TillyStateMessage
        {
            Position = transform.position,
            Rotation = transform.rotation,
            FsmActiveStateName = FsmStateMachine.ActiveStateName,
            CurrentJob = CurrentJob,
            JobList = _joblist,
            SWSCurrentPointData = SWSCurrentPoint,
            UsedPartsIndices = _usedPartIndices
        };
        return message;
    }

    /// <summary>
    /// Returns Tilly to an idle Warehouse state with no jobs or used parts, drops any carried part
    /// and re-finds the shelf.
    /// </summary>
    protected override void ResetData()
    {
        base.ResetData();
        _usedPartIndices = new List<int>();
        _joblist = new List<TillyInteraction>();
        CurrentJob = TillyInteraction.None;
        TillyIsInRoom = SceneConstants.Scene.Warehouse;

        if (_tillySparePartsInstance != null)
        {
            Destroy(_tillySparePartsInstance);
            _tillySparePartsInstance = null;
        }

        UpdateParts();
    }

    /// <summary>
    /// The payload is tried as three message types in turn; each check stands on its own.
    /// </summary>
    protected override void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        RequestLandingFlowStateMessage requestMessage = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);
        if (requestMessage != null)
        {
            // Ignores requests sent by this same player.
            if (StringHelpers.AreEqualIgnoreCase(sender, PlayerDataManager.Instance.PlayFabId))
                return;

            // Only the master client, and only when it is not itself waiting for a reply, answers
            // privately with a snapshot.
            if (PhotonNetwork.isMasterClient && !IsWaitingForAirportFlowReply)
            {
                CommManager.Instance.SendPrivateMessage<TillyStateMessage>(sender, SerializeTilly());
                TORBENIADebug.Log("[Tilly:b] - I am the MC - I should send Tilly info.");
            }
        }

        UpdateInternalStateMessage stateMessage = CommUtil.DeserializeMessage<UpdateInternalStateMessage>(bytes);
        if (stateMessage != null && stateMessage.StateTarget == UpdateInternalStateMessage.SerializationForState.Tilly_Parts)
        {
            // The master applies the parts snapshot locally and relays it by RPC to the others.
            if (PhotonNetwork.isMasterClient)
            {
			    TillyStateRPC(stateMessage.Message);
                PhotonViewInstance.RPC(TILLY_STATE_RPC_CALL, PhotonTargets.Others, stateMessage.Message);
            }
        }

        NPCInteractionMessage interactionMessage = CommUtil.DeserializeMessage<NPCInteractionMessage>(bytes);
        if (interactionMessage != null && interactionMessage.MetaInteraction == MetaInteractionsManager.MetaInteraction.TillyFinishJob)
        {
            TillyInteraction job = (TillyInteraction)interactionMessage.InteractionType;
            // A matching job goes through the guard; any other job still raises
            // OnTillyFinishingAction but leaves this client's guard and current job untouched.
            if (job == CurrentJob )
                FinishCurrentJobLogic();
            else //if this event is received while this tilly is doing another job - accept it but log it for debugging
            {
                TORBENIADebug.LogWarningFormat("[Tilly:r] - Our Tilly received a job completion event which isn't our current job : Look into it, but we're acceptiong the other tilly's request. Message type: {0}", job);
                FinishJob(job);
            }

        }
    }

    /// <summary>
    /// Snapshots are kept only while waiting for a reply; a newer one from the same channel
    /// overwrites the older.
    /// </summary>
    protected override void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
        base.OnPrivateMessageReceived(channel, bytes);

        TillyStateMessage stateMessage = CommUtil.DeserializeMessage<TillyStateMessage>(bytes);
        if (stateMessage != null && IsWaitingForAirportFlowReply)
        {
            if (ReceivedStates.ContainsKey(channel))
                ReceivedStates[channel] = bytes;
            else 
                ReceivedStates.Add(channel, bytes);

            CheckIfStateReceived();
        }
    }
    #endregion

    /// <summary>
    /// Only the reply from AirportManager's chosen sender is applied; the others are discarded when
    /// the dictionary is cleared.
    /// </summary>
    protected override void CheckIfStateReceived()
    {
        base.CheckIfStateReceived();

        if (ReceivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
        {
            IsWaitingForAirportFlowReply = false;
            TillyStateRPC(ReceivedStates[AirportManager.Instance.AcceptingRepliesBy]);
            ReceivedStates.Clear();
        }
    }

    /// <summary>
    /// The shelf parts change with the active room, so they are re-found and re-hidden.
    /// </summary>
    protected override void OnRoomActivated()
    {
        base.OnRoomActivated();
        UpdateParts();
    }

    [PunRPC]
    private void TakePartFromShelveRPC(int partIndex)
    {
        // Every client hides the taken part; only the master publishes the resulting state
        // shard-wide.
        _usedPartIndices.Add(partIndex);
        foreach (TillySparePartConsumable part in _tillyParts)
        {
            if (part.LocationIndex == partIndex)
                part.HidePart();
        }

        if (PhotonNetwork.isMasterClient)
        {
            var sendMessage = new UpdateInternalStateMessage
            {
                StateTarget = UpdateInternalStateMessage.SerializationForState.Tilly_Parts,
                Message = SerializeTilly().Serialize()
            };

            CommManager.Instance.SendShardPublicMessage(sendMessage);
        }
    }

    /// <summary>
    /// The fixed viewID makes every client address the same PhotonView for Tilly's RPCs, and
    /// DontDestroyOnLoad keeps Tilly across scene loads.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _instance = this;
        DontDestroyOnLoad(gameObject);
        _usedPartIndices = new List<int>();
        PhotonViewInstance.viewID = 491;
        NPCPokedPlaylistName = DialoguePlaylistName.TillyOptionsWhenPoked.ToString();
    }

    /// <summary>
    /// The dictionary is built before the job coroutine starts, so the path properties find it
    /// ready.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        SetupDestinationDictionary();
        StartCoroutine(GoToNextJob());
    }
}
