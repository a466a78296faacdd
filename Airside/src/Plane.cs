/*
 * Runs one networked plane as a state machine. Assigning CurrentPlaneState shows or hides the
 * plane and starts landing or take-off animations, whose finish callbacks from the static
 * FinishedAnimationEvent move it to Landed or report Inactive to AirportManager. Each door method
 * pairs a flag, a sound and an animator trigger, and passenger doors also run a coroutine that
 * waits for boarding to finish. For state sync, the master client answers another player's public
 * request with a private PlaneStateMessage, and the waiting plane buffers replies per channel and
 * applies only the one from AirportManager.AcceptingRepliesBy. Sound volume eases toward a
 * per-scene target.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
using TORBENIA.GeneralExtensions;
using HutongGames.PlayMaker;
using UnityEngine;
using HutongGames.PlayMaker.Actions;

public class Plane : Photon.PunBehaviour
{
    public GameObject Visuals;
    public List<Texture> Skins;
    public Material MySkinMaterial;
    public Transform LssAnchorPoint;
    /// <summary>
    /// Text form of the last PlaneStateMessage applied by DeserializePlaneState, written only when
    /// a reply is applied.
    /// </summary>
    public string LastStateReceived;
    public Transform StellaAnchorPoint;
    public string SoundClipToPlayOnOpen;
    public string SoundClipToPlayOnClose;
    public string SoundClipToPlayOnTaxiIn;
    public string SoundClipToPlayOnLanding;
    public string SoundClipTyresScreeching;
    public string SoundClipToPlayOnTaxiOut;
    public string SoundClipToPlayOnTakeOff;
    public Transform DisembarkingSpawnPoint;
    public string SoundClipToPlayOnCargoDoorOpen;
    public string SoundClipToPlayOnCargoDoorClose;
    /// <summary>
    /// Cast to int and assigned as the PhotonView's viewID in Awake, so every client's copy of this
    /// plane shares one id; private replies whose PlanePhotonId differs are ignored.
    /// </summary>
    public GameConstants.PlanePhotonId PlanePhotonId;
    public Pivot PivotPoint { get; private set; }
    private const float DEFAULT_VOLUME = 0.1f;
    private const float VOLUME_ON_AIRFIELD = 1f;
    private const float VOLUME_IN_CONTROL_TOWER = 0.2f;
    /// <summary>
    /// _targetVolume is chosen per scene when a room activates; _currentVolume eases toward it in
    /// Update and is only read when a sound is started.
    /// </summary>
    private float _targetVolume = DEFAULT_VOLUME;
    private float _currentVolume = DEFAULT_VOLUME;
    private bool _shouldFollow;
    private bool _cargoDoorOpen;
    private static readonly int TakeOffHashId = Animator.StringToHash("TakeOff");
    private static readonly int LandingTriggerHashId = Animator.StringToHash("Landing");
    private static readonly int CargoDoorOpenTriggerHashId = Animator.StringToHash("CargoDoorOpen");
    private static readonly int CargoDoorCloseTriggerHashId = Animator.StringToHash("CargoDoorClose");
    private static readonly int PassengerDoorOpenTriggerHashId = Animator.StringToHash("PassengerDoorOpen");
    private static readonly int PassengerDoorCloseTriggerHashId = Animator.StringToHash("PassengerDoorClose");
    private Vector3 _startPosition;
    /// <summary>
    /// Raw PlaneStateMessage bytes received while waiting, keyed by private channel;
    /// CheckIfStateReceived applies the entry for AirportManager.AcceptingRepliesBy and discards
    /// the rest.
    /// </summary>
    private Dictionary<string, byte[]> _receivedStates = new Dictionary<string, byte[]>();
    private bool _passengerDoorOpen;
    private Animator _currentAnimator;
    private Transform _targetObject;
    private PlaneState _currentPlaneState;
    private PhotonView _photonViewInstance;
    private ClampAndFollow _clampAndFollow;
    /// <summary>
    /// Set from AirportManager's landing-flow request event and cleared when the accepted reply is
    /// applied; while true this client buffers private replies and, even as master client, does not
    /// answer other requests.
    /// </summary>
    public bool _isWaitingForAirportFlowReply;
    /// <summary>
    /// Kept so a new AnimatePassengersDoor call can stop the previous wait before starting its own.
    /// </summary>
    private Coroutine _currentPassengersCoroutine;

    /// <summary>
    /// Every assignment runs UpdatePlaneState, even with the same value, so assigning Landing twice
    /// fires the landing trigger twice and subscribes OnFinishedLandingSequence twice.
    /// </summary>
    public PlaneState CurrentPlaneState
    {
        get
        {
            return _currentPlaneState;
        }
        set
        {
            _currentPlaneState = value;
            UpdatePlaneState();
        }
    }

    void Awake()
    {
        MonobehaviourHelpers.CheckReferenceSet(this, MySkinMaterial);
        _currentAnimator = GetComponent<Animator>();
        PivotPoint = GetComponentInChildren<Pivot>();
        _photonViewInstance = GetComponent<PhotonView>();
        _clampAndFollow = GetComponentInChildren<ClampAndFollow>();
        _photonViewInstance.viewID = (int) PlanePhotonId;
    }

    void Start()
    {
        _startPosition = transform.position;
        // Ties the plane's pivot to HerculesCar's pivot, together with the two airfield nav
        // transforms, for ClampAndFollow to use once following starts.
        _clampAndFollow.SetClampingProperties(PivotPoint.transform, HerculesCar.Instance.PivotPoint.transform,
            NavHelper.Instance.GetNavTransform(NavHelper.NavTarget.JumboOnAirfield),
            NavHelper.Instance.GetNavTransform(NavHelper.NavTarget.HerculesOnAirfield));
    }

    void Update()
    {
        // Moves 2.5% of the remaining gap per frame, so the pace depends on frame rate: from 0.1
        // toward 1, one frame gives 0.1 + 0.9 × 0.025 = 0.1225, and the gap shrinks geometrically
        // until Approximately treats the values as equal.
        if (!Mathf.Approximately(_currentVolume, _targetVolume))
        {
            _currentVolume = Mathf.Lerp(_currentVolume, _targetVolume, 0.025f);
        }
    }

    void OnEnable()
    {
        // Each subscription is removed in OnDisable, so a disabled plane neither answers requests
        // nor applies replies.
        ShardManager.OnRoomActivated += ShardManagerOnOnRoomActivated;
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived += OnPrivateMessageReceived;
        AirportManager.Instance.OnRequestLandingFlowStateMessageStateChange += HandleOnRequestLandingFlowStateMessageStarted;
        AirportManager.Instance.OnAirportFlowMessageReceived += CheckIfStateReceived;
    }


    void OnDisable()
    {
        ShardManager.OnRoomActivated -= ShardManagerOnOnRoomActivated;
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived -= OnPrivateMessageReceived;
        AirportManager.Instance.OnRequestLandingFlowStateMessageStateChange -= HandleOnRequestLandingFlowStateMessageStarted;
        AirportManager.Instance.OnAirportFlowMessageReceived -= CheckIfStateReceived;
    }

    /// <summary>
    /// Following also switches root motion to the same flag; StopFollowing clears only the follow
    /// flag and leaves root motion as it was.
    /// </summary>
    public void StartFollowing(bool state)
    {
        _shouldFollow = state;
        _currentAnimator.applyRootMotion = state;
        _clampAndFollow.StartFollowing(state, false);
    }

    public void StopFollowing(bool shouldLock = false)
    {
        _shouldFollow = false;
        _clampAndFollow.StartFollowing(false, shouldLock);
    }


    public void PlayTyreScreechingSound()
    {
        // Uses a fixed sound name, not the SoundClipTyresScreeching field, which
        // OnFinishedTakeOffSequence plays instead.
        MasterAudio.PlaySound3DFollowTransform(SoundNames.AA_Airfield_Jumbo_Tyre_Screech_Touchdown.ToString(), transform, _currentVolume);
    }

    public void PlayOpenCargoDoorAnimation()
    {
        // The flag is set before the animation so SerializePlane reports it at once and
        // PlaneStateRPCLogic can compare against it; the clip is skipped when its name is empty.
        _cargoDoorOpen = true;

        if (!string.IsNullOrEmpty(SoundClipToPlayOnCargoDoorOpen))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipToPlayOnCargoDoorOpen, transform, _currentVolume);
        }

        _currentAnimator.applyRootMotion = true;
        _currentAnimator.SetTrigger(CargoDoorOpenTriggerHashId);
    }

    public void PlayCloseCargoDoorAnimation()
    {
        _cargoDoorOpen = false;

        if (!string.IsNullOrEmpty(SoundClipToPlayOnCargoDoorClose))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipToPlayOnCargoDoorClose, transform, _currentVolume);
        }

        _currentAnimator.applyRootMotion = true;
        _currentAnimator.SetTrigger(CargoDoorCloseTriggerHashId);
    }

    /// <summary>
    /// Opening plays the door at once, while closing waits until embarking ends. On the airfield
    /// the PassengersController is driven and polled; elsewhere the wait only watches StellaCar's
    /// passenger timer, and the controller found here goes unused.
    /// </summary>
    public void AnimatePassengersDoor(bool openDoor)
    {
        TORBENIADebug.LogFormat("[Plane:g] {0} - Animating passengers door {1}", this.name, openDoor);

        var passengersController = FindObjectOfType<PassengersController>();
        var isOnAirfield = ShardManager.Instance.DestinationScene == SceneConstants.Scene.Airfield;

        // Only one passenger wait runs at a time; a new request cancels the older one, so its
        // Stella update and door close never happen.
        if (_currentPassengersCoroutine != null)
        {
            StopCoroutine(_currentPassengersCoroutine);
        }

        if (openDoor)
        {
            if (isOnAirfield)
            {
                passengersController.StartDisembarking();
                _currentPassengersCoroutine = StartCoroutine(WaitUntilAllPassengersDisembarked(passengersController));
            }
            else
            {
                _currentPassengersCoroutine = StartCoroutine(WaitPassengersDisembarkTimeoutAndUpdateState());
            }

            OpenPassengerDoor();
        }
        else
        {
            if (isOnAirfield)
            {
                passengersController.StartEmbarking();
                _currentPassengersCoroutine = StartCoroutine(WaitUntilAllPassengersAreOnPlane(passengersController));
            }
            else
            {
                _currentPassengersCoroutine = StartCoroutine(WaitPassengersEmbarkTimeoutAndUpdateState());
            }
        }
    }

    public void PlayStartEngineClip()
    {
        MasterAudio.PlaySound3DFollowTransform(SoundNames.AA_Airfield_Jumbo_Startup_Taxi_Stereo_Start.ToString(), transform, _currentVolume);
    }

    public void PlayEngineIdleClip()
    {
        MasterAudio.PlaySound3DFollowTransform(SoundNames.AA_Airfield_Jumbo_Idle_Stereo_Loop.ToString(), transform, _currentVolume);
    }

    public void StopEngineIdleClip()
    {
        MasterAudio.StopAllOfSound(SoundNames.AA_Airfield_Jumbo_Idle_Stereo_Loop.ToString());
    }

    public void PlayShutDownEngineClip()
    {
        StopEngineIdleClip();
        MasterAudio.PlaySound3DFollowTransform(SoundNames.AA_Airfield_Jumbo_Shutdown_Stereo.ToString(), transform, _currentVolume);
    }

    /// <summary>
    /// Returns the plane to its start position and hidden Inactive state, stops following, cancels
    /// every coroutine on this plane and plays the closing door animations and sounds even when the
    /// doors are already shut.
    /// </summary>
    public void ResetPlaneData()
    {
        transform.position = _startPosition;

        _targetVolume = DEFAULT_VOLUME;
        _currentVolume = DEFAULT_VOLUME;
        // The setter already runs UpdatePlaneState, so the explicit call below hides the plane a
        // second time.
        CurrentPlaneState = PlaneState.Inactive;
        // Setting the static event to null drops every subscriber, including handlers registered
        // by other objects, not only this plane's landing and take-off callbacks.
        FinishedAnimationEvent.OnFinishedAnimation = null;
        StopFollowing();
        UpdatePlaneState();
        StopAllCoroutines();
        ClosePassengersDoor();
        _clampAndFollow.ResetState();
        PlayCloseCargoDoorAnimation();
    }

    public void UpdateVisualData(int skinId)
    {
        // -1 keeps the current texture, and ids at or past the list size are ignored: with 3
        // skins, id 2 applies the last one and id 3 does nothing.
        if (skinId != -1 && Skins.Count > skinId)
        {
            MySkinMaterial.mainTexture = Skins[skinId];
        }
    }

    public void ShowPlane(bool state)
    {
        Visuals.SetActive(state);
    }

    private PlaneStateMessage SerializePlane()
    {
        PlaneStateMessage planeState = new PlaneStateMessage
        {
            Position = transform.position,
            Rotation = transform.rotation,
            ShouldFollow = _shouldFollow,
            CargoDoorOpen = _cargoDoorOpen,
            PassengerDoorOpen = _passengerDoorOpen,
            IsRootMotion = _currentAnimator.applyRootMotion,
            CurrentPlaneState = CurrentPlaneState,
            PlanePhotonId = PlanePhotonId
        };

        return planeState;
    }

    private void DeserializePlaneState(byte[] messageBytes)
    {
        // The plane is shown before the message is applied; if the received state is Inactive, the
        // setter hides it again at the end of PlaneStateRPCLogic.
        ShowPlane(true);

        PlaneStateMessage planeStateMessage = new PlaneStateMessage(messageBytes);
        LastStateReceived = planeStateMessage.ToString();

        TORBENIADebug.LogFormat("[Plane:p] {0} - Deserialized : {1}.", name, planeStateMessage.ToString());
        StartCoroutine(PlaneStateRPCLogic(planeStateMessage));
    }

    private void ShardManagerOnOnRoomActivated()
    {
        switch (ShardManager.Instance.DestinationScene)
        {
            case SceneConstants.Scene.Airfield:
                _targetVolume = VOLUME_ON_AIRFIELD;
                break;

            case SceneConstants.Scene.ControlRoom:
                _targetVolume = VOLUME_IN_CONTROL_TOWER;
                break;

            default:
                _targetVolume = DEFAULT_VOLUME;
                break;
        }
    }

    private void UpdatePlaneState()
    {
        // States without a case here, such as Landed, leave visibility and animation unchanged.
        switch (_currentPlaneState)
        {
            case PlaneState.Inactive:
                ShowPlane(false);
                break;

            case PlaneState.Landing:
                ShowPlane(true);
                PlayLandingSequence();
                break;

            case PlaneState.OnAirfieldUnloading:
                ShowPlane(true);
                break;

            case PlaneState.OnAirfieldLoading:
                ShowPlane(true);
                break;

            case PlaneState.ReadyForTakeoff:
                ShowPlane(true);
                // The cargo door closes immediately, while the take-off trigger fires only after
                // the five-second announcement in the coroutine.
                PlayCloseCargoDoorAnimation();
                StartCoroutine(PlayTakeOffAnimation());
                break;
        }
    }

    private void PlayLandingSequence()
    {
        if (!string.IsNullOrEmpty(SoundClipToPlayOnLanding))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipToPlayOnLanding, transform, _currentVolume);
        }

        _currentAnimator.applyRootMotion = false;
        _currentAnimator.SetTrigger(LandingTriggerHashId);
        // Subscribed on every landing; OnFinishedLandingSequence removes itself only after this
        // plane's animator reports a finish.
        FinishedAnimationEvent.OnFinishedAnimation += OnFinishedLandingSequence;
    }

    private IEnumerator PlayTakeOffAnimation()
    {
        // The announcement always plays at full volume, not the eased plane volume, and its clip
        // depends on whether AndyController reports being in the same room.
        MasterAudio.PlaySound3DFollowTransform(AndyController.Instance.IsInSameRoom ?
                SoundNames.AA_DIAL_ANDY_Control_tower_Another_plane_is_Ready_for_Takeoff.ToString() :
                SoundNames.AA_DIAL_ANDY_Control_tower_Another_plane_is_Ready_for_Takeoff_AP.ToString(),
            transform, 1f);

        yield return new WaitForSeconds(5f);

        if (!string.IsNullOrEmpty(SoundClipToPlayOnTakeOff))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipToPlayOnTakeOff, transform, _currentVolume);
        }

        _currentAnimator.applyRootMotion = false;
        _currentAnimator.SetTrigger(TakeOffHashId);
        FinishedAnimationEvent.OnFinishedAnimation += OnFinishedTakeOffSequence;
    }

    /// <summary>
    /// FinishedAnimationEvent is shared by all animators, so only this plane's animator finishing
    /// advances the state; assigning Landed goes through the setter, which has no case for it.
    /// </summary>
    private void OnFinishedLandingSequence(Animator animatorWithCallback, AnimatorStateInfo animatorStateInfo)
    {
        if (animatorWithCallback != _currentAnimator) return;

        _currentAnimator.ResetTrigger(LandingTriggerHashId);
        CurrentPlaneState = PlaneState.Landed;
        FinishedAnimationEvent.OnFinishedAnimation -= OnFinishedLandingSequence;
    }

    private void OnFinishedTakeOffSequence(Animator animatorWithCallback, AnimatorStateInfo animatorStateInfo)
    {
        if (!string.IsNullOrEmpty(SoundClipTyresScreeching))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipTyresScreeching, transform, _currentVolume);
        }

        if (animatorWithCallback != _currentAnimator) return;

        _currentAnimator.ResetTrigger(TakeOffHashId);
        // The plane's own state is not set here; AirportManager is told that the plane is Inactive
        // and the airport flow is None.
        AirportManager.Instance.UpdateActivePlaneState(PlaneState.Inactive);
        AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.None);
        FinishedAnimationEvent.OnFinishedAnimation -= OnFinishedTakeOffSequence;
        TORBENIADebug.Log($"Finished taking off - Pos is: {transform.position}");
    }

    private void OpenPassengerDoor()
    {
        _passengerDoorOpen = true;

        if (!string.IsNullOrEmpty(SoundClipToPlayOnOpen))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipToPlayOnOpen, transform, _currentVolume);
        }

        _currentAnimator.applyRootMotion = true;
        _currentAnimator.SetTrigger(PassengerDoorOpenTriggerHashId);
    }

    private void ClosePassengersDoor()
    {
        _passengerDoorOpen = false;

        if (!string.IsNullOrEmpty(SoundClipToPlayOnClose))
        {
            MasterAudio.PlaySound3DFollowTransform(SoundClipToPlayOnClose, transform, _currentVolume);
        }

        _currentAnimator.applyRootMotion = true;
        _currentAnimator.SetTrigger(PassengerDoorCloseTriggerHashId);
    }

    private IEnumerator WaitUntilAllPassengersAreOnPlane(PassengersController passengersController)
    {
        // Await for all passengers to be on the plane
        while (!passengersController.IsReady)
        {
            // Polls every 3 seconds, so the door can close up to 3 seconds after IsReady turns
            // true.
            yield return new WaitForSeconds(3);
        }

        TORBENIADebug.Log("[Plane:o] - Plane.WaitUntilAllPassengersAreOnPlane - OK ALL passengers are on board...closing door.");
        StellaCar.Instance.UpdateStellaState(StellaState.FinishedEmbarkingInteraction);
        ClosePassengersDoor();
    }

    private IEnumerator WaitUntilAllPassengersDisembarked(PassengersController passengersController)
    {
        // Await for all passengers to be off the plane
        while (!passengersController.IsReady)
        {
            yield return new WaitForSeconds(3);
        }

        TORBENIADebug.Log("[Plane:o] - Plane.WaitUntilAllPassengersDisembarked - OK ALL passengers are off the plane...Finishing disembarking action.");
        // Disembarking leaves the door open; only Stella's state changes.
        StellaCar.Instance.UpdateStellaState(StellaState.FinishedDisembarkingInteraction);
    }

    private IEnumerator WaitPassengersDisembarkTimeoutAndUpdateState()
    {
        // Await until passengers timeout to close
        while (StellaCar.Instance.PassengersDuration > 0f)
        {
            // Checks the timer once per frame; if PassengersDuration is already zero or less,
            // Stella is updated during the StartCoroutine call itself.
            yield return new WaitForEndOfFrame();
        }

        StellaCar.Instance.UpdateStellaState(StellaState.FinishedDisembarkingInteraction);
    }

    private IEnumerator WaitPassengersEmbarkTimeoutAndUpdateState()
    {
        // Await until passengers timeout to close
        while (StellaCar.Instance.PassengersDuration > 0f)
        {
            yield return new WaitForEndOfFrame();
        }

        TORBENIADebug.LogFormat("[Plane:o] - Plane.WaitPassengersEmbarkTimeoutAndUpdateState - Closing door timer timeout {0}.", StellaCar.Instance.PassengersDuration);
        StellaCar.Instance.UpdateStellaState(StellaState.FinishedEmbarkingInteraction);
        ClosePassengersDoor();
    }

    /// <summary>
    /// Applies a received snapshot over two physics steps: follow mode and any door that differs
    /// from the local flag first, then the pose, then the state, so door animations replay only on
    /// a real change and any animation the state setter starts begins from the received position.
    /// </summary>
    private IEnumerator PlaneStateRPCLogic(PlaneStateMessage planeStateMessage)
    {
        // Start/Stop following center
        StartFollowing(planeStateMessage.ShouldFollow);

        if (planeStateMessage.CargoDoorOpen && !_cargoDoorOpen)
        {
            PlayOpenCargoDoorAnimation();
        }
        else if (!planeStateMessage.CargoDoorOpen && _cargoDoorOpen)
        {
            PlayCloseCargoDoorAnimation();
        }

        if (planeStateMessage.PassengerDoorOpen && !_passengerDoorOpen)
        {
            OpenPassengerDoor();
        }
        else if (!planeStateMessage.PassengerDoorOpen && _passengerDoorOpen)
        {
            ClosePassengersDoor();
        }

        // Root motion takes the sender's value for one fixed step, then is forced on before the
        // pose is written.
        _currentAnimator.applyRootMotion = planeStateMessage.IsRootMotion;
        yield return new WaitForFixedUpdate();
        _currentAnimator.applyRootMotion = true;

        transform.position = planeStateMessage.Position;
        transform.rotation = planeStateMessage.Rotation;
        yield return new WaitForFixedUpdate();

        CurrentPlaneState = planeStateMessage.CurrentPlaneState;
    }

    private void HandleOnRequestLandingFlowStateMessageStarted(bool state)
    {
        _isWaitingForAirportFlowReply = state;
    }

    protected void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        RequestLandingFlowStateMessage requestStateMessage =
            CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);

        if (requestStateMessage != null)
        {
            // Ignores this player's own request, comparing ids without case.
            if (sender.AreEqualIgnoreCase(PlayerDataManager.Instance.PlayFabId)) return;

            // This is a deserializable message we are looping on private channels
            if (PhotonNetwork.isMasterClient && !_isWaitingForAirportFlowReply)
            {
                CommManager.Instance.SendPrivateMessage(sender, SerializePlane());
                TORBENIADebug.Log("[Plane:o] - TODO: I am the MC - I should send Plane info.");
            }
        }
    }

    protected void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
        PlaneStateMessage planeStateMessage = CommUtil.DeserializeMessage<PlaneStateMessage>(bytes);

        if (planeStateMessage != null)
        {
            // Replies are kept only while waiting and only for this plane's id; others are
            // dropped, not queued.
            if (_isWaitingForAirportFlowReply && planeStateMessage.PlanePhotonId == PlanePhotonId)
            {
                // A later reply from the same channel replaces the earlier one until the buffer is
                // cleared.
                _receivedStates[channel] = bytes;
                CheckIfStateReceived();
            }
        }
    }

    /// <summary>
    /// Also called by AirportManager's flow-message event, so a reply buffered before
    /// AcceptingRepliesBy named its sender is applied once it does. Example: replies on channels A
    /// and B sit in the buffer; when AcceptingRepliesBy becomes B, B's bytes are applied and A's
    /// are cleared with them.
    /// </summary>
    protected void CheckIfStateReceived()
    {
        // The MC has replied
        if (_receivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
        {
            // Cleared before applying so further private replies are no longer buffered.
            _isWaitingForAirportFlowReply = false;
            DeserializePlaneState(_receivedStates[AirportManager.Instance.AcceptingRepliesBy]);
            _receivedStates.Clear();
        }
    }
}
