/*
 * Runs a networked vehicle through an airport turn: it decides once per flow whether the car
 * breaks, then runs either a shared multi-click refuelling interaction or a spare-part repair
 * interaction, and keeps clients in the room in step. Local clicks and NPC callbacks change the
 * progress fields, which drive the fuel-level texture, the bubble fill and the state flags;
 * UpdateGallonState turns each new flag into the matching follow-up call. Progress is shared three
 * ways: a Photon RPC per fuelling click, shard-wide meta-interaction broadcasts when an
 * interaction completes or starts, and a full state snapshot the master client sends privately to
 * a client entering the room. The break decision is made by the master client of the airfield
 * scene and cached for the flow. Other clients request it, and if no reply arrives in time they
 * fall back to not breaking. ResetDataBetweenPlaneLandings clears all of this between landings.
 */
using System;
using DarkTonic.MasterAudio;
using TORBENIA.GeneralExtensions;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class GallonCar : MetaInteractionObject
{
    #region Variables
    /// <summary>
    /// After this many seconds without a break decision reply, Update stops waiting and carries on
    /// as if the reply said not to break.
    /// </summary>
    private const float TIME_TO_WAIT_FOR_COMM_REPLY = 5f;
    /// <summary>
    /// Granted through StopInteraction when the timed interaction runs out, but only if this client
    /// clicked the bubble.
    /// </summary>
    private const int COINS_TO_ADD_PER_CLICK = 25;
    /// <summary>
    /// Added to a batch on each fuelling click and paid out together by GrantBatchedCoinsAndAP when
    /// fuelling stops.
    /// </summary>
    private const int COINS_TO_ADD_PER_MULTICLICK = 5;
    private const int AIRPORT_POINTS_TO_ADD_PER_CLICK = 0;

    private const string FUELLING_INTERACTION_RPC = "GallonFuellingInteractionRPC";
    /// <summary>
    /// Each fuelling click adds 1/20 = 0.05 to the fuelling progress, so about twenty clicks,
    /// counted across clients through the RPC, complete it.
    /// </summary>
    private const int TOTAL_INTERACTIONS_REQUIRED_TO_FUEL = 20;
    private const string MATERIAL_OFFSET_PROPERTY = "_MainTex";

    public Vector3 FuellingOHDLocalPosition;
    public Vector3 BreakageOHDLocalPosition;
    public Sprite FuellingInteractionImage;
    public Material GallonFuelLevelMaterial;
    public ParticleSystem SmokeParticleSystem;

    public SceneConstants.Scene ShowFuelingOHDScene;
    public SceneConstants.Scene ShowBreakingOHDScene;

    /// <summary>
    /// Bit flags, so several states can be set at once; UpdateGallonState keeps only
    /// GoToBreakingSpot from the previous value when it adds a new flag.
    /// </summary>
    [NonSerialized] public GallonState CurrentGallonState = GallonState.None;

    /// <summary>
    /// Set in Awake, so Instance returns the last car to wake.
    /// </summary>
    private static GallonCar _instance;
    /// <summary>
    /// Whether the car breaks in the current flow; only meaningful once _gallonShouldBreakDecision
    /// is DecisionTaken.
    /// </summary>
    private bool _shouldBreakValueThisFlow;
    private bool _isWaitingForCommMessageReply;
    private float _elapsedTimeWaitingForCommMessage;

    /// <summary>
    /// None until the decision is needed, WaitingReply while a request is out, DecisionTaken once
    /// the value is cached, so later requests and replies reuse the same value.
    /// </summary>
    private DecisionState _gallonShouldBreakDecision;

    /// <summary>
    /// While true, Update counts ElapsedWaitingTime and, once it passes
    /// MaxTimeToWaitUntilInteractionIsSkipped, hands the interaction to an NPC.
    /// </summary>
    private bool _isWaitingForInteraction;
    private bool _showingFuellingInteraction;
    /// <summary>
    /// Runs from 0 to 1; at 1 or above, fuelling counts as done, which blocks further clicks and
    /// stops the bubble from being shown again.
    /// </summary>
    private float _fuellingInteractionProgress;

    private bool _showingBrokenInteraction;
    private float _brokenInteractionProgress;
    #endregion

    #region Properties

    public static GallonCar Instance
    {
        get { return _instance; }
    }

    #endregion

    #region Unity Functions

    protected override void Awake()
    {
        base.Awake();

        _instance = this;

        // The car persists across scene loads, and the fixed view ID lets the fuelling RPC reach
        // the view with the same ID on other clients.
        DontDestroyOnLoad(gameObject);
        PhotonViewInstance.viewID = 502;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // These subscriptions are paired with the removals in OnDisable, so a disabled car gets no
        // NPC completion callbacks.
        AndyController.OnAndyFinishingAction += OnAndyFinishingActionCallback;
        TillyController.OnTillyFinishingAction += OnTillyFinishActionCallback;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        AndyController.OnAndyFinishingAction -= OnAndyFinishingActionCallback;
        TillyController.OnTillyFinishingAction -= OnTillyFinishActionCallback;
    }

    protected override void Update()
    {
        base.Update();

        // When no one has acted on the bubble in time, the matching NPC gets the job; the flag is
        // cleared first so this fires only once per wait.
        if (_isWaitingForInteraction)
        {
            ElapsedWaitingTime += Time.deltaTime;

            if (ElapsedWaitingTime > MaxTimeToWaitUntilInteractionIsSkipped)
            {
                _isWaitingForInteraction = false;

                GetNpcToFinishInteraction();
            }
        }

        // Timeout for the request sent by ShouldGallonBreak: with no reply within five seconds,
        // the decision is cached as false and HandleGallonShouldBreak moves the car on.
        if (_isWaitingForCommMessageReply)
        {
            _elapsedTimeWaitingForCommMessage += Time.deltaTime;

            if (_elapsedTimeWaitingForCommMessage > TIME_TO_WAIT_FOR_COMM_REPLY)
            {
                TORBENIADebug.LogFormat("Time elapsed so do not break Gallon/use default value.");

                _gallonShouldBreakDecision = DecisionState.DecisionTaken;
                _shouldBreakValueThisFlow = false;

                HandleGallonShouldBreak();
                _elapsedTimeWaitingForCommMessage = 0f;
                _isWaitingForCommMessageReply = false;
            }
        }

        // Everything below runs only during a started timed interaction, such as the repair timer
        // begun by a click or a broadcast.
        if (!HasInteractionStarted)
        {
            return;
        }

        ElapsedInteractionAnimationTime += Time.deltaTime;

        // Once the timer passes TimeToAllowInteraction the interaction ends; coins are granted
        // only if this client is the one that clicked.
        if (ElapsedInteractionAnimationTime > TimeToAllowInteraction)
        {
            StopInteraction(InteractionWasClicked, coinsToGrant: COINS_TO_ADD_PER_CLICK);
        }

        // The fill is elapsed time over allowed time, clamped to 0..1 by Lerp; for example, 3 s of
        // a 6 s window gives 0.5.
        UpdateInteractionFill(Mathf.Lerp(0f, 1f, ElapsedInteractionAnimationTime / TimeToAllowInteraction));
    }
    #endregion

    /// <summary>
    /// Adds a state flag and dispatches on it. The checks run in a fixed order, so when several
    /// flags are set only the first match acts: ShowFuellingInteraction, then
    /// FinishedFuellingInteraction, then DecideShouldBreak, then ShowBreakingInteraction.
    /// </summary>
    public void UpdateGallonState(GallonState stateToUpdate)
    {
        GallonState previousState = CurrentGallonState;
        // Example: from GoToBreakingSpot plus any other flag, updating to ShowBreakingInteraction
        // yields GoToBreakingSpot | ShowBreakingInteraction, and the other earlier flags are
        // dropped.
        GallonState newState = CurrentGallonState & GallonState.GoToBreakingSpot; // keeps this state due to new logic
        newState |= stateToUpdate;

        CurrentGallonState = newState;

        TORBENIADebug.LogFormat("[Gallon:g] Past State : {0}, Current State : {1}", previousState, newState);

        if (CurrentGallonState.HasFlag(GallonState.ShowFuellingInteraction))
        {
            ShowFuellingInteraction();
        }
        else if (CurrentGallonState.HasFlag(GallonState.FinishedFuellingInteraction))
        {
            // FinishedFuellingInteraction tells the airport flow that the car is ready.
            AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.GallonReady);
        }
        else if (CurrentGallonState.HasFlag(GallonState.DecideShouldBreak))
        {
            ShouldGallonBreak();
        }
        else if (CurrentGallonState.HasFlag(GallonState.ShowBreakingInteraction))
        {
            ShowBrokenInteraction();
        }
        else
        {
            TORBENIADebug.LogWarningFormat("[Gallon:g] GallonCar is not handling state update: {0}.", CurrentGallonState);
        }
    }

    #region Overridden Functions

    /// <summary>
    /// Runs on other clients when someone clicks the fuelling bubble; the click is applied with
    /// false so it is not relayed again.
    /// </summary>
    [PunRPC]
    public void GallonFuellingInteractionRPC(PhotonMessageInfo msgInfo)
    {
        IncrementFuellingClick(false);
    }

    protected override void OnClick()
    {
        base.OnClick();
        TORBENIADebug.LogWarning("[Gallon:b] Clicked OHD - Disable button + start timer.");

        // Fuelling is multi-click: each click pays a small batched reward, plays the refuel sound
        // and adds progress, and the bubble stays clickable.
        if (_showingFuellingInteraction)
        {
            PlayerDataManager.Instance.BatchToGrantCoinsAndAP(COINS_TO_ADD_PER_MULTICLICK, AIRPORT_POINTS_TO_ADD_PER_CLICK);

            MasterAudio.PlaySound3DAndForget(SoundNames.AA_Vehicles_Gallon_Refuel_Loop.ToString(), transform, false);
            IncrementFuellingClick(true);
            return;
        }

        // For any other interaction, one click disables the bubble and records that this client
        // clicked, which StopInteraction later uses for the reward.
        MetaInteractionOHDInstance.SetInteractable(false);
        InteractionWasClicked = true;

        // Only the first repair click, made before a timer is running, consumes the spare part,
        // starts the timed interaction and tells the shard, so other clients start their timers
        // too.
        if (_showingBrokenInteraction && !HasInteractionStarted)
        {
            //Consume item
            var tillyPart = PlayerDataManager.Instance.GetInventoryItemById("Consumable_TillyPart");
            // The consumption result comes back through the PlayFab callbacks; the interaction
            // starts without waiting for it.
            PlayerDataManager.Instance.UseConsumableItem(tillyPart.ItemInstanceId, OnSuccessUsePart, OnFailUsePart);

            HasInteractionStarted = true;
            ElapsedInteractionAnimationTime = 0f;

            _isWaitingForInteraction = false;

            MasterAudio.PlaySound3DAndForget(SoundNames.AA_Vehicles_Gallon_Horn_Long.ToString(), transform, false);

            TORBENIADebug.LogWarningFormat("[Gallon:b] - Firing shard message for {0}.",
                MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction);

            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction);
            
            return;
        }
    }

    /// <summary>
    /// Returns all flow state to its starting values, so the next landing decides breakage again
    /// and refuels from zero.
    /// </summary>
    protected override void ResetDataBetweenPlaneLandings()
    {
        base.ResetDataBetweenPlaneLandings();
        TORBENIADebug.LogFormat("[Gallon:g] - Reset data before plane lands.");

        _brokenInteractionProgress = 0f;
        _fuellingInteractionProgress = 0f;
        _elapsedTimeWaitingForCommMessage = 0f;

        _isWaitingForInteraction = false;
        _showingBrokenInteraction = false;
        _shouldBreakValueThisFlow = false;
        _showingFuellingInteraction = false;
        _isWaitingForCommMessageReply = false;

        if (SmokeParticleSystem != null)
        {
            SmokeParticleSystem.Stop();
        }

        // Progress is now 0, so the texture returns to the first band's offset of 0.75.
        UpdateFuellingLevelTexture();

        CurrentGallonState = GallonState.None;
        _gallonShouldBreakDecision = DecisionState.None;
    }

    // used so all players have same data (i.e fueling progress)
    protected GallonStateMessage SerializeGallon()
    {
        // Snapshot of position, rotation, path point, FSM state, flags and timers. The master
        // client sends it to a client that asks for the landing flow state, and
        // DeserializeGallonState applies it there.
        var message = new GallonStateMessage
        {
            PositionData = transform.position,
            RotationData = transform.rotation,
            IsWaitingForInteractionData = _isWaitingForInteraction,
            ShowingFuelingInteractionData = _showingFuellingInteraction,
            FuelingInteractionProgressData = _fuellingInteractionProgress,
            ShowingBrokenInteractionData = _showingBrokenInteraction,
            BrokenInteractionProgressData = _brokenInteractionProgress,
            GallonStateData = CurrentGallonState,
            FsmActiveStateNameData = FsmStateMachine.ActiveStateName,
            SWSCurrentPoint = BezierMoveInstance.currentPoint,
            ElapsedWaitingTimeData = ElapsedWaitingTime,
            ElapsedInteractionAnimationTimeData = ElapsedInteractionAnimationTime,
            HasInteractionStartedData = HasInteractionStarted
        };

        return message;
    }

    /// <summary>
    /// On becoming active in a room, a visible bubble is shown again with reset false, so its
    /// position is kept and the start-of-interaction setup is not repeated.
    /// </summary>
    protected override void OnRoomActivated()
    {
        base.OnRoomActivated();

        // we need to start the click handler again
        if (CurrentGallonState.HasFlag(GallonState.ShowFuellingInteraction))
        {
            // pass in false to not reset the OHD position
            ShowFuellingInteraction(false);
        }

        if (CurrentGallonState.HasFlag(GallonState.ShowBreakingInteraction))
        {
            // pass in false to not reset the OHD position
            ShowBrokenInteraction(false);
        }
    }


    /// <summary>
    /// Each known message type is tried in turn on the same bytes, and a non-null result counts as
    /// a match.
    /// </summary>
    protected override void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        base.OnPublicMessageReceived(channel, sender, bytes);

        // Only the master client answers, and only when it is not itself waiting for state, so a
        // newcomer gets its snapshot from a settled client.
        var message = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);
        if (message != null)
        {
            // standard (non-gallon specific) code for when we enter a new plane room.
            if (PhotonNetwork.isMasterClient && !IsWaitingForAirportFlowReply)
            {
                TORBENIADebug.Log("[Gallon:g] - I am the MC - I should send Gallon info.");
                CommManager.Instance.SendPrivateMessage(sender, SerializeGallon());
            }

            return;
        }

        // A meta-interaction message does not return here, so the same bytes are also checked
        // against the decision messages below.
        var metaMessage = CommUtil.DeserializeMessage<MetaInteractionMessage>(bytes);
        if (metaMessage != null)
        {
            ParseMetaInteractionMessage(metaMessage.MetaInteraction);
        }

        // Another client asked for the break decision; only the master client of the requested
        // scene answers.
        var requestDecisionMessage = CommUtil.DeserializeMessage<RequestDecisionMessage>(bytes);
        if (requestDecisionMessage != null &&
            requestDecisionMessage.AirportDecision == AirportDecision.ShouldGallonBreak)
        {
            ReplyToRequestDecisionMessageIfMc(requestDecisionMessage.SceneToReply);
            return;
        }

        // Sent from the MC who decides whether the Gallon breaks
        var requestDecisionReply = CommUtil.DeserializeMessage<RequestBoolDecisionReply>(bytes);
        // The reply is cached for the flow and applied at once if the car is still waiting to
        // decide.
        if (requestDecisionReply != null &&
            requestDecisionReply.AirportDecision == AirportDecision.ShouldGallonBreak)
        {
            _gallonShouldBreakDecision = DecisionState.DecisionTaken;
            _shouldBreakValueThisFlow = requestDecisionReply.BoolDecisionReply;
            HandleGallonShouldBreak();

            TORBENIADebug.LogFormat("Received reply. Break Gallon: {0}.", requestDecisionReply.BoolDecisionReply);
        }
    }

    /// <summary>
    /// Handles completion and start events from other clients, and from the TillyController
    /// callback locally. While a timed interaction is already running here, both events are
    /// ignored.
    /// </summary>
    protected override void ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction metaInteraction)
    {
        base.ParseMetaInteractionMessage(metaInteraction);

        if (metaInteraction == MetaInteractionsManager.MetaInteraction.GallonFuelingInteraction ||
            metaInteraction == MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction)
        {
            if (HasInteractionStarted)
            {
                TORBENIADebug.LogWarning("[Gallon:g] - Received message - Interaction already started.");
                return;
            }

            if (metaInteraction == MetaInteractionsManager.MetaInteraction.GallonFuelingInteraction)
            {
                TORBENIADebug.LogWarning("[Gallon:g] - Received message - Someone completed fueling actions...");
                // Someone else finished fuelling: if this client had not, it closes the bubble
                // without a reward and marks the car ready. StopInteraction pins progress to 1
                // only if the fuelling bubble was showing.
                if (_fuellingInteractionProgress < 1f)
                {
                    StopInteraction(false);
                    AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.GallonReady);
                }
                else
                {
                    TORBENIADebug.LogWarning("[Gallon:g] - Ignoring Message, I'm already done.");
                }

                return;
            }

            if (metaInteraction == MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction)
            {
                TORBENIADebug.LogWarning("[Gallon:g] - Received message - Someone started broken timer...");

                // Someone started the repair: this client shows the broken bubble if needed and
                // starts its own timer without consuming a part, so the timer ends through Update
                // on each client.
                if (_brokenInteractionProgress < 1f)
                {
                    ShowBrokenInteraction(true);
                    HasInteractionStarted = true;
                    _isWaitingForInteraction = false;
                }
                else
                {
                    TORBENIADebug.LogWarning("[Gallon:g] - Ignoring Message, I'm already done.");
                }
                return;
            }
        }
    }

    protected override void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
        base.OnPrivateMessageReceived(channel, bytes);

        var gallonMessage = CommUtil.DeserializeMessage<GallonStateMessage>(bytes);

        // Snapshots are kept only while waiting for the flow reply; a newer snapshot from the same
        // channel replaces the older one.
        if (gallonMessage != null && IsWaitingForAirportFlowReply)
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
    /// Only the snapshot from the client named by AcceptingRepliesBy is applied; the rest are
    /// discarded when the store is cleared.
    /// </summary>
    protected override void CheckIfStateReceived()
    {
        base.CheckIfStateReceived();

        if (ReceivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
        {
            IsWaitingForAirportFlowReply = false;
            DeserializeGallonState(ReceivedStates[AirportManager.Instance.AcceptingRepliesBy]);
            ReceivedStates.Clear();
            return;
        }
    }

    /// <summary>
    /// Ends whichever interaction is showing. HasInteractionStarted is cleared before the base
    /// call, so Update stops advancing the timer from the next frame.
    /// </summary>
    protected override void StopInteraction(bool grantCoints, int airportPointsToGrant = 0, int coinsToGrant = 0)
    {
        TORBENIADebug.LogFormat("[Gallon:g] -StopInteraction() - Grant Coins - {0} APs: {1}. Coins: {2}. Current Gallon state is: {3}", grantCoints, airportPointsToGrant, coinsToGrant,
                        CurrentGallonState);
        HasInteractionStarted = false;


        base.StopInteraction(grantCoints, airportPointsToGrant, coinsToGrant);

        // Completing fuelling: progress is pinned to 1 so later clicks, RPCs and re-shows do
        // nothing, and the batched per-click coins are paid out.
        if (_showingFuellingInteraction)
        {
            //Stop firing comm messages
            _fuellingInteractionProgress = 1f;
            _showingFuellingInteraction = false;

            StopFillingFuel();
            UpdateFuellingLevelTexture();

            PlayerDataManager.Instance.GrantBatchedCoinsAndAP(); //grant coins for completion
        }

        // Completing the repair: the state is set directly to GoToGarage rather than through
        // UpdateGallonState, so no dispatch runs and GoToBreakingSpot is not carried over.
        if (_showingBrokenInteraction)
        {
            _brokenInteractionProgress = 1f;
            _showingBrokenInteraction = false;

            PlaySmokeVfx(false);

            CurrentGallonState = GallonState.GoToGarage;

            RogerController.Instance.PlayClipSomethingIsFixed();
        }
    }

    #endregion

    #region Specific Functions

    /// <summary>
    /// Applies a master client snapshot. UpdateGallonState runs before the progress and flag fields
    /// are copied, so any handler it triggers sees this client's previous progress values.
    /// </summary>
    private void DeserializeGallonState(byte[] messageBytes)
    {
        var gallonMessage = new GallonStateMessage(messageBytes);

        TORBENIADebug.LogWarningFormat("[Gallon:g] - Received state RPC. {0}.", gallonMessage);
        LastStateReceived = gallonMessage.ToString();

        PlaySmokeVfx(false);

        // Warp moves the NavMesh agent straight to the snapshot position.
        NavMeshAgentInstance.Warp(gallonMessage.PositionData);
        transform.rotation = gallonMessage.RotationData;

        FSMActiveStateName = gallonMessage.FsmActiveStateNameData;
        UpdateFsmState(gallonMessage.FsmActiveStateNameData);

        UpdateGallonState(gallonMessage.GallonStateData);

        BezierMoveInstance.currentPoint = gallonMessage.SWSCurrentPoint;

        _isWaitingForInteraction = gallonMessage.IsWaitingForInteractionData;

        _showingFuellingInteraction = gallonMessage.ShowingFuelingInteractionData;
        _fuellingInteractionProgress = gallonMessage.FuelingInteractionProgressData;

        _showingBrokenInteraction = gallonMessage.ShowingBrokenInteractionData;
        _brokenInteractionProgress = gallonMessage.BrokenInteractionProgressData;

        ElapsedWaitingTime = gallonMessage.ElapsedWaitingTimeData;
        ElapsedInteractionAnimationTime = gallonMessage.ElapsedInteractionAnimationTimeData;
        HasInteractionStarted = gallonMessage.HasInteractionStartedData;

        if (_showingFuellingInteraction)
        {
            UpdateInteractionFill(_fuellingInteractionProgress);
        }

        UpdateFuellingLevelTexture();

        // When the snapshot has neither bubble active, any bubble left on this client is closed
        // without a reward.
        if (!_showingFuellingInteraction && !_showingBrokenInteraction)
        {
            StopInteraction(false);
        }
    }

    /// <summary>
    /// Returns true only when this client is the master client and its destination scene is the
    /// requested one; in that case it also broadcasts the decision shard-wide.
    /// </summary>
    private bool ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene sceneToHandleRequest)
    {
        if (PhotonNetwork.isMasterClient && sceneToHandleRequest == ShardManager.Instance.DestinationScene)
        {
            bool boolReply = false;
            // A cached decision is reused, so repeated requests in one flow get the same answer.
            if (_gallonShouldBreakDecision == DecisionState.DecisionTaken)
            {
                boolReply = _shouldBreakValueThisFlow;
            }
            else
            {
                // A random draw against PercentageCarCanBreak: with 0.3, a draw of 0.25 breaks the
                // car and a draw of 0.4 does not.
                boolReply = UnityEngine.Random.Range(0f, 1f) < PercentageCarCanBreak;
                _shouldBreakValueThisFlow = boolReply;
                _gallonShouldBreakDecision = DecisionState.DecisionTaken;
            }

            var message = new RequestBoolDecisionReply
            {
                AirportDecision = AirportDecision.ShouldGallonBreak,
                BoolDecisionReply = boolReply
            };

            TORBENIADebug.LogFormat("I am the MC of {0} - send a reply back. Gallon Break: {1}.", sceneToHandleRequest, _shouldBreakValueThisFlow);
            CommManager.Instance.SendShardPublicMessage(message);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Picks the NPC for whichever interaction is showing; if neither is showing, no job is queued.
    /// </summary>
    private void GetNpcToFinishInteraction()
    {
        if (_showingFuellingInteraction)
        {
            AndyController.Instance.AddJob(AndyController.AndyInteraction.GallonFuelling);

            TORBENIADebug.LogFormat("[Gallon:g] Ask Andy to finish fueling interaction");
        }
        else if (_showingBrokenInteraction)
        {
            TillyController.Instance.AddJob(TillyController.TillyInteraction.FixGallon);

            TORBENIADebug.LogFormat("[Gallon:g] Ask Tilly to finish breakage interaction");
        }
    }

    #region Fueling Functions

    // Function called when Andy finishes his job (i.e decides to finish the interaction because he couldn;t get to the gallon in time)
    private void OnAndyFinishingActionCallback(AndyController.AndyInteraction andyInteraction)
    {
        // AndyController finishing the job ends fuelling without a reward; the call is ignored
        // once fuelling is already complete.
        if (andyInteraction == AndyController.AndyInteraction.GallonFuelling && _fuellingInteractionProgress < 1f)
        {
            TORBENIADebug.LogWarning("[Gallon:g] - Andy finished fuelling interaction for Gallon.");
            StopInteraction(false);
        }
    }


    /// <summary>
    /// TillyController finishing the repair is broadcast to other clients and also parsed here, so
    /// this client starts the same repair timer they do.
    /// </summary>
    private void OnTillyFinishActionCallback(TillyController.TillyInteraction tillyInteraction)
    {
        if (tillyInteraction == TillyController.TillyInteraction.FixGallon && _brokenInteractionProgress < 1f)
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction);
            ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction);

            TORBENIADebug.LogFormat("[Gallon:g] - Tilly finished {0}, -> Firing shard message for {0}.",
                MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction);
        }
    }

    /// <summary>
    /// On the first show with reset, this marks fuelling as showing and starts the NPC wait timer;
    /// with reset false only the bubble is restored.
    /// </summary>
    private void ShowFuellingInteraction(bool reset = true)
    {
        if (_fuellingInteractionProgress >= 1f) // If we've already completed starting an interaction
        {
            TORBENIADebug.Log("[Gallon:g] Attempted to show fuelling interaction after we're done.");
            return;
        }
        TORBENIADebug.LogFormat("[Gallon:g] Show fueling interaction, Resetting? : {0}", reset && !_showingFuellingInteraction);

        if (reset && !_showingFuellingInteraction)
        {
            _showingFuellingInteraction = true;
            _isWaitingForInteraction = true;
        }

        // The fill is set from current progress, so a restored or synced bubble shows the clicks
        // made earlier.
        ShowInteractionBubble(FuellingOHDLocalPosition, ShowFuelingOHDScene, MetaInteractionOHD.OHDType.MultiClick, FuellingInteractionImage, reset);

        if (_showingFuellingInteraction)
        {
            UpdateInteractionFill(_fuellingInteractionProgress);
        }
    }

    /// <summary>
    /// Sets FinishedFuellingInteraction, which UpdateGallonState reports to the airport flow as
    /// GallonReady.
    /// </summary>
    private void StopFillingFuel()
    {
        TORBENIADebug.Log("[Gallon:g] - Finished Fueling Interaction");
        MasterAudio.PlaySound3DAndForget(SoundNames.AA_Vehicles_Gallon_Refuel_End.ToString(), transform);

        UpdateGallonState(GallonState.FinishedFuellingInteraction);
    }

    /// <summary>
    /// shouldSendRPC is true for local clicks and false for clicks received by RPC, so each click
    /// is relayed only once.
    /// </summary>
    private void IncrementFuellingClick(bool shouldSendRPC)
    {
        if (_fuellingInteractionProgress >= 1f) return;
        // Example: 0.35 after seven clicks becomes 0.4 on the eighth.
        _fuellingInteractionProgress += 1f / TOTAL_INTERACTIONS_REQUIRED_TO_FUEL;
        TORBENIADebug.LogFormat("[Gallon:g] - Current fuelling progress is: {0} ", _fuellingInteractionProgress);
        UpdateFuellingLevelTexture();

        UpdateInteractionFill(_fuellingInteractionProgress);

        // The completing click broadcasts completion instead of sending an RPC; receivers handle
        // it in ParseMetaInteractionMessage.
        if (_fuellingInteractionProgress >= 1f)
        {
            StopInteraction(false); //stop showing OHD
            AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.GallonReady);

            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.GallonFuelingInteraction,
                _fuellingInteractionProgress);

            return;
        }

        if (shouldSendRPC)
        {
            PhotonViewInstance.RPC(FUELLING_INTERACTION_RPC, PhotonTargets.Others);
        }
    }

    /// <summary>
    /// Maps progress to one of four horizontal texture offsets: up to 0.3 gives 0.75, up to 0.6
    /// gives 0.5, below 1 gives 0.25, and 1 or more gives 0. For example, 0.45 gives 0.5.
    /// </summary>
    private void UpdateFuellingLevelTexture()
    {
        if (_fuellingInteractionProgress <= 0.3f)
        {
            GallonFuelLevelMaterial.SetTextureOffset(MATERIAL_OFFSET_PROPERTY, new Vector2(0.75f, 0));
        }
        else if (_fuellingInteractionProgress <= 0.6f)
        {
            GallonFuelLevelMaterial.SetTextureOffset(MATERIAL_OFFSET_PROPERTY, new Vector2(0.5f, 0));
        }
        else if (_fuellingInteractionProgress < 1f)
        {
            GallonFuelLevelMaterial.SetTextureOffset(MATERIAL_OFFSET_PROPERTY, new Vector2(0.25f, 0));
        }
        else
        {
            GallonFuelLevelMaterial.SetTextureOffset(MATERIAL_OFFSET_PROPERTY, new Vector2(0f, 0f));
        }
    }

    #endregion

    #region Break

    /// <summary>
    /// Turns the cached decision into a move: to the breaking spot when true, to the fuelling spot
    /// when false. It acts only while DecideShouldBreak is still set, so a decision arriving in any
    /// other state changes only the cached value.
    /// </summary>
    private void HandleGallonShouldBreak()
    {
        if (CurrentGallonState.HasFlag(GallonState.DecideShouldBreak))
        {
            UpdateGallonState(_shouldBreakValueThisFlow ? GallonState.GoToBreakingSpot : GallonState.GoToFuellingSpot);
        }

        TORBENIADebug.LogFormat("[Gallon:g] Handle Gallon should break: {0}. " +
            "New Gallon state is: {1}.", _shouldBreakValueThisFlow, CurrentGallonState);
    }

    /// <summary>
    /// On the first show with reset, this also plays the TillyController dialogue (a different clip
    /// when Tilly is not in the same room), starts the smoke and plays the RogerController broken
    /// clip.
    /// </summary>
    private void ShowBrokenInteraction(bool reset = true)
    {
        if (_brokenInteractionProgress >= 1f) // If we've already completed starting an interaction
        {
            TORBENIADebug.Log("[Gallon:g] Attemted to show broken interaction after we're done.");
            return;
        }

        TORBENIADebug.LogFormat("[Gallon:g] - Show broken interaction, Resetting? : {0}", reset && !_showingBrokenInteraction);

        if (reset && !_showingBrokenInteraction)
        {
            _showingBrokenInteraction = true;
            _isWaitingForInteraction = true;


            MasterAudio.PlaySound3DAndForget(TillyController.Instance.IsInSameRoom
                ? SoundNames.AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield.ToString()
                : SoundNames.AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield_AP.ToString()
            , transform);

            PlaySmokeVfx(true);

            RogerController.Instance.PlayClipSomethingIsBroken();
        }

        // Without a spare part, the bubble shows the part-missing image and cannot be clicked.
        if (PlayerDataManager.Instance.HasSparePart())
        {
            ShowInteractionBubble(BreakageOHDLocalPosition, ShowBreakingOHDScene, MetaInteractionOHD.OHDType.Repair, BreakingPartAvailableImage, reset);
        }
        else
        {
            ShowInteractionBubble(BreakageOHDLocalPosition, ShowBreakingOHDScene, MetaInteractionOHD.OHDType.Repair, BreakingPartNotAvailableImage, reset);
            MetaInteractionOHDInstance.SetInteractable(false);
        }
    }

    private void PlaySmokeVfx(bool state)
    {
        if (state)
        {
            SmokeParticleSystem.Play();
        }
        else
        {
            SmokeParticleSystem.Stop();
        }
    }

    /// <summary>
    /// Marks the local spare part item as used up and refreshes the spare part display.
    /// </summary>
    private void OnSuccessUsePart(ConsumeItemResult result)
    {
        var tillyPart = PlayerDataManager.Instance.GetInventoryItemById("Consumable_TillyPart");
        tillyPart.RemainingUses = 0;

        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState();
    }

    /// <summary>
    /// On failure only the display is refreshed; the repair already started in OnClick keeps
    /// running.
    /// </summary>
    private void OnFailUsePart(PlayFabError error)
    {
        TORBENIADebug.LogWarningFormat("GallonCar.OnFailUsePart - Failed to use part.");
        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState();
    }

    /// <summary>
    /// Handles the DecideShouldBreak state. The master client of the airfield decides at once;
    /// other clients reuse a cached decision or ask over the shard and wait for the reply or the
    /// timeout in Update.
    /// </summary>
    private void ShouldGallonBreak()
    {
        if (ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene.Airfield))
        {
            HandleGallonShouldBreak();
            return;
        }

        if (_gallonShouldBreakDecision == DecisionState.DecisionTaken)
        {
            HandleGallonShouldBreak();
        }
        else
        {
            TORBENIADebug.Log("[Gallon:g] Gallon state was none - so sending a request decision message.");

            // The waiting state is set before sending, so the five-second timeout in Update can
            // take over if no reply comes.
            _isWaitingForCommMessageReply = true;
            _gallonShouldBreakDecision = DecisionState.WaitingReply;

            var message = new RequestDecisionMessage
            {
                AirportDecision = AirportDecision.ShouldGallonBreak,
                SceneToReply = SceneConstants.Scene.Airfield
            };

            CommManager.Instance.SendShardPublicMessage(message);
        }
    }

    #endregion
    #endregion
}
