/*
 * Drives the airfield car through a shared passenger turnaround across a Photon shard: a disembark
 * interaction, an embark interaction and an optional breakdown repair. UpdateStellaState is the
 * single dispatcher for state changes. StopInteraction advances the state when an interaction
 * timer completes. Update runs those timers, the NPC fallback when nobody clicks, and a 5 second
 * timeout on the break decision. The master client rolls whether the car breaks and broadcasts the
 * result, while other clients request it and apply the reply. A client waiting for flow state asks
 * for it, and the master answers privately with SerializeStella, which DeserializeStellaState
 * reads back field by field.
 */
using System;
using DarkTonic.MasterAudio;
using TORBENIA;
using TORBENIA.GeneralExtensions;
using PlayFab;
using PlayFab.ClientModels;
using SWS;
using UnityEngine;

/// <summary>
/// Singleton interaction object. The three _showing flags select which interaction a click, timeout
/// or NPC job applies to. The matching progress value reaches 1 once that interaction completes,
/// which blocks showing it again until ResetDataBetweenPlaneLandings.
/// </summary>
[RequireComponent(typeof(PhotonView))]
public class StellaCar : MetaInteractionObject
{
    /// <summary>
    /// Seconds ShouldStellaBreak waits for a master client reply before Update falls back to not
    /// breaking.
    /// </summary>
    private const float TimeToWaitForCommReply = 5f;
    /// <summary>
    /// Rewards passed to StopInteraction when the interaction timer runs out: 25 coins and no
    /// airport points, together with InteractionWasClicked as the grant flag.
    /// </summary>
    private const int CoinsToAddPerClick = 25;
    private const int AirportPointsToAddPerClick = 0;

    /// <summary>
    /// Local offsets for each interaction bubble, passed with the matching scene field below to
    /// ShowInteractionBubble.
    /// </summary>
    public Vector3 StellaEmbarkOHDLocalPosition;
    public Vector3 StellaDisembarkOHDLocalPosition;
    public Vector3 StellaBreakageOHDLocalPosition;
    public SceneConstants.Scene ShowEmbarkOHDScene;
    public SceneConstants.Scene ShowDisembarkOHDScene;
    public SceneConstants.Scene ShowBreakageOHDScene;
    /// <summary>
    /// Smoke that plays from ShowBrokenInteraction until the repair completes or state is reset or
    /// synced.
    /// </summary>
    public ParticleSystem SmokeParticleSystem;
    public Sprite StellaEmbarkingInteractionImage;
    public Sprite StellaDisembarkingInteractionImage;

    private static StellaCar _instance;
    /// <summary>
    /// Cached break decision for this landing; it only counts when _stellaShouldBreakDecision is
    /// DecisionTaken.
    /// </summary>
    private bool _shouldBreakValueThisFlow;
    /// <summary>
    /// Timeout tracking for a pending break-decision request, advanced in Update.
    /// </summary>
    private bool _isWaitingForCommMessageReply;
    private float _elapsedTimeWaitingForCommMessage;
    private DecisionState _stellaShouldBreakDecision;

    /// <summary>
    /// True while a shown interaction waits for a click; after
    /// MaxTimeToWaitUntilInteractionIsSkipped an NPC is asked to finish it.
    /// </summary>
    private bool _isWaitingForInteraction;
    private bool _showingBrokenInteraction;
    private bool _showingEmbarkingInteraction;
    private bool _showingDisembarkInteraction;
    /// <summary>
    /// Each stays 0 until its interaction completes in StopInteraction and then becomes 1. At 1,
    /// the Show methods, ParseMetaInteractionMessage and the NPC callbacks ignore that interaction.
    /// </summary>
    private float _embarkInteractionProgress;
    private float _brokenInteractionProgress;
    private float _disembarkInteractionProgress;

    /// <summary>
    /// Countdown in seconds, reset to 30 when passengers start disembarking or embarking, ticked
    /// toward zero in Update and carried in state snapshots.
    /// </summary>
    public float PassengersDuration = 30f;
    /// <summary>
    /// Bit flags; UpdateStellaState keeps only GoToBreakingSpot from the previous value when it
    /// merges in a new one.
    /// </summary>
    public StellaState CurrentStellaState = StellaState.None;

    public static StellaCar Instance
    {
        get { return _instance; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Registers the singleton and keeps the car across scene loads. The fixed view ID gives
        // this PhotonView the same ID on every client.
        _instance = this;
        DontDestroyOnLoad(gameObject);
        PhotonViewInstance.viewID = 500;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Listens for Andy and Tilly finishing jobs so that an NPC-completed interaction is
        // broadcast like a click. OnDisable removes the same handlers.
        AndyController.OnAndyFinishingAction += OnAndyFinishingActionCallback;
        TillyController.OnTillyFinishingAction += OnTillyFinishActionCallback;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        // NPC fallback: once nobody has clicked within the allowed wait, the flag is cleared first
        // so the job is queued only once.
        if (_isWaitingForInteraction)
        {
            ElapsedWaitingTime += Time.deltaTime;
            if (ElapsedWaitingTime > MaxTimeToWaitUntilInteractionIsSkipped)
            {
                _isWaitingForInteraction = false;
                GetNpcToFinishInteraction();
            }
        }

        // Break-decision timeout: after 5 seconds without a reply the car is treated as not
        // breaking. HandleStellaShouldBreak applies that only if the state still asks for a
        // decision.
        if (_isWaitingForCommMessageReply)
        {
            _elapsedTimeWaitingForCommMessage += Time.deltaTime;
            if (_elapsedTimeWaitingForCommMessage > TimeToWaitForCommReply)
            {
                TORBENIADebug.LogFormat("Time elapsed so do not break Stella/use default value.");
                _stellaShouldBreakDecision = DecisionState.DecisionTaken;
                _shouldBreakValueThisFlow = false;
                HandleStellaShouldBreak();
                _elapsedTimeWaitingForCommMessage = 0f;
                _isWaitingForCommMessageReply = false;
            }
        }

        // Counts down without going below zero. With 0.01 s left and a 0.016 s frame, the value
        // becomes 0 instead of -0.006.
        if (PassengersDuration >= Time.deltaTime)
        {
            PassengersDuration -= Time.deltaTime;
        }
        else
        {
            PassengersDuration = 0f;
        }

        // Everything below runs only while an interaction timer is active.
        if (!HasInteractionStarted)
        {
            return;
        }

        // Once the timer passes TimeToAllowInteraction, the interaction completes, with
        // InteractionWasClicked passed as the coin-grant flag.
        ElapsedInteractionAnimationTime += Time.deltaTime;
        if (ElapsedInteractionAnimationTime > TimeToAllowInteraction)
        {
            StopInteraction(InteractionWasClicked, AirportPointsToAddPerClick, CoinsToAddPerClick);
        }

        // Mathf.Lerp clamps its factor to 0..1, so the fill is the fraction of
        // TimeToAllowInteraction elapsed. It is 0.5 halfway and stays at 1 on the completing
        // frame.
        UpdateInteractionFill(Mathf.Lerp(0f, 1f, ElapsedInteractionAnimationTime / TimeToAllowInteraction));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        AndyController.OnAndyFinishingAction -= OnAndyFinishingActionCallback;
        TillyController.OnTillyFinishingAction -= OnTillyFinishActionCallback;
    }

    /// <summary>
    /// Merges the new flag with the kept GoToBreakingSpot bit, then runs the action for the first
    /// flag matched in the chain below; later matches are not acted on in the same call. For
    /// example, GoToBreakingSpot | ShowEmbarkingInteraction updated with EmbarkingPassengers
    /// becomes GoToBreakingSpot | EmbarkingPassengers. That resets PassengersDuration to 30 and
    /// closes the plane door.
    /// </summary>
    public void UpdateStellaState(StellaState stateToUpdate)
    {
        var pastStellaState = CurrentStellaState;
        var nextState = CurrentStellaState & StellaState.GoToBreakingSpot;
        nextState |= stateToUpdate;
        CurrentStellaState = nextState;

        TORBENIADebug.LogFormat("[Stella:m] Past State : {0}, Current State : {1}", pastStellaState, nextState);

        if (CurrentStellaState.HasFlag(StellaState.ShowDisembarkingInteraction))
        {
            ShowDisembarkingInteraction();
        }
        else if (CurrentStellaState.HasFlag(StellaState.DisembarkingPassengers))
        {
            PassengersDuration = 30f;
            OpenPlaneDoor();
        }
        else if (CurrentStellaState.HasFlag(StellaState.FinishedDisembarkingInteraction))
        {
            // The finished flags hand control back to AirportManager by advancing the airport
            // flow.
            AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.StellaDisembarkReady);
        }
        else if (CurrentStellaState.HasFlag(StellaState.ShowEmbarkingInteraction))
        {
            ShowEmbarkingInteraction();
        }
        else if (CurrentStellaState.HasFlag(StellaState.EmbarkingPassengers))
        {
            PassengersDuration = 30f;
            ClosePlaneDoor();
        }
        else if (CurrentStellaState.HasFlag(StellaState.FinishedEmbarkingInteraction))
        {
            AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.StellaEmbarkReady);
        }
        else if (CurrentStellaState.HasFlag(StellaState.DecideShouldBreak))
        {
            ShouldStellaBreak();
        }
        else if (CurrentStellaState.HasFlag(StellaState.ShowBreakingInteraction))
        {
            ShowBrokenInteraction();
        }
        else
        {
            // Reached for flags with no branch here, such as GoToGarage from
            // HandleStellaShouldBreak, which then only records the state.
            TORBENIADebug.LogWarningFormat("[Stella:m] StellaCar is not handling state update: {0}.", CurrentStellaState);
        }
    }

    /// <summary>
    /// Redisplays whichever interaction is active when the room becomes active again. Passing reset
    /// as false skips setting the showing and waiting flags, and the same false is passed on to
    /// ShowInteractionBubble.
    /// </summary>
    protected override void OnRoomActivated()
    {
        base.OnRoomActivated();

        if (CurrentStellaState.HasFlag(StellaState.ShowEmbarkingInteraction))
        {
            ShowEmbarkingInteraction(false);
        }
        else if (CurrentStellaState.HasFlag(StellaState.ShowDisembarkingInteraction))
        {
            ShowDisembarkingInteraction(false);
        }
        else if (CurrentStellaState.HasFlag(StellaState.ShowBreakingInteraction))
        {
            ShowBrokenInteraction(false);
        }
    }


    protected override void OnClick()
    {
        base.OnClick();
        TORBENIADebug.Log("[Stella:m] Clicked OHD - Disable button + start timer.");

        // The bubble is disabled so a second click cannot fire while the timer runs.
        MetaInteractionOHDInstance.SetInteractable(false);
        InteractionWasClicked = true;
        // Only the first click starts the interaction. The type defaults to disembark if no
        // showing flag is set.
        if (!HasInteractionStarted)
        {
            var type = MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction;
            if (_showingDisembarkInteraction)
            {
                type = MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction;
            }
            else if (_showingEmbarkingInteraction)
            {
                type = MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction;
            }
            else if (_showingBrokenInteraction)
            {
                type = MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction;

                // The repair consumes the spare-part item through PlayerDataManager. The result
                // arrives later in OnSuccessUsePart or OnFailUsePart, while the timer starts right
                // away.
                ItemInstance item = PlayerDataManager.Instance.GetInventoryItemById("Consumable_TillyPart");
                PlayerDataManager.Instance.UseConsumableItem(item.ItemInstanceId,
                     OnSuccessUsePart, OnFailUsePart);
            }

            TORBENIADebug.LogFormat("[Stella:m] - Firing shard message for {0}.", type);
            // Other clients receive this and start the same timer through
            // ParseMetaInteractionMessage.
            BroadcastShardWideMetaInteractionEvent(type);
            
            HasInteractionStarted = true;
            ElapsedInteractionAnimationTime = 0f;
            // Clearing the wait flag stops the NPC fallback in Update from also trying to finish
            // this interaction.
            _isWaitingForInteraction = false;
        }
    }


    /// <summary>
    /// Tries each message type in turn on the same bytes. A landing-state request or a matching
    /// break-decision request ends processing, while a meta interaction message falls through to
    /// the later checks.
    /// </summary>
    protected override void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        base.OnPublicMessageReceived(channel, sender, bytes);

        RequestLandingFlowStateMessage requestMessage = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);
        if (requestMessage != null)
        {
            // Only the master client answers, and not while it is itself waiting for a flow-state
            // reply. The answer goes privately to the requester.
            if (PhotonNetwork.isMasterClient && !IsWaitingForAirportFlowReply)
            {
                CommManager.Instance.SendPrivateMessage(sender, SerializeStella());
                TORBENIADebug.Log("[Stella:m] - I am the MC - I should send Stella info.");
            }
            return;
        }

        MetaInteractionMessage metaInteractionMessage = CommUtil.DeserializeMessage<MetaInteractionMessage>(bytes);
        if (metaInteractionMessage != null)
        {
            ParseMetaInteractionMessage(metaInteractionMessage.MetaInteraction);
        }

        RequestDecisionMessage decisionMessage = CommUtil.DeserializeMessage<RequestDecisionMessage>(bytes);
        // Only a request about the break decision is handled here;
        // ReplyToRequestDecisionMessageIfMc decides whether this client answers.
        if (decisionMessage != null && decisionMessage.AirportDecision == AirportDecision.ShouldStellaBreak)
        {
            ReplyToRequestDecisionMessageIfMc(decisionMessage.SceneToReply);
            return;
        }


        RequestBoolDecisionReply decisionReply = CommUtil.DeserializeMessage<RequestBoolDecisionReply>(bytes);
        if (decisionReply != null && decisionReply.AirportDecision == AirportDecision.ShouldStellaBreak)
        {
            // A reply is cached even if this client has not reached DecideShouldBreak.
            // HandleStellaShouldBreak applies it only while that flag is set; otherwise
            // ShouldStellaBreak uses the cached value later.
            _stellaShouldBreakDecision = DecisionState.DecisionTaken;
            _shouldBreakValueThisFlow = decisionReply.BoolDecisionReply;
            HandleStellaShouldBreak();

            TORBENIADebug.LogFormat("Received reply. Break Stella: {0}.", decisionReply.BoolDecisionReply);
        }
    }

    /// <summary>
    /// Starts the local timer for an interaction that another client or an NPC began, unless a
    /// timer is already running or that interaction is complete.
    /// </summary>
    protected override void ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction metaInteraction)
    {
        base.ParseMetaInteractionMessage(metaInteraction);

        if (metaInteraction == MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction
            || metaInteraction == MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction
            || metaInteraction == MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction)
        {
            if (HasInteractionStarted)
            {
                TORBENIADebug.LogWarning("[Stella:m] - Received message - Interaction already started.");
                return;
            }

            if (metaInteraction == MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction)
            {
                TORBENIADebug.LogWarning("[Stella:m] - Received message - Someone started disembark timer...");

                if (_disembarkInteractionProgress < 1f)
                {
                    ShowDisembarkingInteraction();

                    // These lines follow the Show call because showing with reset can set
                    // _isWaitingForInteraction true. Clearing it afterwards keeps the NPC fallback
                    // off while the timer runs.
                    HasInteractionStarted = true;
                    _isWaitingForInteraction = false;
                }
                else
                {
                    TORBENIADebug.LogWarning("[Stella:m] - Ignoring Message, I'm already done.");
                }
            }
            else if (metaInteraction == MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction)
            {
                TORBENIADebug.LogWarning("[Stella:m] - Received message - Someone started embark timer...");
                if (_embarkInteractionProgress < 1f)
                {
                    ShowEmbarkingInteraction();

                    HasInteractionStarted = true;
                    _isWaitingForInteraction = false;
                }
                else
                {
                    TORBENIADebug.LogWarning("[Stella:m] - Ignoring Message, I'm already done.");
                }
            }
            else if (metaInteraction == MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction)
            {
                TORBENIADebug.LogWarning("[Stella:m] - Received message - Someone started broken timer...");
                if (_brokenInteractionProgress < 1f)
                {
                    ShowBrokenInteraction();

                    HasInteractionStarted = true;
                    _isWaitingForInteraction = false;
                }
                else
                {
                    TORBENIADebug.LogWarning("[Stella:m] - Ignoring Message, I'm already done.");
                }
            }
        }
    }

    /// <summary>
    /// Collects flow-state replies only while waiting for them; a repeat from the same channel
    /// replaces the earlier bytes.
    /// </summary>
    protected override void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
        base.OnPrivateMessageReceived(channel, bytes);

        StellaStateMessage stellaMessage = CommUtil.DeserializeMessage<StellaStateMessage>(bytes);
        if (stellaMessage != null && IsWaitingForAirportFlowReply)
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

    protected override void CheckIfStateReceived()
    {
        base.CheckIfStateReceived();

        // Applies only the reply from the channel AirportManager accepts replies by. Replies from
        // other channels are kept until it arrives and are then discarded with it.
        if (ReceivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
        {
            IsWaitingForAirportFlowReply = false;
            DeserializeStellaState(ReceivedStates[AirportManager.Instance.AcceptingRepliesBy]);
            ReceivedStates.Clear();
        }
    }

    /// <summary>
    /// Returns the car to its pre-landing state: progress, flags, break decision and smoke are
    /// cleared, and any pending decision timeout is cancelled.
    /// </summary>
    protected override void ResetDataBetweenPlaneLandings()
    {
        base.ResetDataBetweenPlaneLandings();
        TORBENIADebug.LogFormat("[Stella:b] - Reset data before plane lands.");

        _embarkInteractionProgress = 0f;
        _brokenInteractionProgress = 0f;
        _disembarkInteractionProgress = 0f;
        _elapsedTimeWaitingForCommMessage = 0f;
        _isWaitingForInteraction = false;
        _showingBrokenInteraction = false;
        _shouldBreakValueThisFlow = false;
        _showingEmbarkingInteraction = false;
        _showingDisembarkInteraction = false;
        _isWaitingForCommMessageReply = false;

        if (SmokeParticleSystem != null)
        {
            SmokeParticleSystem.Stop();
        }

        CurrentStellaState = StellaState.None;
        _stellaShouldBreakDecision = DecisionState.None;

        // Passengers are stopped only when the shard's destination is the airfield and a
        // PassengersController exists.
        bool isInAirfield = ShardManager.Instance.DestinationScene == SceneConstants.Scene.Airfield;
        if (isInAirfield)
        {
            PassengersController passengerController = FindObjectOfType<PassengersController>();
            if (passengerController != null)
            {
                passengerController.ForcedStop();
            }
        }
    }

    protected override void StopInteraction(bool grantCoins, int airportPointsToGrant = 0, int coinsToGrant = 0)
    {
        TORBENIADebug.LogFormat("[Stella:m] -StopInteraction() - Grant Coins - {0} APs: {1}. Coins: {2}. Current Stella state is: {3}", grantCoins, airportPointsToGrant, coinsToGrant, CurrentStellaState);
        // Cleared before the state changes below, so ParseMetaInteractionMessage accepts the next
        // interaction message instead of ignoring it.
        HasInteractionStarted = false;

        base.StopInteraction(grantCoins, airportPointsToGrant, coinsToGrant);

        // Each showing flag is checked independently. Completing one sets its progress to 1, so it
        // cannot be shown again this landing, and then advances the state.
        if (_showingDisembarkInteraction)
        {
            _disembarkInteractionProgress = 1f;
            _showingDisembarkInteraction = false;

            UpdateStellaState(StellaState.DisembarkingPassengers);
        }

        if (_showingEmbarkingInteraction)
        {
            _embarkInteractionProgress = 1f;
            _showingEmbarkingInteraction = false;
            UpdateStellaState(StellaState.EmbarkingPassengers);
        }

        if (_showingBrokenInteraction)
        {
            _brokenInteractionProgress = 1f;
            _showingBrokenInteraction = false;
            PlaySmokeVfx(false);

            // The repair assigns GoToGarage directly rather than through UpdateStellaState, so no
            // dispatch runs and the GoToBreakingSpot bit is dropped.
            CurrentStellaState = StellaState.GoToGarage;
            RogerController.Instance.PlayClipSomethingIsFixed();
        }
    }

    #region Sync state

    /// <summary>
    /// Applies a master client's snapshot. UpdateStellaState runs before the interaction fields are
    /// copied, so any Show call it makes sees this client's old flags, which the copied values then
    /// overwrite.
    /// </summary>
    private void DeserializeStellaState(byte[] messageBytes)
    {
        StellaStateMessage stellaStateMessage = new StellaStateMessage(messageBytes);
        TORBENIADebug.LogFormat("[Stella:b] - Received state RPC. {0}.", stellaStateMessage);
        LastStateReceived = stellaStateMessage.ToString();

        // Smoke comes back only if the dispatch below shows the broken interaction while this
        // client's own broken flag is still false.
        PlaySmokeVfx(false);
        // Warp places the NavMeshAgent at the master's position directly instead of pathing there.
        NavMeshAgentInstance.Warp(stellaStateMessage.PositionData);
        transform.rotation = stellaStateMessage.RotationData;
        FSMActiveStateName = stellaStateMessage.FsmActiveStateNameData;

        UpdateFsmState(stellaStateMessage.FsmActiveStateNameData);
        UpdateStellaState(stellaStateMessage.StellaStateData);

        BezierMoveInstance.currentPoint = stellaStateMessage.SWSCurrentPoint;
        HasInteractionStarted = stellaStateMessage.HasInteractionStartedData;

        _isWaitingForInteraction = stellaStateMessage.IsWaitingForInteractionData;
        _showingBrokenInteraction = stellaStateMessage.ShowingBrokenInteractionData;
        _embarkInteractionProgress = stellaStateMessage.EmbarkInteractionProgressData;
        _brokenInteractionProgress = stellaStateMessage.BrokenInteractionProgressData;
        _showingEmbarkingInteraction = stellaStateMessage.ShowingEmbarkingInteractionData;
        _showingDisembarkInteraction = stellaStateMessage.ShowingDisembarkInteractionData;
        _disembarkInteractionProgress = stellaStateMessage.DisembarkInteractionProgressData;

        ElapsedWaitingTime = stellaStateMessage.ElapsedWaitingTimeData;
        ElapsedInteractionAnimationTime = stellaStateMessage.ElapsedInteractionAnimationTimeData;

        PassengersDuration = stellaStateMessage.PassengersTimerData;

        // With no interaction showing, StopInteraction(false) clears any running timer. Because
        // every showing flag is false, it advances no state and passes false as the grant flag.
        if (!_showingBrokenInteraction && !_showingDisembarkInteraction && !_showingEmbarkingInteraction)
        {
            StopInteraction(false);
        }
    }

    /// <summary>
    /// Snapshot that DeserializeStellaState reads back; a field added here must also be applied
    /// there.
    /// </summary>
    private StellaStateMessage SerializeStella()
    {
        StellaStateMessage stellaMessage = new StellaStateMessage
        {
            PositionData = transform.position,
            RotationData = transform.rotation,

            SWSCurrentPoint = BezierMoveInstance.currentPoint,
            IsWaitingForInteractionData = _isWaitingForInteraction,
            ShowingBrokenInteractionData = _showingBrokenInteraction,
            EmbarkInteractionProgressData = _embarkInteractionProgress,
            BrokenInteractionProgressData = _brokenInteractionProgress,
            ShowingEmbarkingInteractionData = _showingEmbarkingInteraction,
            ShowingDisembarkInteractionData = _showingDisembarkInteraction,
            DisembarkInteractionProgressData = _disembarkInteractionProgress,
            StellaStateData = CurrentStellaState,
            FsmActiveStateNameData = FsmStateMachine.ActiveStateName,
            ElapsedWaitingTimeData = ElapsedWaitingTime,
            ElapsedInteractionAnimationTimeData = ElapsedInteractionAnimationTime,
            PassengersTimerData = PassengersDuration,
            HasInteractionStartedData = HasInteractionStarted
        };

        return stellaMessage;
    }
    #endregion
   
    /// <summary>
    /// Gets the break decision three ways. The airfield master client decides and applies it at
    /// once. A client holding an earlier reply applies that. Any other client requests it and waits
    /// up to TimeToWaitForCommReply.
    /// </summary>
    private void ShouldStellaBreak()
    {
        // AP receives Stella, is MC
        if (ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene.Airfield))
        {
            HandleStellaShouldBreak();
            return;
        }

        // We have a message we have processed before
        if (_stellaShouldBreakDecision == DecisionState.DecisionTaken)
        {
            HandleStellaShouldBreak();
        }
        else
        {
            TORBENIADebug.Log("Stella state was none - so sending a request decision message.");
            // The elapsed counter is not reset here; it is zeroed on timeout and in
            // ResetDataBetweenPlaneLandings.
            _isWaitingForCommMessageReply = true;
            _stellaShouldBreakDecision = DecisionState.WaitingReply;

            RequestDecisionMessage decisionRequest = new RequestDecisionMessage 
            {
                AirportDecision = AirportDecision.ShouldStellaBreak,
                SceneToReply = SceneConstants.Scene.Airfield
            };
            CommManager.Instance.SendShardPublicMessage(decisionRequest);
        }
    }

    #region MetaInteraction broadcast
    /// <summary>
    /// Treats an Andy job finishing like a click: broadcast it so other clients start the timer,
    /// and parse it locally to start the timer here. Skipped once that interaction is complete.
    /// </summary>
    private void OnAndyFinishingActionCallback(AndyController.AndyInteraction andyInteraction)
    {
        if (andyInteraction == AndyController.AndyInteraction.StellaDisembark && _disembarkInteractionProgress < 1f)
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction);
            ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction);

            TORBENIADebug.LogFormat("[Stella:m] - Andy finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction);
        }

        if (andyInteraction == AndyController.AndyInteraction.StellaEmbark && _embarkInteractionProgress < 1f)
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction);
            ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction);
            TORBENIADebug.LogFormat("[Stella:m] - Andy finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction);
        }
    }

    private void OnTillyFinishActionCallback(TillyController.TillyInteraction tillyInteraction)
    {
        // Same handling for the repair job queued for Tilly.
        if (tillyInteraction == TillyController.TillyInteraction.FixStella && _brokenInteractionProgress < 1f)
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction);
            ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction);
            TORBENIADebug.LogFormat("[Stella:m] - Tilly finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction);
        }
    }
    #endregion
    #region Start MetaInteraction
    /// <summary>
    /// Fallback used by Update. Only one job is queued, chosen in the order disembark, embark,
    /// repair.
    /// </summary>
    private void GetNpcToFinishInteraction()
    {
        if (_showingDisembarkInteraction)
        {
            AndyController.Instance.AddJob(AndyController.AndyInteraction.StellaDisembark);
            TORBENIADebug.LogFormat("[Stella:m] Ask Andy to finish disembark interaction");
        }
        else if (_showingEmbarkingInteraction)
        {
            AndyController.Instance.AddJob(AndyController.AndyInteraction.StellaEmbark);
            TORBENIADebug.LogFormat("[Stella:m] Ask Andy to finish embarking interaction");
        }
        else if (_showingBrokenInteraction)
        {
            TillyController.Instance.AddJob(TillyController.TillyInteraction.FixStella);
            TORBENIADebug.LogFormat("[Stella:m] Ask Tilly to finish breakage interaction");
        }
    }

    /// <summary>
    /// Completed interactions are never shown again. With reset, the first call sets the showing
    /// and waiting flags; repeat calls while already showing only redisplay the bubble.
    /// </summary>
    private void ShowDisembarkingInteraction(bool reset = true)
    {
        if (_disembarkInteractionProgress >= 1f)
        {
            TORBENIADebug.Log("[Stella:m] Attemted to show disembarking interaction after we're done.");
            return;
        }

        TORBENIADebug.LogFormat("[Stella:m] Show disembark interaction, Resetting? : {0}", reset && !_showingDisembarkInteraction);
        if (reset && !_showingDisembarkInteraction)
        {
            _showingDisembarkInteraction = true;
            _isWaitingForInteraction = true;
        }

        ShowInteractionBubble(StellaDisembarkOHDLocalPosition, ShowDisembarkOHDScene, MetaInteractionOHD.OHDType.SingleClick, StellaDisembarkingInteractionImage, reset);
    }

    /// <summary>
    /// Same rules as ShowDisembarkingInteraction, using the embark progress, flag and bubble
    /// settings.
    /// </summary>
    private void ShowEmbarkingInteraction(bool reset = true)
    {
        if (_embarkInteractionProgress >= 1f)
        {
            TORBENIADebug.Log("[stella:m] Attemted to show embarking interaction after we're done.");
            return;
        }

        TORBENIADebug.LogFormat("[Stella:m] Show embark interaction, Resetting? : {0}", reset && !_showingEmbarkingInteraction);
        if (reset && !_showingEmbarkingInteraction)
        {
            _showingEmbarkingInteraction = true;
            _isWaitingForInteraction = true;
        }


        ShowInteractionBubble(StellaEmbarkOHDLocalPosition, ShowEmbarkOHDScene, MetaInteractionOHD.OHDType.SingleClick, StellaEmbarkingInteractionImage, reset);
    }

    /// <summary>
    /// Same rules as the other Show methods. On first showing it also plays the alert dialogue,
    /// starts the smoke and plays the broken clip.
    /// </summary>
    private void ShowBrokenInteraction(bool reset = true)
    {
        if (_brokenInteractionProgress >= 1f)
        {
            TORBENIADebug.Log("[Stella:m] Attemted to show broken interaction after we're done.");
            return;
        }

        TORBENIADebug.LogFormat("[Stella:m] Show broken interaction, Resetting? : {0}", reset && !_showingBrokenInteraction);
        if (reset && !_showingBrokenInteraction)
        {
            _showingBrokenInteraction = true;
            _isWaitingForInteraction = true;

            // The dialogue line depends on whether Tilly is in the same room. These effects play
            // once per showing, not on redisplay.
            MasterAudio.PlaySound3DAndForget(TillyController.Instance.IsInSameRoom
                ? SoundNames.AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield.ToString()
                : SoundNames.AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield_AP.ToString(), transform);
            PlaySmokeVfx(true);
            RogerController.Instance.PlayClipSomethingIsBroken();
        }

        // Without a spare part, the bubble shows the part-missing image and cannot be clicked.
        // Completion is then left to the NPC fallback or another client's interaction.
        if (PlayerDataManager.Instance.HasSparePart())
        {
            ShowInteractionBubble(StellaBreakageOHDLocalPosition, ShowBreakageOHDScene, MetaInteractionOHD.OHDType.Repair, BreakingPartAvailableImage, reset);
        }
        else
        {
            ShowInteractionBubble(StellaBreakageOHDLocalPosition, ShowBreakageOHDScene, MetaInteractionOHD.OHDType.Repair, BreakingPartNotAvailableImage, reset);
            MetaInteractionOHDInstance.SetInteractable(false);
        }
    }


    /// <summary>
    /// true plays and false stops the smoke, including child particle systems.
    /// </summary>
    private void PlaySmokeVfx(bool state)
    {
        if (state)
        {
            SmokeParticleSystem.Play(true);
        }
        else
        {
            SmokeParticleSystem.Stop(true);
        }
    }
    #endregion

    #region Doors
    private void OpenPlaneDoor()
    {
        // Opens the current plane's passenger door; reached from the DisembarkingPassengers branch
        // of UpdateStellaState.
        AirportManager.Instance.CurrentActivePlane.AnimatePassengersDoor(true);
        TORBENIADebug.Log("[Stella:m] TODO: Move passengers out of plane into terminal...");
    }

    private void ClosePlaneDoor()
    {
        // Closes the passenger door; reached from the EmbarkingPassengers branch.
        AirportManager.Instance.CurrentActivePlane.AnimatePassengersDoor(false);
        TORBENIADebug.Log("[Stella:m] Animate plane door and move passengers onto airplane, then close passengers door.");
    }
    #endregion

    #region Playfab success fail handlers
    /// <summary>
    /// After PlayFab consumes the part, the local inventory item is marked as having no uses left
    /// and the spare-part HUD is refreshed.
    /// </summary>
    private void OnSuccessUsePart(ConsumeItemResult result)
    {
        ItemInstance part = PlayerDataManager.Instance.GetInventoryItemById("Consumable_TillyPart");
        part.RemainingUses = 0;

        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState();
    }

    private void OnFailUsePart(PlayFabError error)
    {
        // On failure the item is left unchanged and only the HUD is refreshed.
        TORBENIADebug.LogWarningFormat("StellaCar.OnFailUsePart - Failed to use part.");

        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState();
    }
    #endregion

    /// <summary>
    /// Applies the cached decision only while the state still has DecideShouldBreak: true moves to
    /// ShowBreakingInteraction and false to GoToGarage. It is called from the reply handler, the
    /// timeout and ShouldStellaBreak.
    /// </summary>
    private void HandleStellaShouldBreak()
    {
        if (CurrentStellaState.HasFlag(StellaState.DecideShouldBreak))
        {
            UpdateStellaState(_shouldBreakValueThisFlow ? StellaState.ShowBreakingInteraction : StellaState.GoToGarage);
        }

        TORBENIADebug.LogFormat("Handle stella should break: {0}. New Stella state is: {1}.", _shouldBreakValueThisFlow, CurrentStellaState);
    }

    /// <summary>
    /// Only the master client whose destination scene matches answers. The first call rolls and
    /// caches the result, so repeat requests get the same answer this landing. With
    /// PercentageCarCanBreak at 0.3, a roll of 0.12 breaks the car and 0.45 does not. Returns true
    /// when it replied, telling ShouldStellaBreak to apply the decision locally.
    /// </summary>
    private bool ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene sceneToHandleRequest)
    {
        if (PhotonNetwork.isMasterClient && sceneToHandleRequest == ShardManager.Instance.DestinationScene)
        {
            bool breakCarValueToReply = false;
            if (_stellaShouldBreakDecision == DecisionState.DecisionTaken)
            {
                breakCarValueToReply = _shouldBreakValueThisFlow;
            }
            else
            {
                breakCarValueToReply = UnityEngine.Random.Range(0f, 1f) < PercentageCarCanBreak;
                _shouldBreakValueThisFlow = breakCarValueToReply;
                _stellaShouldBreakDecision = DecisionState.DecisionTaken;
            }

            RequestBoolDecisionReply decisionReply = new RequestBoolDecisionReply
            {
                AirportDecision = AirportDecision.ShouldStellaBreak,
                BoolDecisionReply = breakCarValueToReply
            };

            TORBENIADebug.LogFormat("I am the MC of {0} - send a reply back. StellaBreak: {1}.", sceneToHandleRequest, _shouldBreakValueThisFlow);
            CommManager.Instance.SendShardPublicMessage(decisionReply);
            return true;
        }

        return false;
    }
}
