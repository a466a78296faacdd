/*
 * Runs a networked helper NPC that works through a queue of vehicle jobs, one at a time. A
 * coroutine checks the queue every TIME_TO_ITERATE_JOB_QUEUE seconds and starts the next job by
 * sending the job's name as an event to the FSM. The FSM then moves Andy, often mounted on the
 * trunk car, using the anchor and paths that the destination dictionary holds for that job.
 * Finishing a job is broadcast to the whole shard, and the same finishing logic runs on peers that
 * receive it. A joining client requests state, and only the master client answers with a
 * serialized AndyStateMessage; the requester applies only the reply from AirportManager's chosen
 * sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TORBENIA.GeneralExtensions;
using Photon;
using PlayFab;
using UnityEngine;

public class AndyController : NPCController
{
    /// <summary>
    /// None (0) means idle, and GoToNextJob tests for it as a raw 0. Other peers send jobs as the
    /// integer InteractionType of an NPCInteractionMessage, so the numbers must stay the same on
    /// every client. StartNextJob sends the member name as an FSM event, so renaming a member
    /// changes which event is sent.
    /// </summary>
    public enum AndyInteraction
    {
        None = 0,
        HerculesTowIn = 1,
        HerculesTowOut = 2,
        StellaDisembark = 3,
        StellaEmbark = 4,
        GallonFuelling = 5,
        LssUnloading = 6,
        LssLoading = 7,
        FrankFood = 8,
        PlaneUnloading = 9,
        PlaneLoading = 10,
        LssRefuelling = 11,
        LssMaintenance = 12
    }

    /// <summary>
    /// Members are turned into MasterAudio playlist names with ToString(), so each name must match
    /// a playlist exactly.
    /// </summary>
    public enum DialoguePlaylistName
    {
        AndyCongratsPlayers,
        AndyDoingAMetaInteraction,
        AndyGoingToALocation,
        AndyMiscellaneousPhrases,
        AndyOptionsWhenIsPoked
    }

    /// <summary>
    /// Bundles where Andy stands for a job with the trunk waypoint paths for driving there and
    /// back.
    /// </summary>
    public class AndyJobDestinations
    {
        public Transform AndyAnchorPoint;
        public NavHelper.WayPointsPath TrunkPathTo;
        public NavHelper.WayPointsPath TrunkPathBack;

        public AndyJobDestinations(Transform andyAnchorPoint, NavHelper.WayPointsPath trunkPathTo, NavHelper.WayPointsPath trunkPathBack)
        {
            AndyAnchorPoint = andyAnchorPoint;
            TrunkPathTo = trunkPathTo;
            TrunkPathBack = trunkPathBack;
        }
    }

    /// <summary>
    /// Assigned in Awake, so the most recently woken AndyController is the one that Instance
    /// returns.
    /// </summary>
    private static AndyController _instance;

    /// <summary>
    /// IsInSameRoom compares this with the local player's destination scene. State messages
    /// overwrite it, and ResetData sets it to Warehouse even though it starts as Office.
    /// </summary>
    public SceneConstants.Scene AndysInRoom = SceneConstants.Scene.Office;
    /// <summary>
    /// Raised by FinishJob with the finished job, both for local finishes and for finishes reported
    /// by other peers.
    /// </summary>
    public static Action<AndyInteraction> OnAndyFinishingAction;

    /// <summary>
    /// Set from the queue, or replaced wholesale by a received state message; EndJob and ResetData
    /// put it back to None.
    /// </summary>
    public AndyInteraction CurrentJob { get; private set; }

    /// <summary>
    /// Builds the dictionary on first read if that happens before Start. Reading this while
    /// CurrentJob has no entry (None, either Hercules job, LssRefuelling, LssMaintenance) throws
    /// KeyNotFoundException; the same holds for the two path properties below.
    /// </summary>
    public Transform AndyJobTargetTransform
    {
        get
        {
            if(_destinationDict == null)
            {
                SetupDestinationDictionary();
            }

            return _destinationDict[CurrentJob].AndyAnchorPoint;
        }
    }

    public NavHelper.WayPointsPath TrunkJobPathTo
    {
        get
        {
            if (_destinationDict == null)
            {
                SetupDestinationDictionary();
            }

            return _destinationDict[CurrentJob].TrunkPathTo;
        }
    }

    public NavHelper.WayPointsPath TrunkJobPathBack
    {
        get
        {
            if (_destinationDict == null)
            {
                SetupDestinationDictionary();
            }

            return _destinationDict[CurrentJob].TrunkPathBack;
        }
    }

    /// <summary>
    /// FIFO queue with no duplicates, guaranteed by AddJob. GetNextJob and state messages replace
    /// the list object rather than editing it.
    /// </summary>
    private List<AndyInteraction> _joblist = new List<AndyInteraction>();
    /// <summary>
    /// Tracks whether Andy is parented to the trunk; it is serialized to peers and tells ResetData
    /// whether to dismount.
    /// </summary>
    private bool _andyMountedOnTrunk;
    /// <summary>
    /// Captured in Start so that dismounting can return Andy to the parent he had before mounting.
    /// </summary>
    private Transform _andysParentTransform;
    private Dictionary<AndyInteraction, AndyJobDestinations> _destinationDict;
    public bool IsInSameRoom => ShardManager.Instance.DestinationScene == AndysInRoom;
    public static AndyController Instance => _instance;

    /// <summary>
    /// Uses a fixed PhotonView ID so that every client addresses this NPC through the same view.
    /// Also sets the playlist that PokeNPC plays.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _instance = this;
        DontDestroyOnLoad(gameObject);
        PhotonViewInstance.viewID = 490;
        NPCPokedPlaylistName = DialoguePlaylistName.AndyOptionsWhenIsPoked.ToString();
    }

    /// <summary>
    /// Builds the dictionary before the job coroutine starts, because a started job may read the
    /// destination properties.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        SetupDestinationDictionary();
        StartCoroutine(GoToNextJob());
        _andysParentTransform = transform.parent;
    }

    /// <summary>
    /// Ignores a job that is already queued. When the queue grows past one entry, Roger asks
    /// players for help; for example, with [FrankFood] queued, adding GallonFuelling makes the
    /// count 2 and plays the clip.
    /// </summary>
    public void AddJob(AndyInteraction newJob)
    {
        if (!_joblist.Contains(newJob))
        {
            _joblist.Add(newJob);
            if (_joblist.Count > 1)
            {
                // this means there are many jobs' calls queued
                // Ask for help while Andy keeps talking to here
                RogerController.Instance.PlayRandomClipAskingPlayersForHelp();
            }
            TORBENIADebug.Log($"[Andy-c] Added job: {newJob}.");
        }
        else
        {
            TORBENIADebug.LogWarning($"[Andy-c] Tried adding job: {newJob}, but its already enqueue.");
        }
    }

    /// <summary>
    /// Each case negates "prompt flag set and interaction not started", so the job counts as done
    /// once the vehicle drops its Show… flag or the interaction has begun. For example, Gallon with
    /// ShowFuellingInteraction set and HasInteractionStarted false gives false; once
    /// HasInteractionStarted turns true it gives true. The result is false when not in a job, and
    /// for None, LssRefuelling and LssMaintenance, which have no case.
    /// </summary>
    public bool CheckIfCurrentJobIsDone()
    {
        if (InJob)
        {
            switch (CurrentJob)
            {
                case AndyInteraction.FrankFood:
                    if (!(EnumHelpers.HasFlag(FrankCar.Instance.CurrentFrankState, FrankState.ShowFoodInteraction) && !FrankCar.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.GallonFuelling:
                    if (!(EnumHelpers.HasFlag(GallonCar.Instance.CurrentGallonState, GallonState.ShowFuellingInteraction) && !GallonCar.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.HerculesTowIn:
                    if (!(EnumHelpers.HasFlag(HerculesCar.Instance.CurrentHerculesState, HerculesState.ShowTowInInteraction) && !HerculesCar.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.HerculesTowOut:
                    if (!(EnumHelpers.HasFlag(HerculesCar.Instance.CurrentHerculesState, HerculesState.ShowTowOutInteraction) && !HerculesCar.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.LssLoading:
                    if (!(EnumHelpers.HasFlag(LiftyShiftySwityCars.Instance.CurrentLssState, LssState.ShowLssLoadingInteraction) && !LiftyShiftySwityCars.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.LssUnloading:
                    if (!(EnumHelpers.HasFlag(LiftyShiftySwityCars.Instance.CurrentLssState, LssState.ShowLssUnloadingInteraction) && !LiftyShiftySwityCars.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.PlaneLoading:
                    if (!(EnumHelpers.HasFlag(LiftyShiftySwityCars.Instance.CurrentLssState, LssState.ShowPlaneLoadingInteraction) && !LiftyShiftySwityCars.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.PlaneUnloading:
                    if (!(EnumHelpers.HasFlag(LiftyShiftySwityCars.Instance.CurrentLssState, LssState.ShowPlaneUnloadingInteraction) && !LiftyShiftySwityCars.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.StellaDisembark:
                    if (!(EnumHelpers.HasFlag(StellaCar.Instance.CurrentStellaState, StellaState.ShowDisembarkingInteraction) && !StellaCar.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
                case AndyInteraction.StellaEmbark:
                    if (!(EnumHelpers.HasFlag(StellaCar.Instance.CurrentStellaState, StellaState.ShowEmbarkingInteraction) && !StellaCar.Instance.HasInteractionStarted))
                    {
                        return true;
                    }
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// The IsJobInteractionDone guard makes this run only once per job. The shard-wide event lets
    /// other peers run FinishCurrentJobLogic for the same job.
    /// </summary>
    public void FinishCurrentJob()
    {
        if (!IsJobInteractionDone)
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.AndyFinishJob, CurrentJob);
            FinishCurrentJobLogic();
        }
    }

    /// <summary>
    /// The NavMeshAgent is disabled while mounted so it does not move the transform while Andy is
    /// parented to the trunk. Mounting snaps Andy to the anchor by zeroing his local pose.
    /// Dismounting keeps his world position and rotation under the saved parent.
    /// </summary>
    public void GetAndyToRideTrunk(bool rideTrunk)
    {
        NavMeshAgentInstance.enabled = !rideTrunk;
        _andyMountedOnTrunk = rideTrunk;

        if (rideTrunk)
        {
            Transform mountPoint = TrunkCar.Instance.NPCAnchorPoint;
            transform.SetParent(mountPoint);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            transform.SetParent(_andysParentTransform, true);
        }
    }

    /// <summary>
    /// Clearing CurrentJob to None here, after base clears InJob, lets GoToNextJob pick the next
    /// queued job on its next check.
    /// </summary>
    public override void EndJob()
    {
        base.EndJob();
        CurrentJob = AndyInteraction.None;
        RogerController.Instance.PlayClipSayThanksToAndy();
    }

    /// <summary>
    /// Plays a congratulation only when the local player's destination scene is Andy's room;
    /// otherwise it only logs.
    /// </summary>
    public void AndyCongratulatePlayer()
    {
        if (IsInSameRoom)
        {
            MasterAudio.TriggerRandomPlaylistClip(DialoguePlaylistName.AndyCongratsPlayers.ToString());
        }
        else
        {
            TORBENIADebug.LogWarning($"Finished interaction in {ShardManager.Instance.DestinationScene} but Andy is in {AndysInRoom} so no congratulations this time.");
        }
    }

    /// <summary>
    /// Shared by local and remote completion paths. The flag stays set until StartNextJob clears
    /// it, so repeated calls for the same job raise the event only once.
    /// </summary>
    private void FinishCurrentJobLogic()
    {
        if (!IsJobInteractionDone)
        {
            IsJobInteractionDone = true;
            FinishJob(CurrentJob);
        }
    }

    /// <summary>
    /// Raises the event for the job it is given, which may differ from CurrentJob when another peer
    /// reports a different job.
    /// </summary>
    private void FinishJob(AndyInteraction currentJob)
    {
        TORBENIADebug.LogFormat("[Andy-c] - Finishing job {0}.",currentJob);
        if (OnAndyFinishingAction != null)
        {
            OnAndyFinishingAction(currentJob);
        }
    }

    /// <summary>
    /// Runs for the lifetime of the component. When idle with jobs queued, it pops and starts one.
    /// When InJob is still set but CurrentJob is None, it clears InJob so that the next check, one
    /// interval later (5 s with the base constant), starts the next job.
    /// </summary>
    private IEnumerator GoToNextJob()
    {
        while (true)
        {
            if (!InJob && _joblist.Count > 0)
            {
                CurrentJob = GetNextJob();
                StartNextJob();
            }
            else if (_joblist.Count > 0)
            {
                if(InJob && (int)CurrentJob == 0)
                {
                    InJob = false;
                }
                TORBENIADebug.Log($"[Andy-c] InJob: {InJob} -> {CurrentJob} - Job list: {_joblist.Count}");
            }
            yield return new WaitForSeconds(TIME_TO_ITERATE_JOB_QUEUE);
        }
    }

    /// <summary>
    /// Resets IsJobInteractionDone so that FinishCurrentJob works again for the new job; the FSM
    /// event name is the job's enum name.
    /// </summary>
    private void StartNextJob()
    {
        InJob = true;
        IsJobInteractionDone = false;
        TORBENIADebug.LogWarning($"[Andy-c] STARTING JOB: {CurrentJob}");
        FsmStateMachine.SendEvent(CurrentJob.ToString());
    }

    /// <summary>
    /// Caller must ensure the queue is not empty. It returns the front item and rebuilds the list
    /// from the rest; for example, [A, B, C] returns A and leaves [B, C].
    /// </summary>
    private AndyInteraction GetNextJob()
    {
        AndyInteraction retVal = _joblist[0];
        List<AndyInteraction> temp = new List<AndyInteraction>();

        for (int i = 1; i < _joblist.Count; i++)
        {
            temp.Add(_joblist[i]);
        }

        _joblist = temp;
        return retVal;
    }

    /// <summary>
    /// Reads NPCAnchorPoint from each vehicle singleton at call time, so those singletons must
    /// already exist. Loading and unloading share paths; the LSS jobs use warehouse paths, and the
    /// plane jobs use airfield paths.
    /// </summary>
    private void SetupDestinationDictionary()
    {
        _destinationDict = new Dictionary<AndyInteraction, AndyJobDestinations>()
        {
            {AndyInteraction.StellaEmbark, new AndyJobDestinations(StellaCar.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpStellaPosition, NavHelper.WayPointsPath.TrunkHelpStellaToWorkshopPosition) },
            {AndyInteraction.StellaDisembark, new AndyJobDestinations(StellaCar.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpStellaPosition, NavHelper.WayPointsPath.TrunkHelpStellaToWorkshopPosition) },
            {AndyInteraction.GallonFuelling, new AndyJobDestinations(GallonCar.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpGallonPosition, NavHelper.WayPointsPath.TrunkHelpGallonToWorkshopPosition) },
            {AndyInteraction.FrankFood, new AndyJobDestinations(FrankCar.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpFrankPosition, NavHelper.WayPointsPath.TrunkHelpFrankToWorkshopPosition) },
            {AndyInteraction.LssLoading, new AndyJobDestinations(LiftyShiftySwityCars.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpLSSWarehousePosition, NavHelper.WayPointsPath.TrunkHelpLSSWarehouseToWorkshopPosition) },
            {AndyInteraction.LssUnloading, new AndyJobDestinations(LiftyShiftySwityCars.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpLSSWarehousePosition, NavHelper.WayPointsPath.TrunkHelpLSSWarehouseToWorkshopPosition) },
            {AndyInteraction.PlaneLoading, new AndyJobDestinations(LiftyShiftySwityCars.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpLSSAirfieldPosition, NavHelper.WayPointsPath.TrunkHelpLSSAirfieldToWorkshopPosition) },
            {AndyInteraction.PlaneUnloading, new AndyJobDestinations(LiftyShiftySwityCars.Instance.NPCAnchorPoint, NavHelper.WayPointsPath.TrunkWorkshopToHelpLSSAirfieldPosition, NavHelper.WayPointsPath.TrunkHelpLSSAirfieldToWorkshopPosition) }
        };
    }

    /// <summary>
    /// Applies a full snapshot from another client. Dismounting first re-enables the NavMeshAgent,
    /// which Warp needs to move Andy; a mounted Andy takes his pose from the trunk instead. The
    /// trunk is always warped. InJob is derived from the received job, and the queue, waypoint
    /// indices, FSM state and room are replaced outright.
    /// </summary>
    [PunRPC]
    private void AndyStateRPC(byte[] messageBytes)
    {
        if (_destinationDict == null)
        {
            SetupDestinationDictionary();
        }
        var newMessage = new AndyStateMessage(messageBytes);
        TORBENIADebug.LogWarning($"[Andy:b] Received state RPC. {newMessage}");
        LastStateReceived = newMessage.ToString();

        if (newMessage.AndyIsMounted)
        {
            GetAndyToRideTrunk(true);
        }
        else
        {
            GetAndyToRideTrunk(false);
            NavMeshAgentInstance.Warp(newMessage.Position);
            transform.rotation = newMessage.Rotation;
        }
        TrunkCar.Instance.NavMeshAgentInstance.Warp(newMessage.PositionTrunk);
        TrunkCar.Instance.transform.rotation = newMessage.RotationTrunk;
        CurrentJob = newMessage.CurrentJob;
        InJob = newMessage.CurrentJob != AndyInteraction.None;
        _joblist = newMessage.JobList;
        SWSCurrentPoint = newMessage.SWSCurrentPointData;
        TrunkCar.Instance.BezierMoveInstance.currentPoint = newMessage.SWSCurrentPointTrunkData;
        FSMActiveStateName = newMessage.FsmActiveStateName;
        UpdateFsmState(newMessage.FsmActiveStateName);
        AndysInRoom = newMessage.CurrentAndyScene;
    }

    /// <summary>
    /// Produces the snapshot that AndyStateRPC applies on the receiving side, including the trunk's
    /// pose and waypoint index.
    /// </summary>
    private AndyStateMessage SerializeAndy()
    {
        AndyStateMessage newMessage = new AndyStateMessage
        {
            Position = transform.position,
            Rotation = transform.rotation,
            FsmActiveStateName = FsmStateMachine.ActiveStateName,
            CurrentJob = CurrentJob,
            JobList = _joblist,
            AndyIsMounted = _andyMountedOnTrunk,
            SWSCurrentPointData = SWSCurrentPoint,
            PositionTrunk = TrunkCar.Instance.transform.position,
            RotationTrunk = TrunkCar.Instance.transform.rotation,
            SWSCurrentPointTrunkData = TrunkCar.Instance.BezierMoveInstance.currentPoint,
            CurrentAndyScene = AndysInRoom
        };
        return newMessage;
    }

    /// <summary>
    /// Dismounts before base.ResetData, because the base calls NavMeshAgentInstance.Stop() and
    /// needs the agent enabled again.
    /// </summary>
    protected override void ResetData()
    {
        if (_andyMountedOnTrunk)
        {
            GetAndyToRideTrunk(false);
        }
        base.ResetData();
        _joblist = new List<AndyInteraction>();
        CurrentJob = AndyInteraction.None;
        AndysInRoom = SceneConstants.Scene.Warehouse;
    }

    /// <summary>
    /// Tries to read each payload as two kinds of message. A state request from this same player is
    /// ignored. Only the master client answers, and only when it is not itself waiting for a state
    /// reply. A finish event matching CurrentJob goes through the once-per-job guard; a different
    /// job still raises OnAndyFinishingAction without touching local job state.
    /// </summary>
    protected override void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        base.OnPublicMessageReceived(channel, sender, bytes);
        RequestLandingFlowStateMessage message = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);
        if (message != null)
        {
            if (sender.AreEqualIgnoreCase(PlayerDataManager.Instance.PlayFabId))
            {
                return;
            }
            if (PhotonNetwork.isMasterClient)
            {
                if (!IsWaitingForAirportFlowReply)
                {
                    CommManager.Instance.SendPrivateMessage(sender, SerializeAndy());
                    TORBENIADebug.LogFormat("[Andy:g] - Sending Private Message - Andy's serialized state to {0}.", sender);
                }
            }
        }

        var interactionMessage = CommUtil.DeserializeMessage<NPCInteractionMessage>(bytes);
        if (interactionMessage != null && interactionMessage.MetaInteraction == MetaInteractionsManager.MetaInteraction.AndyFinishJob)
        {
            var currentJob = (AndyInteraction)interactionMessage.InteractionType;
            if (currentJob == CurrentJob)
            {
                FinishCurrentJobLogic();
            }
            else
            {
                TORBENIADebug.LogWarningFormat("[Andy:r] - Our Andy received a job completion event which isn't our current job : Look into it, but we're acceptiong the other andy's request. Message type: {0}", currentJob);
                FinishJob(currentJob);
            }
        }
    }

    /// <summary>
    /// Keeps only replies that arrive while waiting, one per channel, with a later reply from the
    /// same channel replacing the earlier one.
    /// </summary>
    protected override void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
        base.OnPrivateMessageReceived(channel, bytes);
        var andyStateMessage = CommUtil.DeserializeMessage<AndyStateMessage>(bytes);
        if (andyStateMessage != null && IsWaitingForAirportFlowReply)
        {
            if (ReceivedStates.ContainsKey(channel))
            {
                ReceivedStates[channel] = bytes;
            }
            else
            {
                ReceivedStates.Add(channel, bytes);
            }

            CheckIfStateReceived();
        }
    }

    /// <summary>
    /// Waits specifically for the sender chosen by AirportManager; replies from others are held
    /// until then and discarded by Clear. The waiting flag is cleared before the snapshot is
    /// applied.
    /// </summary>
    protected override void CheckIfStateReceived()
    {
        base.CheckIfStateReceived();
        if (ReceivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
        {
            IsWaitingForAirportFlowReply = false;
            AndyStateRPC(ReceivedStates[AirportManager.Instance.AcceptingRepliesBy]);
            ReceivedStates.Clear();
        }
    }
}
