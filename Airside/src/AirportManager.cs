/*
 * Runs a networked airport loop in which planes land and take off one after another, and keeps
 * that loop in step across clients in a shard. On connecting, it spawns the planes and vehicles
 * once and then either starts a short forced countdown for a new or reset shard, or asks the shard
 * for its state. The master client answers with a snapshot that the asker applies. A countdown
 * coroutine launches the next plane once the wait is over and the vehicles are free. A watchdog in
 * Update broadcasts a reset when a flow runs too long.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene singleton. Awake stores the instance, and the static Instance getter returns it for the
/// other components.
/// </summary>
public class AirportManager : Photon.PunBehaviour
{
    #region Events

        public delegate void OpenGateAction( Vehicle vehicleGate );
        public event OpenGateAction OnOpenGateAction;
        public delegate void PlaneLanding();
        public event PlaneLanding OnPlaneLanding;
        public event Action<bool> OnRequestLandingFlowStateMessageStateChange;
        public event Action OnAirportFlowMessageReceived;

    #endregion

    #region Constants

        /// <summary>
        /// Number of state requests GetState sends before this client stops waiting and keeps its
        /// own state.
        /// </summary>
        private const int MAX_ATTEMPTS_TO_SYNC = 3;

    #endregion

    #region Properties

    public List<Plane> Planes { get; private set; }
    [Tooltip( "This should be at least, the time taken between plane landing and taking off with no one doing the interactions and all vehicles breaking down." )]
    public float DefaultTimeBetweenPlaneLandingsInSeconds = 300f;// This should be at least, the time taken between plane landing and taking off with no one doing the interactions and all vehicles breaking down.
    public Plane[] PlanePrefabs;
    public FrankCar FrankCarPrefab;
    public TrunkCar TrunkCarPrefab;
    public String LastStateReceived;
    public AndyController AndyPrefab;
    public RogerController RogerPrefab;
    public StellaCar StellaCarPrefab;
    public GallonCar GallonCarPrefab;
    public TillyController TillyPrefab;
    public HerculesCar HerculesCarPrefab;
    public LiftyShiftySwityCars LiftyShiftySwityCarsPrefab;
    
    public int CurrentActivePlaneSkin { get { return _currentActivePlaneSkin; } }
    
    public int CurrentActivePlaneIndex { get { return _currentActivePlaneIndex; } }
    
    /// <summary>
    /// Throws until SpawnMetaObjects has filled Planes, and relies on _currentActivePlaneIndex
    /// staying within Planes.Count.
    /// </summary>
    public Plane CurrentActivePlane { get { return Planes[_currentActivePlaneIndex]; } }

    public Camera MetaInteractionActiveCamera { get; private set; }

    /// <summary>
    /// Treated as a set of flags: UpdateAirportFlowState adds flags with |=, and only None clears
    /// them.
    /// </summary>
    public AirportFlowState AirportFlowStateInstance = AirportFlowState.None;

    /// <summary>
    /// Channel of the last accepted state reply. AskForFlowInformation clears it before each
    /// request.
    /// </summary>
    public string AcceptingRepliesBy  { get; private set; }
    
    /// <summary>
    /// Truncated toward zero, so 0.9 seconds left reads as 0.
    /// </summary>
    public int TimeToNextLanding { get { return ( int )_timeToNextLanding; } }

    /// <summary>
    /// Seconds until the Update watchdog fires. With the default 300 seconds, Start raises the
    /// limit from 1750 to 2050.
    /// </summary>
    public int FakeNextLanding { get { return ( int )( _maxAirportFlowDuration - _currentFlowDuration ); } }

    /// <summary>
    /// Time since the current plane began landing. LaunchPlaneNow and the watchdog set it back to
    /// zero, and it is copied to and from AirportStateMessage.
    /// </summary>
    private float _currentFlowDuration;
    
    /// <summary>
    /// Can be -1 after a new shard, so that the next GetNextPlaneSettings call steps it to skin 0.
    /// </summary>
    private int _currentActivePlaneSkin;
    
    private int _currentActivePlaneIndex;
    
    public UnityEngine.Coroutine _gettingStateCoroutineReference { get; private set; }
    
    public UnityEngine.Coroutine _airportFlowCoroutineReference { get; private set; }

    /// <summary>
    /// Base watchdog limit in seconds. Start adds DefaultTimeBetweenPlaneLandingsInSeconds to it.
    /// </summary>
    private int _maxAirportFlowDuration = 1750;
    
    private bool _isInit = false;
    
    /// <summary>
    /// Set by the ShardManager event and used up by the next ConnectedToChannels change.
    /// </summary>
    private bool _isNewShard = false;
    
    /// <summary>
    /// Requests sent in the current GetState run. GetState sets it back to 0 before asking.
    /// </summary>
    private int _attemptedToSync = 0;
    
    /// <summary>
    /// Countdown that LaunchNextPlane lowers each frame and that is shared through the state
    /// messages.
    /// </summary>
    public float _timeToNextLanding;
    
    /// <summary>
    /// True while GetState waits for a state reply. Only
    /// HandleOnRequestLandingFlowStateMessageStarted and OnPrivateMessageReceived change it.
    /// </summary>
    public bool _isWaitingForAirportFlowReply = false;
    
    /// <summary>
    /// Set by RestartFlow and read on the next connection, which may force a launch if the shard
    /// looks empty.
    /// </summary>
    private bool _hasForcedReset = false;
    
    private PhotonView _photonViewInstance;
    
    private static AirportManager _instance;
    
    #endregion

    #region Public

    public static AirportManager Instance { get { return _instance; } }
    
    #endregion

    #region MonoBehaviours

    void Awake()
    {
        _instance = this;
        _photonViewInstance = GetComponent<PhotonView>();
        // Fixed in code, so every client running this code gives this view the same ID.
        _photonViewInstance.viewID = 492;// This is a magic number because lets be honest, what else are we really going to have hardcoded in here?
    }
    
    void Start()
    {
        ApplicationManager.Instance.OnConnectionStateChanged += OnConnectionStateChanged;
        ShardManager.OnCreatedNewShard += OnCreatedNewShard;
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived += OnPrivateMessageReceived;
        OnRequestLandingFlowStateMessageStateChange += HandleOnRequestLandingFlowStateMessageStarted;

        // Runs once per component. For example, with the default 300 seconds, 1750 + 300 = 2050.
        _maxAirportFlowDuration += (int)DefaultTimeBetweenPlaneLandingsInSeconds;
    }

    void OnDestroy()
    {
        ApplicationManager.Instance.OnConnectionStateChanged -= OnConnectionStateChanged;
        ShardManager.OnCreatedNewShard -= OnCreatedNewShard;
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived -= OnPrivateMessageReceived;
        OnRequestLandingFlowStateMessageStateChange -= HandleOnRequestLandingFlowStateMessageStarted;
    }

    void Update()
    {
        _currentFlowDuration += Time.deltaTime;
        // The int cast truncates toward zero, so the reset fires only after about 2051 seconds
        // with the defaults. Setting the duration to zero first stops it firing again on the next
        // frame.
        if ( FakeNextLanding < 0 )
        {
            _currentFlowDuration = 0;
            CallResetLandingFlowNetworked();
        }
    }

    #endregion
    
    #region Public API

    /// <summary>
    /// Null clears the camera. In that case each bubble's UpdateCameraFacing falls back to
    /// Camera.main.
    /// </summary>
    public void SetBinocularsCamera( Camera binocularsCamera = null )
    {
        MetaInteractionActiveCamera = binocularsCamera;
        
        MetaInteractionOHD[] metaInteractionOHDs = GetComponentsInChildren<MetaInteractionOHD>();
        for ( int i = 0; i < metaInteractionOHDs.Length; ++i )
        {
            metaInteractionOHDs[i].UpdateOhdFacingCamera();
        }
    }
    
    /// <summary>
    /// None ends the flow: the countdown coroutine restarts from the default wait and the takeoff
    /// clip plays. Any other value is merged into the current flags.
    /// </summary>
    public void UpdateAirportFlowState( AirportFlowState readyInteraction )
    {
        if ( readyInteraction == AirportFlowState.None )
        {
            AirportFlowStateInstance = AirportFlowState.None;
            _timeToNextLanding = DefaultTimeBetweenPlaneLandingsInSeconds;

            if ( _airportFlowCoroutineReference != null )
            {
                StopCoroutine( _airportFlowCoroutineReference );
            }
            
            TORBENIADebug.LogFormat("Current flow took : {0}", _currentFlowDuration);
            _airportFlowCoroutineReference = StartCoroutine( LaunchNextPlane( ));
            RogerController.Instance.PlayRandomClipAfterTakeoff();

        }
        else
        {
            AirportFlowStateInstance |= readyInteraction;
        }
    }
    
    public void UpdateActivePlaneState( PlaneState planeState )
    {
        Planes[_currentActivePlaneIndex].CurrentPlaneState = planeState;
    }
    
    public void FireOpenGateEvent( Vehicle vehicleGate )
    {
        if ( OnOpenGateAction != null )
        {
            OnOpenGateAction.Invoke( vehicleGate );
        }
    }

    #endregion

    #region Network Communications
    
    /// <summary>
    /// The same bytes are decoded as both message types, and each type that decodes is handled.
    /// Only the master client answers state requests, and only when it is not waiting for a reply
    /// itself, so a syncing client never hands out its own unsynced state.
    /// </summary>
    void OnPublicMessageReceived( string channel, string sender, byte[] bytes )
    {
        RequestLandingFlowStateMessage requestAirportFlowMessage = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>( bytes );
        if (( requestAirportFlowMessage != null ) && PhotonNetwork.isMasterClient && !_isWaitingForAirportFlowReply )
        {
            CommManager.Instance.SendPrivateMessage<AirportStateMessage>( sender, SerializeAirportManager( ));
            TORBENIADebug.Log( "[AirportManager:b] - I am the MC - Sending Airport Manager info." );
        }

        ResetLandingFlowMessage resetLandingFlowMessage = CommUtil.DeserializeMessage<ResetLandingFlowMessage>( bytes );
        if ( resetLandingFlowMessage != null )
        {
            TORBENIADebug.Log( "[AirportManager:b] - Resetting Landing Flow." );
            ResetLandingFlow();
        }

    }
    
    /// <summary>
    /// Only the first state reply that arrives while waiting is applied. Clearing the flag makes
    /// later replies to the same request be ignored.
    /// </summary>
    void OnPrivateMessageReceived( string channel, byte[] bytes )
    {
        var message = CommUtil.DeserializeMessage<AirportStateMessage>( bytes );

        if ( ( message != null ) && _isWaitingForAirportFlowReply )
        {
            _isWaitingForAirportFlowReply = false;

            AcceptingRepliesBy = channel;
            DeserializeAirportState( bytes );
            
            if ( OnAirportFlowMessageReceived != null )
            {
                OnAirportFlowMessageReceived();
            }
        }
    }

    /// <summary>
    /// Holds the same five values that DeserializeAirportState reads back.
    /// </summary>
    private AirportStateMessage SerializeAirportManager()
    {
        return new AirportStateMessage 
        { AirportFlowStateData = AirportFlowStateInstance,
          TimeRemaningToNextLaunch = _timeToNextLanding,
          CurrentActivePlaneIndex = _currentActivePlaneIndex,
          CurrentActivePlaneSkin = _currentActivePlaneSkin,
          CurrentFlowDuration = _currentFlowDuration};
    }
    #endregion

    #region Private Coroutines

    /// <summary>
    /// Creates one plane per prefab plus one of each vehicle and character, all parented under this
    /// object. Planes start hidden. Callers guard it with _isInit so that it runs only once.
    /// </summary>
    private void SpawnMetaObjects()
    {
        Planes = new List<Plane>();
        for ( int i = 0; i < PlanePrefabs.Length; ++i )
        {
            Plane plane = Instantiate( PlanePrefabs[i] );
            plane.transform.parent = gameObject.transform;
            Planes.Add( plane );
            plane.ShowPlane( false );
        }

        AndyController andyInstance = Instantiate(AndyPrefab);
        RogerController rogerInstance = Instantiate(RogerPrefab);
        TillyController tillyInstance = Instantiate(TillyPrefab);
        FrankCar frankInstance = Instantiate(FrankCarPrefab);
        TrunkCar trunkInstance = Instantiate(TrunkCarPrefab);
        StellaCar stellaInstance = Instantiate(StellaCarPrefab);
        GallonCar gallonInstance = Instantiate(GallonCarPrefab);
        HerculesCar herculesCarInstance = Instantiate(HerculesCarPrefab);
        LiftyShiftySwityCars lssInstance = Instantiate(LiftyShiftySwityCarsPrefab);
        andyInstance.transform.parent = gameObject.transform;
        rogerInstance.transform.parent = gameObject.transform;
        tillyInstance.transform.parent = gameObject.transform;
        frankInstance.transform.parent = gameObject.transform;
        trunkInstance.transform.parent = gameObject.transform;
        stellaInstance.transform.parent = gameObject.transform;
        gallonInstance.transform.parent = gameObject.transform;
        herculesCarInstance.transform.parent  = gameObject.transform;
        lssInstance.transform.parent = gameObject.transform;
    }
    
    /// <summary>
    /// Polls every 0.2 seconds until the client is in a room and connected, then asks the shard for
    /// its state.
    /// </summary>
    IEnumerator GetState()
    {
        while ( !PhotonNetwork.inRoom || !CommManager.Instance.IsConnected )
        {
            yield return new WaitForSeconds( 0.2f );
        }
        
        _attemptedToSync = 0;

        // Through HandleOnRequestLandingFlowStateMessageStarted this sets
        // _isWaitingForAirportFlowReply, and it must happen before asking so a reply is not
        // dropped.
        if ( OnRequestLandingFlowStateMessageStateChange != null )
        {
            OnRequestLandingFlowStateMessageStateChange.Invoke( true );
        }
        
        AskForFlowInformation();

        float timer = 0;
        // Asks again about every 10 seconds. Requests go out at about 0, 10 and 20 seconds. At
        // about 30 seconds the fourth call hits MAX_ATTEMPTS_TO_SYNC and raises the event with
        // false, which ends this loop.
        while ( _isWaitingForAirportFlowReply )
        {
            if ( timer < 10f )
            {
                timer += Time.deltaTime;
            }
            else
            {
                timer = 0;
                AskForFlowInformation();
            }
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();
        
        // Clearing the reference lets OnConnectionStateChanged start a new GetState later.
        _gettingStateCoroutineReference = null;
    }

    /// <summary>
    /// Broadcasts the reset to the shard, then applies it locally.
    /// </summary>
    public void CallResetLandingFlowNetworked()
    {
        CommManager.Instance.SendShardPublicMessage<ResetLandingFlowMessage>(new ResetLandingFlowMessage());
        ResetLandingFlow();
    }

    /// <summary>
    /// Clears the flow flags, resets every plane and the Tilly and Andy NPCs, and fires
    /// OnPlaneLanding so listeners refresh. It also marks a forced reset for the next connection.
    /// </summary>
    public void RestartFlow()
    {
        TORBENIADebug.Log("Restarting");
        AirportFlowStateInstance = AirportFlowState.None;
        if ( _airportFlowCoroutineReference != null )
        {
            StopCoroutine( _airportFlowCoroutineReference );
        }
        _hasForcedReset = true;
        
        foreach ( Plane plane in Planes )
        {
            plane.ResetPlaneData();
        }

        if ( OnPlaneLanding != null )
        {
            OnPlaneLanding.Invoke();
        }
        
        TillyController.Instance.ResetNPCData();
        AndyController.Instance.ResetNPCData();
    }

    #endregion
    
    #region Event Receivers

    void OnCreatedNewShard()
    {
        TORBENIADebug.Log( "[AirportManager:o] -  This is a new shard - Launch airport when room loads." );
        _isNewShard = true;
    }

    #endregion

    #region Local Helpers

    /// <summary>
    /// Starts a 10 second forced countdown, which skips the vehicle readiness check at the end.
    /// </summary>
    private void ForcedLaunchAirport()
    {
        _timeToNextLanding = 10f;
        if ( _airportFlowCoroutineReference != null )
        {
            StopCoroutine( _airportFlowCoroutineReference );
        }
        _airportFlowCoroutineReference = StartCoroutine( LaunchNextPlane( true ));
    }

    /// <summary>
    /// Counts _timeToNextLanding down once per frame. Each waited frame uses Time.deltaTime from
    /// the frame before, so the count follows game time.
    /// </summary>
    IEnumerator LaunchNextPlane( bool forced = false )
    {
        TORBENIADebug.LogWarning( string.Format( "[AirportManager:g] - next plane will be launched in: {0}.", _timeToNextLanding )); 

        bool isDone = false;
        while ( !isDone )
        {
            // When the active plane is still on its visit (neither Inactive, Ready nor TakingOff),
            // the flow is meant to halt. This only stops the coroutine held in
            // _airportFlowCoroutineReference, and LaunchPlaneNow checks the state again.
            if ( Planes[_currentActivePlaneIndex].CurrentPlaneState != PlaneState.Inactive && Planes[_currentActivePlaneIndex].CurrentPlaneState !=  PlaneState.Ready &&  Planes[_currentActivePlaneIndex].CurrentPlaneState !=  PlaneState.TakingOff)
            {
                TORBENIADebug.LogWarning( string.Format( "{1} is in state: {0}. Stopping Plane Flow.", Planes[_currentActivePlaneIndex].CurrentPlaneState, Planes[_currentActivePlaneIndex].name )); 
                if ( _airportFlowCoroutineReference != null )
                {
                    StopCoroutine( _airportFlowCoroutineReference );
                }
            }

            _timeToNextLanding -= Time.deltaTime;
            
            // When not forced, the launch waits while any of the five vehicles is in a state other
            // than Ready, None or ParkedInGarage. For example, if one vehicle is busy at zero, the
            // clock is set to 30 and the check runs again 30 seconds later.
            if ( _timeToNextLanding <= 0 ) 
            {
                if ( forced )
                {
                    isDone = true; // Forced Launching - No Waiting
                }
                else if ( ( StellaCar.Instance.CurrentStellaState != StellaState.Ready &&
                            StellaCar.Instance.CurrentStellaState != StellaState.None &&
                            StellaCar.Instance.CurrentStellaState != StellaState.ParkedInGarage ) ||
                          ( GallonCar.Instance.CurrentGallonState != GallonState.Ready &&
                            GallonCar.Instance.CurrentGallonState != GallonState.None &&
                            GallonCar.Instance.CurrentGallonState != GallonState.ParkedInGarage ) ||
                          ( FrankCar.Instance.CurrentFrankState != FrankState.Ready &&
                            FrankCar.Instance.CurrentFrankState != FrankState.None &&
                            FrankCar.Instance.CurrentFrankState != FrankState.ParkedInGarage ) ||
                          ( HerculesCar.Instance.CurrentHerculesState != HerculesState.Ready &&
                            HerculesCar.Instance.CurrentHerculesState != HerculesState.None &&
                            HerculesCar.Instance.CurrentHerculesState != HerculesState.ParkedInGarage )  ||
                          ( LiftyShiftySwityCars.Instance.CurrentLssState !=  LssState.Ready &&
                            LiftyShiftySwityCars.Instance.CurrentLssState != LssState.None &&
                            LiftyShiftySwityCars.Instance.CurrentLssState != LssState.ParkedInGarage ))
                {
                    _timeToNextLanding = 30f;
                    TORBENIADebug.LogFormat("[AirportManager:g] - Delaying launch of plane by 30sec, someone is not ready. states : Stella {0} Gallon {1} Frank {2} Hercules {3} LSS {4}",
                        StellaCar.Instance.CurrentStellaState,
                        GallonCar.Instance.CurrentGallonState ,
                        FrankCar.Instance.CurrentFrankState,
                        HerculesCar.Instance.CurrentHerculesState ,
                        LiftyShiftySwityCars.Instance.CurrentLssState );
                }
                else
                {
                    isDone = true;
                }
            }
            
            yield return new WaitForEndOfFrame();
        }
        
        // Zeroed so that a snapshot taken from now on reports no time left.
        _timeToNextLanding = 0;

        LaunchPlaneNow();
    }

    /// <summary>
    /// Checks the plane state again, since it may have changed during the countdown. A launch
    /// restarts the flow timer, marks the flow Started, moves to the next plane and skin, shows it
    /// and sets it to Landing.
    /// </summary>
    private void LaunchPlaneNow()
    {
        if ( Planes[_currentActivePlaneIndex].CurrentPlaneState == PlaneState.Inactive || Planes[_currentActivePlaneIndex].CurrentPlaneState ==  PlaneState.Ready || Planes[_currentActivePlaneIndex].CurrentPlaneState ==  PlaneState.TakingOff )
        {
            _currentFlowDuration = 0;

            RogerController.Instance.PlayRandomClipOnIncomingPlane();
            
            UpdateAirportFlowState( AirportFlowState.Started );
            
            GetNextPlaneSettings();
            UpdatePlaneVisualStatus();
            Planes[_currentActivePlaneIndex].CurrentPlaneState = PlaneState.Landing;

            if ( OnPlaneLanding != null )
            {
                OnPlaneLanding.Invoke();
            }
        }
        else
        {
            TORBENIADebug.LogWarning( string.Format( "{1} is in state: {0}. Stopping Plane Flow.", Planes[_currentActivePlaneIndex].CurrentPlaneState, Planes[_currentActivePlaneIndex].name )); 
            if ( _airportFlowCoroutineReference != null )
            {
                StopCoroutine( _airportFlowCoroutineReference );
            }
        }
    }
   
    /// <summary>
    /// Acts only on ConnectedToChannels. A new shard forces a launch and returns without asking for
    /// state. After a forced reset, a shard that is not found or is 0% full also forces a launch,
    /// and the state request still follows.
    /// </summary>
    private void OnConnectionStateChanged(GameConstants.ConnectionState connectionState)
    {
        if(connectionState == GameConstants.ConnectionState.ConnectedToChannels)
        {
            if ( !_isInit )
            {
                SpawnMetaObjects();
                _isInit = true;
            }

            if ( _isNewShard )
            {
                ForcedLaunchAirport();
                // Set after starting the coroutine, but before it launches, so the first plane
                // uses skin 0.
                _currentActivePlaneSkin = -1;
                TORBENIADebug.Log( "[AirportManager:r] Forced Reset Airport flow - New Shard." );
                _isNewShard = false;
                return;
            }
            
            if ( _hasForcedReset )
            {
                Shard newShard = ShardManager.Instance.KnownShards.Find( p => p.ShardName == ShardManager.Instance.CurrentShardName );
                if ( newShard == null || newShard.PercentageFull == 0 )
                {
                    TORBENIADebug.Log( "[AirportManager:r] Forced Reset Airport flow - New Shard through Reset." );
                    ForcedLaunchAirport();
                }
                _hasForcedReset = false;
            }
            
            if ( _gettingStateCoroutineReference == null )
            {
                _gettingStateCoroutineReference = StartCoroutine( GetState() );
            }
        }
    }
    
    private void HandleOnRequestLandingFlowStateMessageStarted(bool state )
    {
        _isWaitingForAirportFlowReply = state;
    }

    /// <summary>
    /// Spawns objects first if needed, because the range checks below read Planes.
    /// </summary>
    private void DeserializeAirportState( byte[] messageBytes )
    {
        if ( !_isInit )
        {
            SpawnMetaObjects();
            _isInit = true;
        }

        var message = new AirportStateMessage( messageBytes );
        TORBENIADebug.LogWarning( string.Format( "[AirportManager:b] Received state RPC. {0}.", message ));

        // Drops the whole message when the plane index is outside Planes or the skin is outside -1
        // to Skins.Count - 1. The value -1 is allowed because a new shard uses it.
        if ( message.CurrentActivePlaneIndex < 0 || message.CurrentActivePlaneIndex >= Planes.Count ||
             message.CurrentActivePlaneSkin < -1 || message.CurrentActivePlaneSkin >= Planes[message.CurrentActivePlaneIndex].Skins.Count )
        {
            TORBENIADebug.LogWarning( string.Format( "[AirportManager:b] Ignoring state with plane data out of range: {0}, {1}.", message.CurrentActivePlaneIndex, message.CurrentActivePlaneSkin ));
            return;
        }

        _currentActivePlaneIndex = message.CurrentActivePlaneIndex;
        _currentActivePlaneSkin = message.CurrentActivePlaneSkin;
        UpdatePlaneVisualStatus();
        LastStateReceived = message.ToString();// Debugging purposes

        AirportFlowStateInstance = message.AirportFlowStateData;
        _timeToNextLanding = message.TimeRemaningToNextLaunch;
        _currentFlowDuration = message.CurrentFlowDuration;

        // With no flow under way, the countdown restarts from the remaining time received.
        if ( AirportFlowStateInstance == AirportFlowState.None )
        {
            if ( _airportFlowCoroutineReference != null )
            {
                StopCoroutine( _airportFlowCoroutineReference );
            }
            _airportFlowCoroutineReference = StartCoroutine( LaunchNextPlane());
        }        
    }

    /// <summary>
    /// RestartFlow sets _hasForcedReset, and clearing it at the end stops the next connection from
    /// forcing a second launch.
    /// </summary>
    private void ResetLandingFlow()
    {
        RestartFlow();
        if ( !_isInit )
        {
            SpawnMetaObjects();
            _isInit = true;
        }
        ForcedLaunchAirport();
        _hasForcedReset = false;
    }

    private void AskForFlowInformation()
    {
        TORBENIADebug.Log( "[AirportFlow:o] Going to ask for info" );
        AcceptingRepliesBy = String.Empty;

        // The counter goes up on each request sent. Once it reaches the limit, no request is sent
        // and the wait ends instead.
        if ( _attemptedToSync < MAX_ATTEMPTS_TO_SYNC )
        {
            TORBENIADebug.LogFormat( "[AirportFlow:o] Asking for info try {0}", _attemptedToSync );
            _attemptedToSync++;
            CommManager.Instance.SendShardPublicMessage<RequestLandingFlowStateMessage>( new RequestLandingFlowStateMessage());
        }
        else
        {
            TORBENIADebug.Log( "[AirportManager:r] Sync Timeout, im keeping mine and saying its correct." );
            if ( OnRequestLandingFlowStateMessageStateChange != null )
            {
                OnRequestLandingFlowStateMessageStateChange.Invoke( false );
            }
        }
    }

    /// <summary>
    /// Steps through every skin of a plane before moving to the next plane, and wraps to the first.
    /// For example, with 3 planes of 2 skins each, plane 0 skin 1 becomes plane 1 skin 0, and plane
    /// 2 skin 1 becomes plane 0 skin 0.
    /// </summary>
    private void GetNextPlaneSettings()
    {
        TORBENIADebug.LogFormat( "Old Plane Data : {0}, {1}", _currentActivePlaneIndex, _currentActivePlaneSkin );
        _currentActivePlaneSkin++;
        if ( _currentActivePlaneSkin >= Planes[_currentActivePlaneIndex].Skins.Count )
        {
            _currentActivePlaneSkin = 0;
            _currentActivePlaneIndex++;
            if ( _currentActivePlaneIndex >= Planes.Count )
            {
                _currentActivePlaneIndex = 0;
            }
        }
        TORBENIADebug.LogFormat("New Plane Data : {0}, {1}", _currentActivePlaneIndex, _currentActivePlaneSkin);
    }
    
    private void UpdatePlaneVisualStatus()
    {
        CurrentActivePlane.UpdateVisualData( _currentActivePlaneSkin );
        TORBENIADebug.LogFormat( "Visuals : {0}, {1}", _currentActivePlaneIndex, _currentActivePlaneSkin );
    }

    #endregion
}
