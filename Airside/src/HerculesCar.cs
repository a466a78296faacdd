using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Handles the state and behavior of the Hercules vehicle. Will sometimes be the first vehicle to interact with a plane.
/// </summary>
public class HerculesCar : MetaInteractionObject
{
    #region - Fields / Properties -

    /// <summary>
    /// Number of coins granted per click.
    /// </summary>
    private const int COINS_TO_ADD_PER_CLICK = 25;

    /// <summary>
    /// Number of airport points granted per click.
    /// </summary>
    private const int AIRPORT_POINTS_TO_ADD_PER_CLICK = 0;

    /// <summary>
    /// Towing movement speed.
    /// </summary>
    public float TowingSpeed;

    /// <summary>
    /// Normal movement speed.
    /// </summary>
    public float NormalSpeed;

    /// <summary>
    /// Tow in Sprite to show.
    /// </summary>
    public Sprite TowInImage;

    /// <summary>
    /// Tow out Sprite to show.
    /// </summary>
    public Sprite TowOutImage;

    /// <summary>
    /// Tow in local position of the ohd.
    /// </summary>
    public Vector3 TowInOHDLocalPosition;

    /// <summary>
    /// Tow out local position of the ohd.
    /// </summary>
    public Vector3 TowOutOHDLocalPosition;

    /// <summary>
    /// Scene to show tow out ohd in.
    /// </summary>
    public SceneConstants.Scene ShowTowOutOHDScene;

    /// <summary>
    /// Scene to show tow in ohd in.
    /// </summary>
    public SceneConstants.Scene ShowTowInOHDScene;

    /// <summary>
    /// Current Hercules state.
    /// </summary>
    public HerculesState CurrentHerculesState;

    /// <summary>
    /// Reference to coroutine for starting tow out.
    /// </summary>
    private Coroutine _towOutRoutine;

    /// <summary>
    /// This objects pivot point.
    /// </summary>
    public Pivot PivotPoint { get; private set; }

    /// <summary>
    /// Reference to the static instance.
    /// </summary>
    private static HerculesCar _instance;

    /// <summary>
    /// Static accessor.
    /// </summary>
    public static HerculesCar Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Flag that indicates if the TowIn interaction is currently providing value to main character.
    /// </summary>
    private bool _showingTowInInteraction;

    /// <summary>
    /// Flag that indicates if the TowOut interaction is currently providing value to main character.
    /// </summary>
    private bool _showingTowOutInteraction;

    /// <summary>
    /// Indicated the progress of tow in in (in sencods) on this shard.
    /// </summary>
    private float _towInInteractionProgress;

    /// <summary>
    /// Indicated the progress of tow in out (in sencods) on this shard.
    /// </summary>
    private float _towOutInteractionProgress;

    /// <summary>
    /// Flag that indicates that we are waiting for main character to intervene - keeps track for how long.
    /// </summary>
    private bool _isWaitingForInteraction;

    /// <summary>
    /// Whether the tow in interaction is showing.
    /// </summary>
    public bool IsTowinInteractionShowing
    {
        get { return _showingTowInInteraction; }
    }

    #endregion

    #region - Initialization -

    /// <summary>
    /// Called when instance registers/ loads.
    /// </summary>
    protected override void Awake()
    {
        // Base setup runs first so members used below, such as PhotonViewInstance, are ready
        // before this override touches them.
        base.Awake();

        // Store Instance.
        _instance = this;

        // Don't destroy on load.
        DontDestroyOnLoad(gameObject);

        // Get Pivot point.
        PivotPoint = GetComponentInChildren<Pivot>();

        // Set packet compensation viewID.
        PhotonViewInstance.viewID = 501;
    }

    /// <summary>
    /// Called when Enabled.
    /// </summary>
    protected override void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handler count at one per
        // enable cycle, so Andy's finish event is never handled twice.
        base.OnEnable();

        // Listen to Andy job finishing events.
        AndyController.OnAndyFinishingAction += OnAndyFinishingActionCallback;
    }

    /// <summary>
    /// Called on first frame.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        // Set Speed to normal speed.
        NavMeshAgentInstance.speed = NormalSpeed;
    }

    #endregion

    #region - Update -

    /// <summary>
    /// Called on update.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Update countdown.
        if (_isWaitingForInteraction)
        {
            // The skip countdown runs only while a prompt is shown and nobody has clicked yet; any
            // click or shard message clears the flag and stops it.
            ElapsedWaitingTime += Time.deltaTime;

            // Have Andy do interaction.
            if (ElapsedWaitingTime > MaxTimeToWaitUntilInteractionIsSkipped)
            {
                // The flag is cleared before asking Andy, so the job is queued once and not again
                // on every later frame.
                _isWaitingForInteraction = false;
                GetAndyToFinishInteraction();
            }
        }

        // Check if we are allowed to interact.
        if (!HasInteractionStarted) { return; }

        // Count down interaction - allow interaction here.
        ElapsedInteractionAnimationTime += Time.deltaTime;

        // Wait until we have been able to interact for long enough.
        if (ElapsedInteractionAnimationTime > TimeToAllowInteraction)
        {
            // StopInteraction clears HasInteractionStarted, so it runs once per interaction. Coins
            // are granted only if this client clicked, not when the step was finished by another
            // player or by Andy.
            StopInteraction(InteractionWasClicked, AIRPORT_POINTS_TO_ADD_PER_CLICK, COINS_TO_ADD_PER_CLICK);
        }

        // Update fill.
        UpdateInteractionFill(Mathf.Lerp(0, 1, ElapsedInteractionAnimationTime / TimeToAllowInteraction));
    }

    /// <summary>
    /// Called when disabled.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        // Dispose from Andy job finishing events.
        AndyController.OnAndyFinishingAction -= OnAndyFinishingActionCallback;
    }

    #endregion

    #region - State -

    /// <summary>
    /// Called by external scripts to set the hercules state.
    /// </summary>
    public void UpdateHerculesState(HerculesState stateToUpdate)
    {
        // The state is stored before dispatching, so the handlers and any serialization see the
        // new value. States without a handler are kept but only logged.
        CurrentHerculesState = stateToUpdate;

        switch (CurrentHerculesState)
        {
            case HerculesState.ShowTowInInteraction:
                ShowTowInInteraction();
                break;
            case HerculesState.FinishedTowingIn:
                OnFinishedTowingIn();
                break;
            case HerculesState.ShowTowOutInteraction:
                ShowTowOutInteraction();
                break;
            case HerculesState.FinishedTowingOut:
                OnFinishedTowingOut();
                break;
            default:
                TORBENIADebug.LogWarningFormat("Hercules is not handling state update: {0}.", CurrentHerculesState);
                break;
        }
    }

    #endregion

    #region - Message Handling -

    /// <summary>
    /// Public message received.
    /// </summary>
    protected override void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        base.OnPublicMessageReceived(channel, sender, bytes);

        // Check message type.
        RequestLandingFlowStateMessage requestDialogueMessage =
            CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);

        // Send state back if requesting.
        if (requestDialogueMessage != null && PhotonNetwork.isMasterClient && !IsWaitingForAirportFlowReply)
        {
            // Send state.
            CommManager.Instance.SendPrivateMessage<HerculesStateMessage>(sender, SerializeHercules());
            TORBENIADebug.Log("[Hercules:y] - TODO: I am the MC - I should send Hercules info.");
        }

        // Check if we received a message regarding interaction start.
        MetaInteractionMessage metaInteractionMessage = CommUtil.DeserializeMessage<MetaInteractionMessage>(bytes);
        // A single payload is tested against both message types, so one public message may trigger
        // both branches.
        if (metaInteractionMessage != null)
        {
            // Do interaction started logic here.
            ParseMetaInteractionMessage(metaInteractionMessage.MetaInteraction);
        }
    }

    /// <summary>
    /// Handle shard wide interaction events (OHD clicked).
    /// </summary>
    /// <param name="metaInteraction"></param>
    protected override void ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction metaInteraction)
    {
        base.ParseMetaInteractionMessage(metaInteraction);

        // Begin timer.
        if (metaInteraction == MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction ||
            metaInteraction == MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction)
        {
            // Check if someone already started interaction.
            if (HasInteractionStarted)
            {
                TORBENIADebug.LogWarning("[Hercules:y] - Received message - Interaction already started.");
                return;
            }

            // Start countdown for correct interaction typel
            if (metaInteraction == MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction)
            {
                TORBENIADebug.LogWarning("[Hercules:y] - Received message - Someone started tow in timer...");

                // Check that we aren't already done.
                if (!(_towInInteractionProgress >= 1))
                {
                    ShowTowInInteraction();
                    HasInteractionStarted = true;
                    // A click elsewhere on the shard counts as an intervention, so the local skip
                    // countdown that would call Andy stops.
                    _isWaitingForInteraction = false;
                    return;
                }
                else
                {
                    TORBENIADebug.LogWarning("[Hercules:y] - Ignoring Message, I'm already done.");
                }

            }
            else if (metaInteraction == MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction)
            {
                TORBENIADebug.LogWarning("[Hercules:y] - Received message - Someone started tow out timer...");

                // Check that we aren't already done.
                if (!(_towOutInteractionProgress >= 1))
                {
                    ShowTowOutInteraction();
                    HasInteractionStarted = true;
                    _isWaitingForInteraction = false;
                    return;
                }
                else
                {
                    TORBENIADebug.LogWarning("[Hercules:y] - Ignoring Message, I'm already done.");
                }
            }
        }
    }

    /// <summary>
    /// Private message received.
    /// </summary>
    protected override void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
        base.OnPrivateMessageReceived(channel, bytes);

        // Check message type.
        HerculesStateMessage receivedHerculesStateMessage = CommUtil.DeserializeMessage<HerculesStateMessage>(bytes);

        // Replies are only stored while a state request is outstanding. A newer reply from the
        // same sender overwrites the older one.
        if (receivedHerculesStateMessage != null && IsWaitingForAirportFlowReply)
        {
            // Add to received states.
            if (ReceivedStates.ContainsKey(channel))
            {
                ReceivedStates[channel] = bytes;
            }
            else
            {
                ReceivedStates.Add(channel, bytes);
            }

            // Check if got reply.
            CheckIfStateReceived();
        }
    }

    /// <summary>
    /// Check if we have recieved a state from the master client - RPC style.
    /// </summary>
    protected override void CheckIfStateReceived()
    {
        base.CheckIfStateReceived();

        // Only the reply from the chosen client, AcceptingRepliesBy, is applied. Replies from
        // others stay buffered until that one arrives, and then they are all discarded.
        if (ReceivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
        {
            // Stop waiting - deserialize state.
            IsWaitingForAirportFlowReply = false;
            DeserializeHerculesState(ReceivedStates[AirportManager.Instance.AcceptingRepliesBy]);
            ReceivedStates.Clear();
        }
    }

    /// <summary>
    /// Called when room has been activated.
    /// </summary>
    protected override void OnRoomActivated()
    {
        // Call base logic first.
        base.OnRoomActivated();

        // Reshow handlers.
        if (CurrentHerculesState == HerculesState.ShowTowInInteraction)
        {
            // The prompt is shown again without reset, so the flags and the skip countdown keep
            // their current values when the room reactivates.
            ShowTowInInteraction(false);
        }
        else if (CurrentHerculesState == HerculesState.ShowTowOutInteraction)
        {
            ShowTowOutInteraction(false);
        }
    }

    /// <summary>
    /// Reset all properties that are related to plane landing(s).
    /// </summary>
    protected override void ResetDataBetweenPlaneLandings()
    {
        base.ResetDataBetweenPlaneLandings();

        TORBENIADebug.LogFormat("[Hercules:y] - Reset data before plane lands.");

        _towInInteractionProgress = 0f;
        _towOutInteractionProgress = 0f;
        _isWaitingForInteraction = false;
        // The tow in image is hidden together with its flag, so it never stays on screen into the
        // next landing.
        _showingTowInInteraction = false;

        // Hide image.
        if (HerculesBinocVisualInteraction.Instance != null)
        {
            HerculesBinocVisualInteraction.Instance.UpdateImageState(false);
        }

        _showingTowOutInteraction = false;

        // Reset state.
        CurrentHerculesState = HerculesState.None;
    }

    /// <summary>
    /// Handle what we do when click interaction have been stopped.
    /// </summary>
    protected override void StopInteraction(bool grantCoints, int airportPointsToGrant = 0, int coinsToGrant = 0)
    {
        TORBENIADebug.LogFormat("[Hercules:y] -StopInteraction() - Grant Coins - {0} APs: {1}. " +
                           "Coins: {2}. Current hercules state is: {3}", grantCoints, airportPointsToGrant, coinsToGrant, CurrentHerculesState);

        // The flag is cleared before base logic and the follow-ups run, so Update does not call
        // this again on the next frame.
        HasInteractionStarted = false;

        // Base logic.
        base.StopInteraction(grantCoints, airportPointsToGrant, coinsToGrant);

        // Default behaviors.
        if (_showingTowInInteraction)
        {
            // Progress is set to 1 so later start messages, Andy callbacks and show calls treat
            // this step as finished.
            _towInInteractionProgress = 1f;
            _showingTowInInteraction = false;

            // Hide image.
            if (HerculesBinocVisualInteraction.Instance != null)
            {
                HerculesBinocVisualInteraction.Instance.UpdateImageState(false);
            }

            StartTowIn();
        }

        if (_showingTowOutInteraction)
        {
            _towOutInteractionProgress = 1f;
            _showingTowOutInteraction = false;

            // Create coroutine only if the current one is null.
            if (_towOutRoutine == null)
            {
                _towOutRoutine = StartCoroutine(StartPlaneTowOut());
            }
        }
    }

    /// <summary>
    /// Called when click bubble was clicked.
    /// </summary>
    protected override void OnClick()
    {
        base.OnClick();

        TORBENIADebug.Log("[Hercules:y] Clicked OHD - Disable button + start timer.");
        MetaInteractionOHDInstance.SetInteractable(false);

        // Keep track of the fact that interaction has been clicked.
        InteractionWasClicked = true;

        // Start timer if appropriate.
        if (!HasInteractionStarted)
        {
            MetaInteractionsManager.MetaInteraction interactionType = MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction;

            // Differentiate between tow in and tow out.
            if (_showingTowInInteraction)
            {
                interactionType = MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction;
            }
            else if (_showingTowOutInteraction)
            {
                interactionType = MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction;
            }

            TORBENIADebug.LogWarningFormat("[Hercules:y] - Firing shard message for {0}.", interactionType);

            // Start timer state.
            BroadcastShardWideMetaInteractionEvent(interactionType);
            HasInteractionStarted = true;
            ElapsedInteractionAnimationTime = 0;
            _isWaitingForInteraction = false;
        }
    }

    #endregion

    #region - Private Methods -

    /// <summary>
    /// Serializes the current Hercules state - to send over RPC.
    /// </summary>
    private HerculesStateMessage SerializeHercules()
    {
        // This captures everything a joining client needs to resume mid-flow: position, path
        // point, timers, interaction flags and FSM state.
        HerculesStateMessage returnMessage = new HerculesStateMessage
        {
            PositionData = transform.position,
            RotationData = transform.rotation,

            SWSCurrentPoint = BezierMoveInstance.currentPoint,

            ElapsedWaitingTimeData = ElapsedWaitingTime,
            HasInteractionStartedData = HasInteractionStarted,

            IsWaitingForInteractionData = _isWaitingForInteraction,
            ShowingTowInInteractionData = _showingTowInInteraction,
            ShowingTowOutInteractionData = _showingTowOutInteraction,
            TowInInteractionProgressData = _towInInteractionProgress,
            TowOutInteractionProgressData = _towOutInteractionProgress,
            ElapsedInteractionAnimationTimeData = ElapsedInteractionAnimationTime,
            HerculesStateData = CurrentHerculesState,
            FsmActiveStateNameData = FsmStateMachine.ActiveStateName,
            CurrentHerculesSpeed = NavMeshAgentInstance.speed,
        };

        return returnMessage;
    }

    /// <summary>
    /// Deserialize Hercules state.
    /// </summary>
    /// <param name="messageBytes"></param>
    private void DeserializeHerculesState(byte[] messageBytes)
    {
        HerculesStateMessage receivedMessage = new HerculesStateMessage(messageBytes);

        TORBENIADebug.LogWarningFormat("[Hercules:y] Received state RPC. {0}.", receivedMessage);
        LastStateReceived = receivedMessage.ToString();

        // Hercules Nav Mesh Agent - Important!.
        NavMeshAgentInstance.Warp(receivedMessage.PositionData);
        transform.rotation = receivedMessage.RotationData;

        // Current State.
        FSMActiveStateName = receivedMessage.FsmActiveStateNameData;
        UpdateFsmState(receivedMessage.FsmActiveStateNameData);
        // This runs before the flags below are restored, so the show handlers it calls see this
        // client's old flags. The received values then overwrite them.
        UpdateHerculesState(receivedMessage.HerculesStateData);

        // Current bezier point.
        BezierMoveInstance.currentPoint = receivedMessage.SWSCurrentPoint;

        // Timer and interaction state.
        ElapsedWaitingTime = receivedMessage.ElapsedWaitingTimeData;
        HasInteractionStarted = receivedMessage.HasInteractionStartedData;

        // Interactions.
        _isWaitingForInteraction = receivedMessage.IsWaitingForInteractionData;

        _showingTowInInteraction = receivedMessage.ShowingTowInInteractionData;
        _showingTowOutInteraction = receivedMessage.ShowingTowOutInteractionData;
        _towInInteractionProgress = receivedMessage.TowInInteractionProgressData;
        _towOutInteractionProgress = receivedMessage.TowOutInteractionProgressData;

        ElapsedInteractionAnimationTime = receivedMessage.ElapsedInteractionAnimationTimeData;

        NavMeshAgentInstance.speed = receivedMessage.CurrentHerculesSpeed;

        // Set to last clickable point.
        if (!_showingTowInInteraction && !_showingTowOutInteraction)
        {
            StopInteraction(false);
        }
    }

    /// <summary>
    /// Listen to Andy finishing action events.
    /// </summary>
    /// <param name="andyInteraction"></param>
    private void OnAndyFinishingActionCallback(AndyController.AndyInteraction andyInteraction)
    {
        // Fire interaction complete message.
        if (andyInteraction == AndyController.AndyInteraction.HerculesTowIn
            && !(_towInInteractionProgress >= 1))
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction);
            ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction);
            TORBENIADebug.LogFormat("[Hercules:y] - Andy finished {0}, -> " +
                               "Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction);
        }

        // Fire interaction complete message.
        if (andyInteraction == AndyController.AndyInteraction.HerculesTowOut
            && !(_towOutInteractionProgress >= 1))
        {
            BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction);
            ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction);
            TORBENIADebug.LogFormat("[Hercules:y] - Andy finished {0}, -> " +
                               "Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction);
        }
    }

    /// <summary>
    /// Show tow in interaction.
    /// </summary>
    private void ShowTowInInteraction(bool reset = true)
    {
        // Don't show if we are done.
        if (_towInInteractionProgress >= 1)
        {
            TORBENIADebug.Log("[Hercules:y] Attemted to show tow in interaction after we're done.");
            return;
        }

        TORBENIADebug.LogFormat("[Hercules:y] - Show tow in interaction, resetting? - {0}", reset && !_showingTowInInteraction);

        // Check if we should wait for Interaction.
        if (reset && !_showingTowInInteraction)
        {
            _showingTowInInteraction = true;
            _isWaitingForInteraction = true;

            // Show image.
            if (HerculesBinocVisualInteraction.Instance != null)
            {
                HerculesBinocVisualInteraction.Instance.UpdateImageState(true);
            }
        }

        // Show OHD.
        ShowInteractionBubble(TowInOHDLocalPosition, ShowTowInOHDScene,
            MetaInteractionOHD.OHDType.SingleClick, TowInImage, reset);
    }

    /// <summary>
    /// Show tow out interaction.
    /// </summary>
    private void ShowTowOutInteraction(bool reset = true)
    {
        // Don't show if we are done.
        if (_towOutInteractionProgress >= 1)
        {
            TORBENIADebug.Log("[Hercules:y] Attemted to show tow out interaction after we're done.");
            return;
        }

        TORBENIADebug.LogFormat("[Hercules:y] - Show tow out interaction, resetting? - {0}", reset && !_showingTowOutInteraction);

        // Check if we should wait for Interaction.
        if (reset && !_showingTowOutInteraction)
        {
            _showingTowOutInteraction = true;
            _isWaitingForInteraction = true;
        }

        // Show OHD.
        ShowInteractionBubble(TowOutOHDLocalPosition, ShowTowOutOHDScene,
            MetaInteractionOHD.OHDType.SingleClick, TowOutImage, reset);
    }

    /// <summary>
    /// Get Andy to do current interaction.
    /// </summary>
    private void GetAndyToFinishInteraction()
    {
        if (_showingTowInInteraction)
        {
            AndyController.Instance.AddJob(AndyController.AndyInteraction.HerculesTowIn);
            TORBENIADebug.LogFormat("[Hercules:y] Ask Andy to finish tow in interaction");
        }
        else if (_showingTowOutInteraction)
        {
            AndyController.Instance.AddJob(AndyController.AndyInteraction.HerculesTowOut);
            TORBENIADebug.LogFormat("[Hercules:y] Ask Andy to finish tow out interaction");
        }
    }

    /// <summary>
    /// Start tow in to the airfield.
    /// </summary>
    private void StartTowIn()
    {
        TORBENIADebug.Log("[Hercules:y] - Starting tow in");

        // Adjust speed.
        NavMeshAgentInstance.speed = TowingSpeed;

        // Update State
        CurrentHerculesState = HerculesState.GoToAirfield;

        // Start Plane Following.
        AirportManager.Instance.CurrentActivePlane.StartFollowing(true);
        AirportManager.Instance.CurrentActivePlane.PlayEngineIdleClip();
    }

    /// <summary>
    /// Start plane push back.
    /// </summary>
    private System.Collections.IEnumerator StartPlaneTowOut()
    {
        TORBENIADebug.Log("[Hercules:y] - Starting tow out");

        // Play roger.
        RogerController.Instance.PlayRandomClipWhenPlaneIsReadyForTakeoff();

        // These two waits add up to about 17 s before the plane follows. The state is set at the
        // end, so a sync during this window still reports the earlier state.
        yield return new WaitForSeconds(2f);

        AirportManager.Instance.CurrentActivePlane.PlayStartEngineClip();

        // Wait for roger to finish.
        yield return new WaitForSeconds(15f);

        // Update State
        CurrentHerculesState = HerculesState.StartTaxiOut;

        // Start Plane Following.
        AirportManager.Instance.CurrentActivePlane.StartFollowing(true);
        AirportManager.Instance.CurrentActivePlane.PlayEngineIdleClip();

        // The field is cleared when the coroutine ends, so the next tow out can start a new one.
        _towOutRoutine = null;
    }

    /// <summary>
    /// Do all logic needed when tow in is done..
    /// </summary>
    private void OnFinishedTowingIn()
    {
        TORBENIADebug.Log("[Hercules:y] - Finished tow in");

        // The plane stops following before its state changes to unloading, so it does not keep
        // trailing the vehicle once the new state is set.
        AirportManager.Instance.CurrentActivePlane.StopFollowing(true);
        AirportManager.Instance.UpdateActivePlaneState(PlaneState.OnAirfieldUnloading);

        AirportManager.Instance.CurrentActivePlane.PlayShutDownEngineClip();
    }

    /// <summary>
    /// Do all logic needed when tow out is done.
    /// </summary>
    private void OnFinishedTowingOut()
    {
        TORBENIADebug.Log("[Hercules:y] - Finished tow out");

        // Plane stops following (root motion off) and stays where the tow left it for takeoff.
        AirportManager.Instance.CurrentActivePlane.StartFollowing(false);
        AirportManager.Instance.UpdateActivePlaneState(PlaneState.ReadyForTakeoff);

        AirportManager.Instance.CurrentActivePlane.StopEngineIdleClip();

        // Reset speed.
        NavMeshAgentInstance.speed = NormalSpeed;
    }

    #endregion
}
