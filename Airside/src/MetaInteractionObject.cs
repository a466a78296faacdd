/*
 * Base component for a networked world object the player interacts with through a pop-up bubble
 * (the OHD), filled in by subclasses through its empty virtual hooks. Awake caches the object's
 * components once through Init. Start subscribes to shard messages and OnDestroy removes them,
 * while OnEnable and OnDisable pair the shard and airport event subscriptions. Subclasses show the
 * bubble with ShowInteractionBubble, which builds it lazily from the prefab and routes its button
 * to OnClick; they broadcast progress or NPC actions to the shard and end with StopInteraction,
 * which grants rewards and hides the bubble. Scene and room changes fade the child playlist
 * volumes.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TORBENIA.MeshVR;
using SWS;
using UnityEngine;
using UnityEngine.Events;



/// <summary>
/// A Meta Entity is any object or character in our game world that the player can interact or engage with.
/// Meta Entities have different interactions/engagements based on what they are, and can have 1 or more of these.
/// </summary>

public class MetaInteractionObject : Photon.PunBehaviour
{
    #region Constants

    /// <summary>
    /// Target volumes for UpdateSoundLevels: full volume when this object's scene is the shard's
    /// destination scene, 0.2 in every other case.
    /// </summary>
    protected const float VolumeOnSameScene = 1f;
    protected const float VolumeOnOtherScenes = 0.2f;

    #endregion

    #region Default Editor Options.

    /// <summary>
    /// ShouldBreak compares a uniform random value from 0 to 1 against this: 0 never breaks, and
    /// 0.25 breaks on roughly one call in four.
    /// </summary>
    [Range(0, 1)] public float PercentageCarCanBreak = 0f; // Public meta-behaviour, assign a value of zero for the instance if a it's never be broken.
    public float TimeToAllowInteraction = 10f;             // How long it will display the OHD before disabling it.
    public float MaxTimeToWaitUntilInteractionIsSkipped = 10f; // Once an object timer expires, how long should Roger wait before doing the action himself.

    public Transform NPCAnchorPoint;                        // Where Roger will sit when interacting with a ContractTech Refueler
    public string LastStateReceived;                        // Current state received from the server for this interaction.

    public Sprite BreakingPartAvailableImage;               // Asset to display when waiting for a teammate to repair a broken machine.
    public Sprite BreakingPartNotAvailableImage;            // Asset to display when waiting for the user to fix a broken machine.


    public MetaInteractionOHD MetaInteractionOHDPrefab;       // Interaction prefab.


    #endregion

    #region Public members.

    // State machine related members.
    public string FSMActiveStateName { get; set; }            // Current Play maker State name.
    public bezierMove BezierMoveInstance { get; set; }        // Spline walking component.
    public NavMeshAgent NavMeshAgentInstance { get; set; }

    #endregion
    
    #region Locals and member variables.

    protected Dictionary<string, byte[]> ReceivedStates = new Dictionary<string, byte[]>();

    // Countdown and timer variables for the object's interaction.
    protected float ElapsedWaitingTime = 0;                   // How long it's taking for the user to click.
    protected bool InteractionWasClicked = false;

    // FSM.
    protected PlayMakerFSM FsmStateMachine;                   // Playmaker object instance.

    // Networking.
    protected PhotonView PhotonViewInstance;                  // Photon view instance.
    /// <summary>
    /// Mirrors the flag from the airport's landing-flow state event through
    /// HandleOnRequestLandingFlowStateMessageStarted while the component is enabled.
    /// </summary>
    public bool IsWaitingForAirportFlowReply = false;            // If this interaction is waiting for an airport flow message reply.

    protected float ElapsedInteractionAnimationTime = 0f;      // Once the interaction has started, how much time has expired. 
    protected MetaInteractionOHD MetaInteractionOHDInstance;     // Local OHD instance.

    /// <summary>
    /// Makes Init run its body once, although both Awake and ResetData call it.
    /// </summary>
    private bool _isInit = false;                             // One time init.
    private bool _hasInteractionStarted = false;              // True or false if the player has started an interaction.
    /// <summary>
    /// Remembered by the positional ShowInteractionBubble so that a bubble created later by
    /// CreateOHD starts at the last requested position.
    /// </summary>
    private Vector3 _currentOHDLocalPosition;                 // Local pos.

    private SceneConstants.Scene _currentScene;

    private PlaylistController[] _playlistControllers;

    #endregion

    #region Properties

    /// <summary>
    /// Every assignment re-runs UpdateSoundLevels, even when the value does not change; that reads
    /// the playlist controllers cached by Init, so Awake must have run first.
    /// </summary>
    public SceneConstants.Scene CurrentScene
    {
        get { return _currentScene; }
        set
        {
            _currentScene = value;
            UpdateSoundLevels();
        }
    }

    /// <summary>
    /// Setting true starts a looping timer click sound positioned on this transform; setting false
    /// stops every sound on this transform, not only that loop. ResetDataBetweenPlaneLandings
    /// writes the field directly, so it triggers neither.
    /// </summary>
    public bool HasInteractionStarted
    {
        get
        {
            return _hasInteractionStarted;
        }

        set
        {
            _hasInteractionStarted = value;
            if (_hasInteractionStarted)
            {

                MasterAudio.PlaySound3DAndForget(SoundNames.AA_Airfield_VehicleTimer_Timer_Click_LOOP.ToString(), this.transform);
            }
            else
            {
                MasterAudio.StopAllSoundsOfTransform(this.transform);
            }
        }
    }
    #endregion

    #region MonoBehaviour Functions
    protected virtual void Awake()
    {
        Init();
    }

    // Use this for initialization
    protected virtual void Start()
    {
        // These message handlers are added once and removed only in OnDestroy, so they keep
        // receiving messages while the component is disabled.
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived += OnPrivateMessageReceived;
    }

    protected virtual void OnEnable()
    {
        // Each subscription here is undone in OnDisable; overrides need to call the base methods
        // on both sides to keep that pairing.
        ShardManager.OnRoomActivated += OnRoomActivated;
        AirportManager.Instance.OnAirportFlowMessageReceived += CheckIfStateReceived;
        AirportManager.Instance.OnPlaneLanding += ResetDataBetweenPlaneLandings;
        AirportManager.Instance.OnRequestLandingFlowStateMessageStateChange += HandleOnRequestLandingFlowStateMessageStarted;
    }

    // Update is called once per frame
    protected virtual void Update()
    {

    }

    protected virtual void OnDisable()
    {
        ShardManager.OnRoomActivated -= OnRoomActivated;
        AirportManager.Instance.OnPlaneLanding -= ResetDataBetweenPlaneLandings;
        AirportManager.Instance.OnRequestLandingFlowStateMessageStateChange -= HandleOnRequestLandingFlowStateMessageStarted;
        AirportManager.Instance.OnAirportFlowMessageReceived -= CheckIfStateReceived;
    }

    protected virtual void OnDestroy()
    {
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
        CommManager.Instance.OnPrivateMessageReceived -= OnPrivateMessageReceived;
    }

    #endregion

    #region API

    /// <summary>
    /// Re-checks this object's scene against the shard's current destination scene whenever a room
    /// activates.
    /// </summary>
    protected virtual void OnRoomActivated()
    {
        UpdateSoundLevels();
    }

    /// <summary>
    /// Sends a progress message to the whole shard through CommManager; progress defaults to 0.
    /// </summary>
    protected void BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction metaInteraction, float interactionProgress = 0)
    {
        TORBENIADebug.Log(string.Format("Broadcasting shard meta interaction message: {0}.", metaInteraction));

        MetaInteractionMessage metaInteractionMessage = new MetaInteractionMessage();
        metaInteractionMessage.MetaInteraction = metaInteraction;
        metaInteractionMessage.InteractionProgress = interactionProgress;

        CommManager.Instance.SendShardPublicMessage(metaInteractionMessage);
    }

    /// <summary>
    /// Packs the NPC interaction enum as an int in InteractionType; the Tilly overload below uses
    /// the same message type, so the int alone does not say which enum it came from.
    /// </summary>
    protected void BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction metaInteraction, AndyController.AndyInteraction andyInteraction)
    {
        TORBENIADebug.Log(string.Format("Broadcasting shard meta interaction message: {0}.", metaInteraction));

        NPCInteractionMessage metaInteractionMessage = new NPCInteractionMessage();
        metaInteractionMessage.MetaInteraction = metaInteraction;
        metaInteractionMessage.InteractionType = (int)andyInteraction;

        CommManager.Instance.SendShardPublicMessage(metaInteractionMessage);
    }

    protected void BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction metaInteraction, TillyController.TillyInteraction tillyInteraction)
    {
        TORBENIADebug.Log(string.Format("Broadcasting shard meta interaction message: {0}.", metaInteraction));

        NPCInteractionMessage metaInteractionMessage = new NPCInteractionMessage();
        metaInteractionMessage.MetaInteraction = metaInteraction;
        metaInteractionMessage.InteractionType = (int)tillyInteraction;

        CommManager.Instance.SendShardPublicMessage(metaInteractionMessage);
    }

    protected virtual void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
        
    }

    protected virtual void OnPrivateMessageReceived(string channel, byte[] bytes)
    {
    }

    /// <summary>
    /// Ends an interaction: clears the click flag, grants rewards, makes sure a bubble exists,
    /// resets the animation timer and hides the bubble. With grantCoints false any reward is forced
    /// to 0, so StopInteraction(false, 5, 10) logs a warning and grants 0 coins and 0 APs; the
    /// grant call is made even when both are 0. If no bubble can be created, the method returns
    /// before the closing voice line.
    /// </summary>
    protected virtual void StopInteraction(bool grantCoints, int airportPointsToGrant = 0, int coinsToGrant = 0)
    {
        InteractionWasClicked = false;

        if (grantCoints == false)
        {
            if (coinsToGrant > 0 || airportPointsToGrant > 0)
            {
                TORBENIADebug.LogWarning(string.Format("MetaInteractionObject.StopInteraction() - Setting 'grant' to false but APs = {0} and Coins = {1}. Resetting to 0.",
                    airportPointsToGrant,
                    coinsToGrant));
                coinsToGrant = 0;
                airportPointsToGrant = 0;
            }
        }

        PlayerDataManager.Instance.GrantCoinsAndAPs(coinsToGrant, airportPointsToGrant);

        if (MetaInteractionOHDInstance == null)
        {
            CreateOHD();

            if (MetaInteractionOHDInstance == null)
            {
                return;
            }
        }

        ElapsedInteractionAnimationTime = 0f;
        MetaInteractionOHDInstance.Show(false);

        // 50% change of say the other phrase.
        if (grantCoints == true)
        {
            // A roll below 0.5 plays Andy's congratulation, otherwise Roger's thanks, so each line
            // is picked about half the time.
            float chance = UnityEngine.Random.Range(0f, 1f);
            if (chance < 0.5f)
            {
                AndyController.Instance.AndyCongratulatePlayer();
            }
            else
            {
                RogerController.Instance.PlayClipSayThanksToTeam();
            }
        }
    }

    /// <summary>
    /// Stores the position first so CreateOHD can use it, then places the bubble, limits it to the
    /// given scene and hands the rest to the overload below.
    /// </summary>
    protected virtual void ShowInteractionBubble(Vector3 ohdLocalPosition,
        SceneConstants.Scene showOnScene,
        MetaInteractionOHD.OHDType ohdType = MetaInteractionOHD.OHDType.None,
        Sprite animationImage = null,
        bool resetTimer = true)
    {
        _currentOHDLocalPosition = ohdLocalPosition;
        if (MetaInteractionOHDInstance == null)
        {
            CreateOHD();
        }

        if(MetaInteractionOHDInstance == null)
        {
            TORBENIADebug.LogError("MetaEntity.ShowInteractionBubble() - OHD bubble is null.");
            return;
        }

        if (MetaInteractionOHDInstance != null)
        {
            MetaInteractionOHDInstance.transform.localPosition = _currentOHDLocalPosition;
            MetaInteractionOHDInstance.IncludedScene = showOnScene;
        }

        ShowInteractionBubble(ohdType, animationImage, resetTimer);
    }

    /// <summary>
    /// Creates the bubble if needed, optionally restarts the wait timer and initialises the bubble
    /// with the given type and image; it leaves position and scene as they were.
    /// </summary>
    protected virtual void ShowInteractionBubble(MetaInteractionOHD.OHDType ohdType = MetaInteractionOHD.OHDType.None, Sprite animationImage = null, bool resetTimer = true)
    {
        if (MetaInteractionOHDInstance == null)
        {
            CreateOHD();

            if (MetaInteractionOHDInstance == null)
            {
                TORBENIADebug.LogError("MetaEntity.ShowInteractionBubble() - OHD bubble is null.");
                return;
            }
        }

        if (resetTimer == true)
        { ElapsedWaitingTime = 0; }

        MetaInteractionOHDInstance.Init(ohdType, animationImage);
    }

    /// <summary>
    /// Each call instantiates a new bubble, parents it to this object at the stored local position
    /// and routes its button to OnClick; callers only call it when no bubble exists.
    /// </summary>
    protected void CreateOHD()
    {
        MetaInteractionOHDInstance = Instantiate(MetaInteractionOHDPrefab);
        MetaInteractionOHDInstance.transform.SetParent(this.transform);
        MetaInteractionOHDInstance.transform.localPosition = _currentOHDLocalPosition;

        MetaInteractionOHDInstance.BubbleButton.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// The selection sound plays only when the bubble is in the player's current room; the click is
    /// logged either way.
    /// </summary>
    protected virtual void OnClick()
    {
        if (MetaInteractionOHDInstance != null && MetaInteractionOHDInstance.IsInCurrentRoom == true)
        {
            MasterAudio.PlaySound3DAndForget(SoundNames.AA_UI_General_Selection.ToString(), transform);
        }
        TORBENIADebug.Log(string.Format("[MetaObject:b] - Clicked:  {0}", this.name));
    }

    /// <summary>
    /// The FSM is stopped before StartState changes, and the new StartState takes effect on the
    /// restart that follows, which makes it jump to the named state.
    /// </summary>
    protected void UpdateFsmState(string fsmActiveStateName)
    {
        FsmStateMachine.Fsm.Stop();
        FsmStateMachine.Fsm.StartState = fsmActiveStateName;
        FsmStateMachine.Fsm.Start();
    }

    protected bool ShouldBreak(SceneConstants.Scene airfield)
    {
        return UnityEngine.Random.Range(0f, 1f) < PercentageCarCanBreak;
    }

    /// <summary>
    /// Runs ResetData, then clears the timers and the started flag and hides the bubble without
    /// destroying it, so the next interaction reuses it.
    /// </summary>
    protected virtual void ResetDataBetweenPlaneLandings()
    {
        ResetData();
        ElapsedWaitingTime = 0;
        _hasInteractionStarted = false;
        ElapsedInteractionAnimationTime = 0f;

        if (MetaInteractionOHDInstance != null)
        {
            MetaInteractionOHDInstance.Show(false);
        }
    }

    /// <summary>
    /// Init does nothing after its first run here; the rest stops any spline walk and sends the FSM
    /// a Cleanup event, when those components are present.
    /// </summary>
    protected virtual void ResetData()
    {
        Init();

        FSMActiveStateName = string.Empty;

        if (BezierMoveInstance != null)
        {
            BezierMoveInstance.Stop();
        }

        if (FsmStateMachine != null && FsmStateMachine.Fsm != null)
        {
            FsmStateMachine.Fsm.Event("Cleanup");
        }
    }

    protected virtual void ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction metaInteraction)
    {
        
    }

    protected virtual void CheckIfStateReceived()
    {

    }

    /// <summary>
    /// Needs a bubble to exist already; progress is a fill fraction, which Unity clamps to the
    /// range 0 through 1.
    /// </summary>
    protected virtual void UpdateInteractionFill(float progress)
    {
        MetaInteractionOHDInstance.FillMeterImage.fillAmount = progress;
    }

    #endregion

    #region Private helpers

    /// <summary>
    /// Fades each ready child playlist controller to 1 or 0.2 over 2.5 seconds; controllers that
    /// are not ready are skipped and not revisited by this call.
    /// </summary>
    private void UpdateSoundLevels()
    {
        if (CurrentScene == ShardManager.Instance.DestinationScene)
        {
            TORBENIADebug.Log(string.Format("Updating sound levels on {0} to {1}.", this.name, VolumeOnSameScene));
            for (int i = 0; i < _playlistControllers.Length; i++)
            {
                if (_playlistControllers[i].ControllerIsReady)
                {
                    _playlistControllers[i].FadeToVolume(VolumeOnSameScene, 2.5f);
                }
            }
        }
        else
        {
            TORBENIADebug.Log(string.Format("Updating sound levels on {0} to {1}.", this.name, VolumeOnOtherScenes));
            for (int i = 0; i < _playlistControllers.Length; i++)
            {
                if (_playlistControllers[i].ControllerIsReady)
                {
                    _playlistControllers[i].FadeToVolume(VolumeOnOtherScenes, 2.5f);
                }
            }
        }
    }

    #endregion

    #region Private init members
    private void Init()
    {
        if (_isInit == false)
        {
            _isInit = true;
            // These lookups search this GameObject only; the playlist controllers below also
            // include children.
            FsmStateMachine = GetComponent<PlayMakerFSM>();
            PhotonViewInstance = GetComponent<PhotonView>();
            BezierMoveInstance = GetComponent<bezierMove>();
            NavMeshAgentInstance = GetComponent<NavMeshAgent>();

           

            // Raises the stopping distance to at least 0.2 and never lowers it: 0.05 becomes 0.2,
            // 0.5 stays 0.5.
            NavMeshAgentInstance.stoppingDistance = Mathf.Clamp(NavMeshAgentInstance.stoppingDistance, 0.2f, NavMeshAgentInstance.stoppingDistance);

            NavMeshAgentInstance.enabled = true;

            // Collected once, so playlist controllers added to children later are not faded.
            _playlistControllers = GetComponentsInChildren<PlaylistController>();
        }
    }

    private void HandleOnRequestLandingFlowStateMessageStarted(bool state)
    {
        IsWaitingForAirportFlowReply = state;
    }

    #endregion
}
