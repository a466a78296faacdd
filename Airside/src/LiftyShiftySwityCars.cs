#if !UNITY_ANDROID && !UNITY_IOS && !UNITY_XBOX360
using DarkTonic.MasterAudio;
#endif
using System.Collections;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using TORBENIA.GeneralExtensions;

public class LiftyShiftySwityCars : MetaInteractionObject {
	#region Private Members

	private float _lssWaitTimer;

	#endregion

	#region Const Members - Timers

	private const float TIME_HOSE_DELAY = 20f;

	private const float TIME_CONVEYOR_DELAY = 50f;

	#endregion

	#region Const Members - Coins and Points

	private const int COINS_TO_ADD_PER_CLICK = 25;

	private const int COINS_TO_ADD_PER_MULTICLICK = 5;

	private const int AIRPORT_POINTS_TO_ADD_PER_CLICK = 0;

	#endregion

	#region Const Members - Interaction

	private const float TIME_TO_WAIT_FOR_COMM_REPLY = 5f;

	private const int TOTAL_INTERACTIONS_REQUIRED_TO_REFUEL = 20;

	private const int TOTAL_INTERACTIONS_REQUIRED_FOR_MAINTENANCE = 20;

	private const float FUEL_USED_PER_INTERACTION = 0.2f;

	private const float MAINTENACE_REQD_PER_INTERACTION = 0.2f;

	private const float MIN_THRESHOLD_BEFORE_REQUIRE_FUEL_MAINTEANCE = 0.1f;

	private const string LLS_MAINTENANCE_INTERACTION_RPC = "LssMaintenanceInteractionRPC";

	private const string LSS_REFUELLING_INTERACTION_RPC = "LssRefuellingInteractionRPC";

	#endregion

	#region Public Members

	public Pivot PivotInstance;

	public ShiftyCar ShiftyPrefab;

	public SwiftyCar SwiftyPrefab;

	public ShiftyCar ShiftyInstance
	{
		get;
		private set;
	}

	public SwiftyCar SwiftyInstance
	{
		get;
		private set;
	}

	public LssState CurrentLssState = LssState.ParkedInGarage;

	public Animator AnimatorInstance;

	public Vector3 RefuelOHDLocalPosition;

	public Vector3 LssLoadingOHDLocalPosition;

	public Vector3 MaintenanceOHDLocalPosition;

	public Vector3 PlaneLoadingOHDLocalPosition;

	public Vector3 LssUnloadingOHDLocalPosition;

	public Vector3 PlaneUnloadingOHDLocalPosition;

	public Vector3 LiftyBreakageOHDLocalPosition;

	public SceneConstants.Scene ShowRefuelOHDScene;

	public SceneConstants.Scene ShowLssLoadingOHDScene;

	public SceneConstants.Scene ShowMaintenanceOHDScene;

	public SceneConstants.Scene ShowPlaneLoadingOHDScene;

	public SceneConstants.Scene ShowLssUnloadingOHDScene;

	public SceneConstants.Scene ShowPlaneUnloadingOHDScene;

	public SceneConstants.Scene ShowLiftyBreakageOHDScene;

	public Sprite LssRequireFuelImage;

	public Sprite LssRequireMaintenanceImage;

	public Sprite LssLoadingInteractionImage;

	public Sprite LssUnloadingInteractionImage;

	public Sprite PlaneLoadingInteractionImage;

	public Sprite PlaneUnloadingInteractionImage;

	public ParticleSystem SmokeParticleSystem;

	#endregion

	#region Interaction state

	private bool _isWaitingForInteraction;

	private bool _shouldBreakValueThisFlow;

	#region Interaction state - related to Lss

	private bool _showingPlaneUnloadingInteraction;

	private bool _showingLssUnloadingInteraction;

	private bool _showingLssLoadingInteraction;

	private bool _showingPlaneLoadingInteraction;

	private bool _showingMaintainanceInteraction;

	private bool _showingRefuellingInteraction;

	private bool _showingBrokenInteraction;

	#endregion

	#region Interaction state - related to Lss fill

	private float _planeUnloadingInteractionProgress;

	private float _planeLoadingInteractionProgress;

	private float _lssLoadingInteractionProgress;

	private float _lssUnloadingInteractionProgress;

	private float _refuellingInteractionProgress;

	private float _maintenanceInteractionProgress;

	private float _brokenInteractionProgress;

	#endregion

	#endregion

	#region Request Replies Flags

	private bool _isSwiftyAnchored;

	private bool _isShiftyAnchored;

	private bool _isWaitingForCommMessageReply;

	private static LiftyShiftySwityCars _instance;

	private float _elapsedTimeWaitingForCommMessage;

	private DecisionState _lssShouldBreakDecision;

	#endregion

	#region TVC_Helpers

	private static readonly int LiftyUpTriggerId = Animator.StringToHash("LiftyUp");

	private static readonly int LiftyDownTriggerId = Animator.StringToHash("LiftyDown");

	private Coroutine _liftyLockToLiftCoroutine;

	private Coroutine _waitForFinishLssLoadingCoroutine;

	private Coroutine _waitForFinishLssUnloadingCoroutine;

	#endregion

	#region Global Instances

	public static LiftyShiftySwityCars Instance 
	{
		get 
		{ 
			return _instance; 
		}
	}

	#endregion

	#region Fuel and Repair

	private float _fuelState = 1.0f;

	private float _maintenanceState = 1.0f;

	public float FuelState 
	{ 
		get 
		{ 
			return _fuelState; 
		} 

		private set 
		{ 
			_fuelState = value; 
		} 
	}

	public float MaintenanceState
	{
		get
		{
			return _maintenanceState;
		}

		private set
		{
			_maintenanceState = value;
		}
	}

	public bool RequireFuel 
	{
		get 
		{ 
			return FuelState < MIN_THRESHOLD_BEFORE_REQUIRE_FUEL_MAINTEANCE; 
		} 
	}

	public bool RequireMaintenance
	{
		get
		{
			return MaintenanceState < MIN_THRESHOLD_BEFORE_REQUIRE_FUEL_MAINTEANCE;
		}
	}

	#endregion

	protected override void Awake()
	{
		base.Awake ();
		
		_instance = this;

		UnityEngine.Object.DontDestroyOnLoad (gameObject);

		PivotInstance = GetComponentInChildren<Pivot> ();
		PhotonViewInstance.viewID = 505;

		SpawnMetaObjects ();
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		AndyController.OnAndyFinishingAction += OnAndyFinishingActionCallback;
		TillyController.OnTillyFinishingAction += OnTillyFinishActionCallback;
	}

	protected override void Start ()
	{
		base.Start ();
		SwiftyInstance.UpdateSwiftyVisuals (0f);
	}
	
	protected override void Update ()
	{
		base.Update ();

		if (_isWaitingForInteraction) 
		{
			ElapsedWaitingTime += Time.deltaTime;

			if (ElapsedWaitingTime > MaxTimeToWaitUntilInteractionIsSkipped) 
			{
				_isWaitingForInteraction = false;

				GetNpcToFinishInteraction ();
			}
		}

		if(_lssWaitTimer > 0)
		{
			_lssWaitTimer -= Time.deltaTime;
			if(_lssWaitTimer < 0)
				_lssWaitTimer = 0;
		}

		if (_isWaitingForCommMessageReply) 
		{
			_elapsedTimeWaitingForCommMessage += Time.deltaTime;

			if (_elapsedTimeWaitingForCommMessage > TIME_TO_WAIT_FOR_COMM_REPLY) 
			{
				TORBENIADebug.LogFormat ("[LSS:o] - Time elapsed so do not break LSS/use default value.");

				_lssShouldBreakDecision = DecisionState.DecisionTaken;

				_shouldBreakValueThisFlow = false;
				HandleLssShouldBreak ();

				_elapsedTimeWaitingForCommMessage = 0;
				_isWaitingForCommMessageReply = false;
			}
		}

		if (!HasInteractionStarted)
			return;

		ElapsedInteractionAnimationTime += Time.deltaTime;

		if (ElapsedInteractionAnimationTime > TimeToAllowInteraction)
		{
			StopInteraction(InteractionWasClicked, AIRPORT_POINTS_TO_ADD_PER_CLICK, COINS_TO_ADD_PER_CLICK);
		}

		UpdateInteractionFill(Mathf.Lerp (0, 1, ElapsedInteractionAnimationTime / TimeToAllowInteraction));
	}

	protected override void OnDisable()
	{
		base.OnDisable ();

		AndyController.OnAndyFinishingAction -= OnAndyFinishingActionCallback;
		TillyController.OnTillyFinishingAction -= OnTillyFinishActionCallback;
	}

	public void UpdateLssState(LssState stateToUpdate)
	{
		LssState originalLssState = CurrentLssState;

		LssState newLssState = CurrentLssState & LssState.GoToBreakingSpot;
		newLssState |= stateToUpdate;

		CurrentLssState = newLssState;

		TORBENIADebug.LogFormat ("[LSS:o] UpdateLssState: Past State : {0}, Current State : {1}", 
			originalLssState, 
			newLssState);

		if (CurrentLssState.HasFlag (LssState.ShowPlaneUnloadingInteraction)) 
		{
			ShowPlaneUnloadingInteraction(true);
			AnimateLiftyUp (true);
		} 
		else if (CurrentLssState.HasFlag (LssState.FinishedPlaneUnloadingInteraction)) 
		{
			AnimateLiftyUp (false);
		} 
		else if (CurrentLssState.HasFlag (LssState.ShowLssUnloadingInteraction)) 
		{
			ShowLssUnloadingInteraction(true);
		} 
		else if (CurrentLssState.HasFlag (LssState.LssUnloading)) 
		{
			_lssWaitTimer = TIME_HOSE_DELAY;
			PlayLssUnloadingAnimation ();
		} 
		else if (CurrentLssState.HasFlag (LssState.FinishedLssUnloadingInteraction)) 
		{
            AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.LssUnloadReady);
		} 
		else if (CurrentLssState.HasFlag (LssState.ShowLssLoadingInteraction)) 
		{
			AnimateLiftyUp (false);
			ShowLssLoadingInteraction (true);
		} 
		else if (CurrentLssState.HasFlag (LssState.LssLoading)) 
		{
			_lssWaitTimer = TIME_CONVEYOR_DELAY;
			PlayLssLoadingAnimation ();
		} 
		else if (CurrentLssState.HasFlag (LssState.FinishedLssLoadingInteraction)) 
		{
            AnimateLiftyUp(false);
		} 
		else if (CurrentLssState.HasFlag (LssState.ShowPlaneLoadingInteraction))
		{
			ShowPlaneLoadingInteraction (true);
			AnimateLiftyUp (true);
		}
		else if (CurrentLssState.HasFlag (LssState.FinishedPlaneLoadingInteraction))
		{
            AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.PlaneLoadReady);
            AnimateLiftyUp(false);
		} 
		else if (CurrentLssState.HasFlag (LssState.ShowRefuellingInteraction)) 
		{
			ShowLssFuellingInteraction (true);
		} 
		else if (CurrentLssState.HasFlag (LssState.FinishedRefuellingInteraction)) 
		{
			FuelState = 1f;
		} 
		else if (CurrentLssState.HasFlag (LssState.ShowMaintenanceInteraction)) 
		{
			ShowLssMaintenanceInteraction (true);
		} 
		else if (CurrentLssState.HasFlag (LssState.FinishedMaintenanceInteraction)) 
		{
			MaintenanceState = 1f;
		}
		else if (CurrentLssState.HasFlag (LssState.DecideShouldBreak)) 
		{
			ShouldLssBreak ();
		} 
		else if (CurrentLssState.HasFlag (LssState.GoToBreakingSpot)) 
		{
			ShowBrokenInteraction (true);
		} 
		else
		{
			TORBENIADebug.LogWarningFormat ("[Lss:o]- is not handling state update: {0}.", CurrentLssState);
		}
	}

	public void IncrementBaggageGameProgress()
	{
		if (CurrentLssState.HasFlag(LssState.ShowPlaneUnloadingInteraction))
		{
			_planeUnloadingInteractionProgress += 0.25f;

			SwiftyInstance.UpdateSwiftyVisuals (_planeUnloadingInteractionProgress);
			UpdateInteractionFill (_planeUnloadingInteractionProgress);

			if (_planeUnloadingInteractionProgress >= 1.0f)
				StopInteraction (false);

			TORBENIADebug.LogFormat ("Incremented Game progress when in state: {0} to: {1}.", 
				CurrentLssState, 
				_planeUnloadingInteractionProgress);
		}

		if(CurrentLssState.HasFlag(LssState.ShowPlaneLoadingInteraction))
		{
			_planeLoadingInteractionProgress += 0.25f;

			SwiftyInstance.UpdateSwiftyVisuals (_planeLoadingInteractionProgress);
			UpdateInteractionFill (_planeLoadingInteractionProgress);

			if (_planeLoadingInteractionProgress >= 1.0f)
				StopInteraction (false);
			
			TORBENIADebug.LogFormat ("Incremented Game progress when in state: {0} to: {1}.", 
				CurrentLssState, 
				_planeLoadingInteractionProgress);
		}
	}

	public void AnchorCar(Vehicle vehicleToAnchor, bool anchor)
	{
		if (vehicleToAnchor == Vehicle.Swifty) 
		{
			_isSwiftyAnchored = anchor;
			SwiftyInstance.StartFollowing (anchor);
		} 

		if (vehicleToAnchor == Vehicle.Shifty) 
		{
			_isShiftyAnchored = anchor;
			ShiftyInstance.StartFollowing (anchor);
		} 
	}

    public void FinishedLssUnloading()
    {
        SwiftyInstance.UpdateSwiftyVisuals(0.0f);
        UpdateLssState(LssState.FinishedLssUnloadingInteraction);
    }

    public void FinishedLssLoading()
    {
        SwiftyInstance.UpdateSwiftyVisuals(1.0f);
        UpdateLssState(LssState.FinishedLssLoadingInteraction);
    }

    [PunRPC]
	public void LssMaintenanceInteractionRPC (PhotonMessageInfo msgInfo)
	{
		IncrementMaintenanceClick (false);
	}

	[PunRPC]
	public void LssRefuellingInteractionRPC (PhotonMessageInfo msgInfo)
	{
		IncrementRefuellingClick (false);
	}

	protected override void OnClick()
	{
		base.OnClick ();

		TORBENIADebug.LogFormat ("[Lss:o] Clicked OHD - Start mini game or interaction. Current state: {0}", CurrentLssState);

		if(_showingPlaneUnloadingInteraction || _showingPlaneLoadingInteraction)
		{
			PlayerPrefs.SetInt ("BGMinigameUnloading", _showingPlaneUnloadingInteraction ? 1 : 0);
			ShardManager.Instance.SwitchRoom (SceneConstants.Scene.BGMinigame, string.Empty);
			return;
		}

		if(_showingMaintainanceInteraction)
		{
			PlayerDataManager.Instance.BatchToGrantCoinsAndAP (COINS_TO_ADD_PER_MULTICLICK, AIRPORT_POINTS_TO_ADD_PER_CLICK);

			#if !UNITY_ANDROID && !UNITY_IOS && !UNITY_XBOX360
			MasterAudio.PlaySound3DAndForget (SoundNames.AA_Vehicles_Gallon_Refuel_Loop.ToString(),
				transform);
			#endif

			IncrementMaintenanceClick(true);
			return;
		}

		if(_showingRefuellingInteraction)
		{
			PlayerDataManager.Instance.BatchToGrantCoinsAndAP (COINS_TO_ADD_PER_MULTICLICK, AIRPORT_POINTS_TO_ADD_PER_CLICK);

			#if !UNITY_ANDROID && !UNITY_IOS && !UNITY_XBOX360
			MasterAudio.PlaySound3DAndForget (SoundNames.AA_Vehicles_Gallon_Refuel_Loop.ToString(),
				transform);
			#endif

			IncrementRefuellingClick(true);
			return;
		}

		MetaInteractionOHDInstance.SetInteractable(false);

		InteractionWasClicked = true;

		if (HasInteractionStarted == false)
		{
			MetaInteractionsManager.MetaInteraction metaInteraction = MetaInteractionsManager.MetaInteraction.LssUnLoadingInteraction;
			
			if(_showingLssUnloadingInteraction)
			{
				metaInteraction = MetaInteractionsManager.MetaInteraction.LssUnLoadingInteraction;
			}
			else if(_showingLssLoadingInteraction)
			{
				metaInteraction = MetaInteractionsManager.MetaInteraction.LssLoadingInteraction;
			}
			else if(_showingBrokenInteraction)
			{
				var partItem = PlayerDataManager.Instance.GetInventoryItemById ("Consumable_TillyPart");
				PlayerDataManager.Instance.UseConsumableItem (partItem.ItemInstanceId, OnSuccessUsePart,OnFailUsePart, 1);
				metaInteraction = MetaInteractionsManager.MetaInteraction.LssBrokenInteraction;
			}

			TORBENIADebug.LogWarningFormat ("[LSS:o] - Firing shard message for {0}.", metaInteraction);

			BroadcastShardWideMetaInteractionEvent (metaInteraction);
			HasInteractionStarted = true;

			ElapsedInteractionAnimationTime = 0;

			_isWaitingForInteraction = false;
		}
	}

	protected override void OnPublicMessageReceived (string channel, string sender, byte[] bytes)
	{
		base.OnPublicMessageReceived (channel, sender, bytes);

		if (sender.AreEqualIgnoreCase(PlayerDataManager.Instance.PlayFabId)) 
		{
			TORBENIADebug.LogWarning("Received public message. Sender is myself. Ignore message. This should not happen.");
			return;
		}

		BaggageGameMessage baggageGameMessage = CommUtil.DeserializeMessage<BaggageGameMessage> (bytes);
		if (baggageGameMessage != null) 
		{
			TORBENIADebug.LogFormat ("===>>> RECEIVED GAME INCREMENT PROGRESS FROM {0}.", sender);
			IncrementBaggageGameProgress ();
		}

		RequestLandingFlowStateMessage requestLandingProgressMsg = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage> (bytes);
		if (requestLandingProgressMsg != null) 
		{
			//Check whether you are master user
			if (PhotonNetwork.isMasterClient && IsWaitingForAirportFlowReply == false) 
			{
				CommManager.Instance.SendPrivateMessage<LssStateMessage> (sender, SerializeLss ());
				TORBENIADebug.Log("[Lss:o] - I am the MC - I should send Lss info.");
			}
			return;
		}

		MetaInteractionMessage metaInteractionMessage = CommUtil.DeserializeMessage<MetaInteractionMessage> (bytes);
		if (metaInteractionMessage != null) 
		{
			ParseMetaInteractionMessage (metaInteractionMessage.MetaInteraction);
		}

		RequestDecisionMessage requestDecisionMessage = CommUtil.DeserializeMessage<RequestDecisionMessage> (bytes);
		if (requestDecisionMessage != null) 
		{
			if (requestDecisionMessage.AirportDecision == AirportDecision.ShouldLssBreak) 
			{
				ReplyToRequestDecisionMessageIfMc (requestDecisionMessage.SceneToReply);
				return;
			}
		}

		RequestBoolDecisionReply replyMessage = CommUtil.DeserializeMessage<RequestBoolDecisionReply> (bytes); 
		if (replyMessage != null) 
		{
			if(replyMessage.AirportDecision == AirportDecision.ShouldLssBreak)
			{
				_lssShouldBreakDecision = DecisionState.DecisionTaken;

				_shouldBreakValueThisFlow = replyMessage.BoolDecisionReply;
				HandleLssShouldBreak ();

				TORBENIADebug.LogFormat ("Received reply. Break Lss: {0}.", 
					replyMessage.BoolDecisionReply);
			}
		} 
	}

	protected override void ParseMetaInteractionMessage (MetaInteractionsManager.MetaInteraction metaInteraction)
	{
		base.ParseMetaInteractionMessage (metaInteraction);

		if (HasInteractionStarted) 
		{
			TORBENIADebug.LogWarning ("[Lss:o] - Received message - Interaction already started.");
			return;
		}

		if (metaInteraction == MetaInteractionsManager.MetaInteraction.LssUnLoadingInteraction) 
		{
			TORBENIADebug.LogWarning ("[Lss:o] - Received message - Someone started unloading timer...");

			if(_lssUnloadingInteractionProgress < 1.0f)
			{
				ShowInteractionBubble (LssUnloadingOHDLocalPosition, 
					ShowLssUnloadingOHDScene, 
					MetaInteractionOHD.OHDType.SingleClick,
					LssUnloadingInteractionImage, true);
				
				HasInteractionStarted = true;
			}
			else 
			{
				TORBENIADebug.LogWarning ("[Lss:o] - Ignoring Message, I'm already done.");
			}

			return;
		}

		if (metaInteraction == MetaInteractionsManager.MetaInteraction.LssLoadingInteraction) 
		{
			TORBENIADebug.LogWarning("[Lss:o] - Received message - Someone started loading timer...");

			if(_lssLoadingInteractionProgress < 1.0f)
			{
				ShowInteractionBubble(LssLoadingOHDLocalPosition,
					ShowLssLoadingOHDScene,
					MetaInteractionOHD.OHDType.SingleClick,
					LssLoadingInteractionImage, true);
				
				HasInteractionStarted = true;
			}
			else 
			{
				TORBENIADebug.LogWarning ("[Lss:o] - Ignoring Message, I'm already done.");
			}

			return;
		}

		if (metaInteraction == MetaInteractionsManager.MetaInteraction.LssBrokenInteraction && _brokenInteractionProgress < 1.0f) 
		{
			ShowBrokenInteraction (true);
			HasInteractionStarted = true;
			_isWaitingForInteraction = false;
			return;
		}

		if (metaInteraction == MetaInteractionsManager.MetaInteraction.LssMaintenanceInteraction) 
		{
			TORBENIADebug.LogWarning ("[Lss:o] - Received message - Someone completed maintainance...");

			if(_maintenanceInteractionProgress < 1.0f)
			{
				StopInteraction(false);
			}
			else 
			{
				TORBENIADebug.LogWarning ("[Lss:o] - Ignoring Message, I'm already done.");
			}

			return;
		}

		if (metaInteraction == MetaInteractionsManager.MetaInteraction.LssRefuellingInteraction) 
		{
			TORBENIADebug.LogWarning ("[Lss:o] - Received message - Someone completed refueling...");

			if(_refuellingInteractionProgress < 1.0f) 
			{
				StopInteraction(false);
			}
			else 
			{
				TORBENIADebug.LogWarning ("[Lss:o] - Ignoring Message, I'm already done.");
			}

			return;
		}
	}

	protected override void OnPrivateMessageReceived (string channel, byte[] bytes)
	{
		base.OnPrivateMessageReceived (channel, bytes);

		LssStateMessage lssStateMessage = CommUtil.DeserializeMessage<LssStateMessage> (bytes);
		if (lssStateMessage != null) 
		{
			if (IsWaitingForAirportFlowReply) 
			{
				if (ReceivedStates.ContainsKey (channel)) 
				{
					ReceivedStates [channel] = bytes;
				} 
				else 
				{
					ReceivedStates.Add (channel, bytes);
				}

				CheckIfStateReceived ();
			}
		}
	}

	protected override void CheckIfStateReceived()
	{			
		base.CheckIfStateReceived();

		if (ReceivedStates.ContainsKey (AirportManager.Instance.AcceptingRepliesBy)) 
		{
			IsWaitingForAirportFlowReply = false;
			DeserializeLSSState (ReceivedStates [AirportManager.Instance.AcceptingRepliesBy]);
			ReceivedStates.Clear ();
		}
	}

	protected override void StopInteraction (bool grantCoints, int airportPointsToGrant = 0, int coinsToGrant = 0)
	{
		TORBENIADebug.LogFormat ("[Lss:o] -StopInteraction() - Grant Coins - {0} APs: {1}. Coins: {2}. Current Lss state is: {3}", grantCoints, airportPointsToGrant, coinsToGrant, CurrentLssState);

		HasInteractionStarted = false;

		base.StopInteraction (grantCoints, airportPointsToGrant, coinsToGrant);

		if (_showingPlaneUnloadingInteraction) 
		{
			_planeUnloadingInteractionProgress = 1;

			SwiftyInstance.UpdateSwiftyVisuals (_planeUnloadingInteractionProgress);

			UpdateLssState (LssState.FinishedPlaneUnloadingInteraction);
			_showingPlaneUnloadingInteraction = false;
		} 
		else if (_showingLssUnloadingInteraction) 
		{
			_lssUnloadingInteractionProgress = 1;

			_showingLssUnloadingInteraction = false;
			SwiftyInstance.UpdateSwiftyVisuals (_lssUnloadingInteractionProgress);
			UpdateLssState (LssState.LssUnloading);
		} 
		else if (_showingLssLoadingInteraction) 
		{
			_lssLoadingInteractionProgress = 1;

			_showingLssLoadingInteraction = false;
			UpdateLssState (LssState.LssLoading);
		} 
		else if (_showingPlaneLoadingInteraction) 
		{
			_planeLoadingInteractionProgress = 1;

			ClosePlaneCargoDoor ();

			SwiftyInstance.UpdateSwiftyVisuals (_planeLoadingInteractionProgress);

			UpdateLssState (LssState.FinishedPlaneLoadingInteraction);
			_showingPlaneLoadingInteraction = false;
		} 
		else if (_showingRefuellingInteraction) 
		{
			_refuellingInteractionProgress = 1;

			UpdateLssState (LssState.FinishedRefuellingInteraction);
			_showingRefuellingInteraction = false;

			PlayerDataManager.Instance.GrantBatchedCoinsAndAP ();
		}
		else if (_showingMaintainanceInteraction) 
		{
			_maintenanceInteractionProgress = 1;

			UpdateLssState(LssState.FinishedMaintenanceInteraction);
			_showingMaintainanceInteraction  = false;

			PlayerDataManager.Instance.GrantBatchedCoinsAndAP ();

			if(MaintenanceLiftManager.Instance != null)
			{
				MaintenanceLiftManager.Instance.AnimateDown ();
			}
		}
		else if(_showingBrokenInteraction)
		{
			_brokenInteractionProgress = 1;
			
			_showingBrokenInteraction = false;
			PlaySmokeVfx (false);
			CurrentLssState = LssState.GoToGarage;

			RogerController.Instance.PlayClipSomethingIsFixed ();
		}
	
		FuelState -= FUEL_USED_PER_INTERACTION;
		MaintenanceState -= MAINTENACE_REQD_PER_INTERACTION;
	}
		
	protected override void OnRoomActivated ()
	{
		base.OnRoomActivated ();

		LockLiftyToMaintenanceLiftEnd ();

		if(CurrentLssState.HasFlag(LssState.ShowPlaneLoadingInteraction))
		{
			ShowPlaneLoadingInteraction (false);
		} 
		else if(CurrentLssState.HasFlag(LssState.ShowPlaneUnloadingInteraction))
		{
			ShowPlaneUnloadingInteraction (false);
		} 
		else if(CurrentLssState.HasFlag(LssState.ShowLssLoadingInteraction))
		{
			ShowLssLoadingInteraction(false);
		} 
		else if(CurrentLssState.HasFlag(LssState.ShowLssUnloadingInteraction))
		{
			ShowLssUnloadingInteraction(false);
		}
		else if (CurrentLssState.HasFlag (LssState.ShowRefuellingInteraction))
		{
			ShowLssFuellingInteraction(false);
		}
		else if (CurrentLssState.HasFlag (LssState.ShowMaintenanceInteraction))
		{
			ShowLssMaintenanceInteraction(false);

			if (MaintenanceLiftManager.Instance != null) 
			{
				MaintenanceLiftManager.Instance.SetState (true);
			}
		}
	}

	protected override void ShowInteractionBubble(MetaInteractionOHD.OHDType ohdType = MetaInteractionOHD.OHDType.None,
		Sprite interactionImage = null,
		bool resetTimer = true)
	{
		base.ShowInteractionBubble (ohdType, interactionImage, resetTimer);

		if (CurrentLssState.HasFlag (LssState.ShowPlaneUnloadingInteraction)) 
		{
			SwiftyInstance.UpdateSwiftyVisuals (_planeUnloadingInteractionProgress);
		}
		if (CurrentLssState.HasFlag (LssState.ShowPlaneLoadingInteraction)) 
		{
			SwiftyInstance.UpdateSwiftyVisuals (_planeLoadingInteractionProgress);
		}
	}

    public void LockLiftyToMaintenanceLiftEnd()
    {
		if (_liftyLockToLiftCoroutine != null) 
		{
            StopCoroutine(_liftyLockToLiftCoroutine);
        }

        NavMeshAgentInstance.enabled = true;

        TORBENIADebug.Log("Im end locked : lifty");
    }

    private void LockLiftyToMaintenanceLiftStart()
    {
        if (_liftyLockToLiftCoroutine != null)
        {
            LockLiftyToMaintenanceLiftEnd();
        }

        NavMeshAgentInstance.enabled = false;

        _liftyLockToLiftCoroutine = StartCoroutine(LockLiftyToMaintenanceLift());

        TORBENIADebug.Log("Im start locked : lifty");
    }

    private IEnumerator LockLiftyToMaintenanceLift()
    {
        while (true)
        {
            TORBENIADebug.Log("Im still locked : lifty");
            yield return new WaitForEndOfFrame();

            if (MaintenanceLiftManager.Instance)
            {
                transform.position = MaintenanceLiftManager.Instance.AnchorPoint.position;
            }
            else
            {
                LockLiftyToMaintenanceLiftEnd();
            }
        }
    }

	#region Lss related

	void PlayLssUnloadingAnimation () 
	{
		WarehouseHose warehouseHoseInternals = FindObjectOfType<WarehouseHose> ();

		if (warehouseHoseInternals == null) 
		{
			TORBENIADebug.Log ("[LSS:o] - PlayLssUnloadingAnimation - Obj not found - ending animation soon.");
			_waitForFinishLssUnloadingCoroutine = StartCoroutine(WaitForFinishLssUnloading());
		}
		else 
		{
			warehouseHoseInternals.PlayAnimation ();
		}
	}

	IEnumerator WaitForFinishLssUnloading()
	{
		while (_lssWaitTimer != 0) 
		{
			yield return new WaitForEndOfFrame ();	
		}

		TORBENIADebug.Log ("[LSS:o] - PlayLssUnloadingAnimation - Obj not found - ending animation now.");
		FinishedLssUnloading ();
	}

	private void PlayLssLoadingAnimation()
	{
		WarehouseConveyors warehouseConveyorInternals = FindObjectOfType<WarehouseConveyors> ();

		if(warehouseConveyorInternals == null)
		{
			TORBENIADebug.Log ("[LSS:o] - PlayLssLoadingAnimation - Obj not found - ending animation soon.");
			_waitForFinishLssLoadingCoroutine = StartCoroutine(WaitForFinishLssLoading());
		}
		else
		{
			warehouseConveyorInternals.PlayAnimation ();
		}
	}

	IEnumerator WaitForFinishLssLoading()
	{
		while (_lssWaitTimer != 0) 
		{
			yield return new WaitForEndOfFrame ();	
		}

		TORBENIADebug.Log ("[LSS:o] - PlayLssLoadingAnimation - Obj not found - ending animation now.");
		FinishedLssLoading();
	}

	private void AnimateLiftyUp(bool state)
	{
		AnimatorInstance.SetTrigger (state ? LiftyUpTriggerId : LiftyDownTriggerId);
	}

	#endregion

	#region Lss Fuel Repair Maintainance
	
	void IncrementMaintenanceClick(bool shouldSendRPC)
	{		
		if(_maintenanceInteractionProgress >= 1.0f) return;
		_maintenanceInteractionProgress += 1f / TOTAL_INTERACTIONS_REQUIRED_FOR_MAINTENANCE;
		TORBENIADebug.LogWarningFormat ("[LSS:o] - Current lss maintenance progress is: {0} ", 
			_maintenanceInteractionProgress);

		UpdateInteractionFill (_maintenanceInteractionProgress);

		if(_maintenanceInteractionProgress >= 1.0f)
		{
			StopInteraction (false);

			BroadcastShardWideMetaInteractionEvent (MetaInteractionsManager.MetaInteraction.LssMaintenanceInteraction, _maintenanceInteractionProgress);
		} 
		else if(shouldSendRPC)
		{
			PhotonViewInstance.RPC (LLS_MAINTENANCE_INTERACTION_RPC, PhotonTargets.Others);
		}
	}

	void IncrementRefuellingClick(bool shouldSendRPC)
	{		
		if(_refuellingInteractionProgress >= 1.0f) return;
		_refuellingInteractionProgress += 1f / TOTAL_INTERACTIONS_REQUIRED_TO_REFUEL;
		TORBENIADebug.LogWarningFormat ("[LSS:o] - Current re-fuelling progress is: {0} ", 
			_refuellingInteractionProgress); 

		UpdateInteractionFill (_refuellingInteractionProgress);

		if(_refuellingInteractionProgress >= 1.0f)
		{
			StopInteraction (false);

			BroadcastShardWideMetaInteractionEvent (MetaInteractionsManager.MetaInteraction.LssRefuellingInteraction, _refuellingInteractionProgress);
		} 
		else if(shouldSendRPC)
		{
			PhotonViewInstance.RPC (LSS_REFUELLING_INTERACTION_RPC, PhotonTargets.Others);
		}
	} 

	#endregion

	private void SpawnMetaObjects()
	{
		ShiftyInstance = Instantiate(ShiftyPrefab);
		SwiftyInstance = Instantiate(SwiftyPrefab);

		Transform airportManagerTransform = AirportManager.Instance.transform;
		ShiftyInstance.transform.parent = airportManagerTransform;
		SwiftyInstance.transform.parent = airportManagerTransform;
	}

	protected override void ResetDataBetweenPlaneLandings()
	{
		AnchorCar (Vehicle.Swifty, false);
		AnchorCar (Vehicle.Shifty, false);

		SwiftyInstance.UpdateSwiftyVisuals (0);

		base.ResetDataBetweenPlaneLandings ();

		TORBENIADebug.LogFormat ("[Lss:o] - Reset data before plane lands.");

		_brokenInteractionProgress = 0f;
		_refuellingInteractionProgress = 0f;
		_lssLoadingInteractionProgress = 0f;
		_maintenanceInteractionProgress = 0f;
		_lssUnloadingInteractionProgress = 0f;

		_planeLoadingInteractionProgress = 0f;
		_elapsedTimeWaitingForCommMessage = 0f;
		_planeUnloadingInteractionProgress = 0f;

		_isWaitingForInteraction = false;

		_showingBrokenInteraction = false;
		_shouldBreakValueThisFlow = false;
		_showingLssLoadingInteraction = false;
		_showingRefuellingInteraction = false;

		_isWaitingForCommMessageReply = false;
		_showingLssUnloadingInteraction = false;
		_showingPlaneLoadingInteraction = false;
		_showingMaintainanceInteraction = false;
		_showingPlaneUnloadingInteraction = false;

		if (SmokeParticleSystem != null)
		{
			SmokeParticleSystem.Stop ();
		}

		if (_waitForFinishLssUnloadingCoroutine != null) 
		{
			StopCoroutine (_waitForFinishLssUnloadingCoroutine);
		}

		if (_waitForFinishLssLoadingCoroutine != null) 
		{
			StopCoroutine (_waitForFinishLssLoadingCoroutine);
		}

		if (_liftyLockToLiftCoroutine != null) 
		{
			LockLiftyToMaintenanceLiftEnd ();	
		}

		WarehouseConveyors warehouseConveyorInternals = FindObjectOfType<WarehouseConveyors> ();
		if (warehouseConveyorInternals != null)
		{
			warehouseConveyorInternals.Reset ();
		}
		
		WarehouseHose warehouseHoseInternals = FindObjectOfType<WarehouseHose> ();
		if (warehouseHoseInternals != null)
		{
			warehouseHoseInternals.Reset ();
		}

		if (MaintenanceLiftManager.Instance != null) 
		{
			MaintenanceLiftManager.Instance.SetState (false);
		}

		NavMeshAgentInstance.enabled = true;

		CurrentLssState = LssState.ParkedInGarage;
		_lssShouldBreakDecision = DecisionState.None;
	}
	
	private void ShouldLssBreak()
	{
		//If this is the interation in aiport 01, answer comms message, else use cached value
		if (ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene.Airfield)) 
		{
			HandleLssShouldBreak ();
			return;
		}

		//If this is not airport 01, we need to handle it
		if(_lssShouldBreakDecision == DecisionState.DecisionTaken)
		{
			HandleLssShouldBreak ();
		}
		else 
		{
			TORBENIADebug.Log ("[Lss:o] Lss state was none - so sending a request decision message.");

			_isWaitingForCommMessageReply = true;
			_lssShouldBreakDecision = DecisionState.WaitingReply;

			RequestDecisionMessage message = new RequestDecisionMessage() 
			{ 
				AirportDecision = AirportDecision.ShouldLssBreak,
				SceneToReply = SceneConstants.Scene.Airfield, 
			};

			CommManager.Instance.SendShardPublicMessage (message);
		}
	}

	private void DeserializeLSSState(byte[] messageBytes)
	{
		LssStateMessage lssStateMessage = new LssStateMessage (messageBytes);
		TORBENIADebug.LogWarningFormat ("[Lss:o] - Received state RPC. {0}.", lssStateMessage);

		LastStateReceived = lssStateMessage.ToString();

		AnchorCar (Vehicle.Shifty, lssStateMessage.IsShiftyAnchored);
		AnchorCar (Vehicle.Swifty, lssStateMessage.IsSwiftyAnchored);

		if (lssStateMessage.NavMeshAgentEnabled) 
		{
			NavMeshAgentInstance.Warp (lssStateMessage.PositionData);
		} 
		else 
		{
			NavMeshAgentInstance.Warp(lssStateMessage.PositionData);
			transform.position = lssStateMessage.PositionData;
		}

		NavMeshAgentInstance.enabled = lssStateMessage.NavMeshAgentEnabled;

		transform.rotation = lssStateMessage.RotationData;

		ShiftyInstance.NavAgentInstance.Warp(lssStateMessage.ShiftyPositionData);
		ShiftyInstance.transform.rotation = lssStateMessage.ShiftyRotationData;

		SwiftyInstance.NavAgentInstance.Warp(lssStateMessage.SwiftyPositionData);
		SwiftyInstance.transform.rotation = lssStateMessage.SwiftyRotationData;


		FSMActiveStateName = lssStateMessage.FsmActiveStateNameData;
		UpdateFsmState (lssStateMessage.FsmActiveStateNameData);

		UpdateLssState (lssStateMessage.LssStateData);

		BezierMoveInstance.currentPoint = lssStateMessage.SWSCurrentPoint;
		ShiftyInstance.BezierMoveInstance.currentPoint = lssStateMessage.ShiftySWSCurrentPoint;
		SwiftyInstance.BezierMoveInstance.currentPoint = lssStateMessage.SwiftySWSCurrentPoint;

		_isWaitingForInteraction = lssStateMessage.IsWaitingForInteractionData;
		_brokenInteractionProgress = lssStateMessage.BrokenInteractionProgressData;
		_lssLoadingInteractionProgress = lssStateMessage.LssLoadingInteractionProgressData;
		_lssUnloadingInteractionProgress = lssStateMessage.LssUnloadingInteractionProgressData;
		_planeLoadingInteractionProgress = lssStateMessage.PlaneLoadingInteractionProgressData;
		_planeUnloadingInteractionProgress = lssStateMessage.PlaneUnloadingInteractionProgressData;
		_refuellingInteractionProgress = lssStateMessage.FuellingInteractionProgressData;
		_maintenanceInteractionProgress = lssStateMessage.MaintenanceInteractionProgressData;

		_showingBrokenInteraction = lssStateMessage.ShowingBrokenInteractionData;
		_showingRefuellingInteraction = lssStateMessage.ShowingRefuellingInteractionData;
		_showingLssLoadingInteraction = lssStateMessage.ShowingLssLoadingInteractionData;
		_showingLssUnloadingInteraction = lssStateMessage.ShowingLssUnloadingInteractionData;
		_showingMaintainanceInteraction = lssStateMessage.ShowingMaintainanceInteractionData;
		_showingPlaneLoadingInteraction = lssStateMessage.ShowingPlaneLoadingInteractionData;
		_showingPlaneUnloadingInteraction = lssStateMessage.ShowingPlaneUnloadingInteractionData;

		if(_showingRefuellingInteraction)
		{
			UpdateInteractionFill(_refuellingInteractionProgress);
		}
		else if(_showingMaintainanceInteraction)
		{
			UpdateInteractionFill(_maintenanceInteractionProgress);
		}
		else if(_showingPlaneLoadingInteraction)
		{
			UpdateInteractionFill(_planeLoadingInteractionProgress);
		}
		else if(_showingPlaneUnloadingInteraction)
		{
			UpdateInteractionFill(_planeUnloadingInteractionProgress);
		}

		_lssWaitTimer = lssStateMessage.LSSTimer;

		if (_showingRefuellingInteraction == false &&
			_showingMaintainanceInteraction == false &&
			_showingBrokenInteraction == false && 
			_showingPlaneLoadingInteraction == false &&
			_showingPlaneUnloadingInteraction == false &&
			_showingLssUnloadingInteraction == false && 
			_showingLssLoadingInteraction == false) 
		{
			StopInteraction (false);
		}

		FuelState = lssStateMessage.FuelStateData;
		MaintenanceState = lssStateMessage.MaintenanceStateData;
	}

	private LssStateMessage SerializeLss()
	{
		LssStateMessage lssStateMessage = new LssStateMessage () 
		{
			PositionData = transform.position,
			RotationData = transform.rotation,

			ShiftyPositionData = ShiftyInstance.transform.position,
			ShiftyRotationData = ShiftyInstance.transform.rotation,

			SwiftyPositionData = SwiftyInstance.transform.position,
			SwiftyRotationData = SwiftyInstance.transform.rotation,

			IsShiftyAnchored = _isShiftyAnchored,
			IsSwiftyAnchored = _isSwiftyAnchored,

			SWSCurrentPoint = BezierMoveInstance.currentPoint,
			ShiftySWSCurrentPoint = ShiftyInstance.BezierMoveInstance.currentPoint,
			SwiftySWSCurrentPoint = SwiftyInstance.BezierMoveInstance.currentPoint,

			IsWaitingForInteractionData = _isWaitingForInteraction,

			BrokenInteractionProgressData = _brokenInteractionProgress,
			LssLoadingInteractionProgressData = _lssLoadingInteractionProgress,
			LssUnloadingInteractionProgressData = _lssUnloadingInteractionProgress,
			PlaneLoadingInteractionProgressData = _planeLoadingInteractionProgress,
			PlaneUnloadingInteractionProgressData = _planeUnloadingInteractionProgress,
			FuellingInteractionProgressData = _refuellingInteractionProgress,
			MaintenanceInteractionProgressData = _maintenanceInteractionProgress,

			ShowingBrokenInteractionData = _showingBrokenInteraction,
			ShowingRefuellingInteractionData = _showingRefuellingInteraction,
			ShowingLssLoadingInteractionData = _showingLssLoadingInteraction,
			ShowingLssUnloadingInteractionData = _showingLssUnloadingInteraction,
			ShowingMaintainanceInteractionData = _showingMaintainanceInteraction,
			ShowingPlaneLoadingInteractionData = _showingPlaneLoadingInteraction,
			ShowingPlaneUnloadingInteractionData = _showingPlaneUnloadingInteraction,

			LssStateData = CurrentLssState,
			FsmActiveStateNameData = FsmStateMachine.ActiveStateName,
			FuelStateData = FuelState,
			MaintenanceStateData = MaintenanceState,
			LSSTimer = _lssWaitTimer,
			NavMeshAgentEnabled = NavMeshAgentInstance.enabled,
		};

		return lssStateMessage;
	}

	private void OnAndyFinishingActionCallback(AndyController.AndyInteraction andyInteraction)
	{
		if (andyInteraction == AndyController.AndyInteraction.PlaneUnloading) 
		{
			if(_planeUnloadingInteractionProgress < 1.0f)
			{
				TORBENIADebug.LogWarning ("[Lss:o] - Andy finished PLANE UNLOADING interaction for Lss.");
				StopInteraction (false);
			}
		} 
		else if (andyInteraction == AndyController.AndyInteraction.LssUnloading) 
		{
			if(_lssUnloadingInteractionProgress < 1.0f) 
			{
				BroadcastShardWideMetaInteractionEvent (MetaInteractionsManager.MetaInteraction.LssUnLoadingInteraction);
				ParseMetaInteractionMessage (MetaInteractionsManager.MetaInteraction.LssUnLoadingInteraction);

				TORBENIADebug.LogFormat ("[Lss:o] - Andy finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.LssUnLoadingInteraction);
			}
		} 
		else if (andyInteraction == AndyController.AndyInteraction.LssLoading) 
		{
			if (_lssLoadingInteractionProgress < 1.0f) 
			{
				BroadcastShardWideMetaInteractionEvent (MetaInteractionsManager.MetaInteraction.LssLoadingInteraction);
				ParseMetaInteractionMessage (MetaInteractionsManager.MetaInteraction.LssLoadingInteraction);

					TORBENIADebug.LogFormat ("[Lss:o] - Andy finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.LssLoadingInteraction);
			}
		} 
		else if (andyInteraction == AndyController.AndyInteraction.PlaneLoading) 
		{
			if (_planeLoadingInteractionProgress < 1.0f) 
			{
				TORBENIADebug.LogWarning ("[Lss:o] - Andy finished PLANE LOADING interaction for Lss.");
				StopInteraction (false);	
			}
		} 
		else if(andyInteraction == AndyController.AndyInteraction.LssRefuelling) 
		{
			if(_refuellingInteractionProgress < 1.0f)
			{
				TORBENIADebug.LogWarning("[Lss:o] - Andy finished Lss refuelling..");
				StopInteraction (false);
			}
		}
		else if(andyInteraction == AndyController.AndyInteraction.LssMaintenance) 
		{
			if(_maintenanceInteractionProgress < 1.0f)
			{
				TORBENIADebug.LogWarning("[Lss:o] - Andy finished Lss maintenance..");
				StopInteraction (false);
			}
		}
	}

	private void OnTillyFinishActionCallback(TillyController.TillyInteraction tillyInteraction)
	{
		if (tillyInteraction == TillyController.TillyInteraction.FixLss) 
		{
			if (_brokenInteractionProgress < 1.0f) 
			{
				BroadcastShardWideMetaInteractionEvent (MetaInteractionsManager.MetaInteraction.LssBrokenInteraction);
				ParseMetaInteractionMessage (MetaInteractionsManager.MetaInteraction.LssBrokenInteraction);

				TORBENIADebug.LogFormat ("[Lss:o] - Andy finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.LssBrokenInteraction);
			}
		}
	}

	private void GetNpcToFinishInteraction()
	{
		if(_showingPlaneUnloadingInteraction)
		{
			AndyController.Instance.AddJob (AndyController.AndyInteraction.PlaneUnloading);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Andy to finish PLANE UNLOADING interaction");
		}
		else if(_showingLssUnloadingInteraction)
		{
			AndyController.Instance.AddJob (AndyController.AndyInteraction.LssUnloading);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Andy to finish LSS UNLOADING  interaction");
		}
		else if(_showingLssLoadingInteraction)
		{
			AndyController.Instance.AddJob (AndyController.AndyInteraction.LssLoading);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Andy to finish LSS LOADING  interaction");
		}
		else if(_showingPlaneLoadingInteraction)
		{
			AndyController.Instance.AddJob (AndyController.AndyInteraction.PlaneLoading);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Andy to finish PLANE LOADING interaction");
		}
		else if(_showingRefuellingInteraction)
		{
			AndyController.Instance.AddJob (AndyController.AndyInteraction.LssRefuelling);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Andy to finish LSS refuelling interaction");
		}
		else if(_showingMaintainanceInteraction)
		{
			AndyController.Instance.AddJob (AndyController.AndyInteraction.LssMaintenance);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Andy to finish LSS Maintenance interaction");
		}
		else if(_showingBrokenInteraction)
		{
			TillyController.Instance.AddJob (TillyController.TillyInteraction.FixLss);
			TORBENIADebug.LogFormat ("[Lss:o] Ask Tilly to finish breakage interaction");
		}
	}

	private void ShowPlaneUnloadingInteraction(bool reset = true)
	{
		if (_planeUnloadingInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show plane unloading interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat ("[Lss:o] - Show plane unloading interaction, Resetting? {0}", 
			(reset && _showingPlaneUnloadingInteraction == false));

		if(reset && _showingPlaneUnloadingInteraction == false)
		{
			_showingPlaneUnloadingInteraction = true;
			_isWaitingForInteraction = true;		

			OpenPlaneCargoDoor ();
		}

		ShowInteractionBubble(PlaneUnloadingOHDLocalPosition, 
			ShowPlaneUnloadingOHDScene,
			MetaInteractionOHD.OHDType.MiniGame,
			PlaneUnloadingInteractionImage, reset);

		if(_showingPlaneUnloadingInteraction)
		{
			UpdateInteractionFill(_planeUnloadingInteractionProgress);
		}
	}

	private void ShowLssUnloadingInteraction(bool reset = true)
	{
		if (_lssUnloadingInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show lss unloading interaction after we're done.");
			return;
		}
	
		TORBENIADebug.LogFormat ("[Lss:o] - Show LSS unloading interaction, Resetting? {0}", 
			(reset && _showingLssUnloadingInteraction == false));

		if(reset && _showingLssUnloadingInteraction == false)
		{
			_showingLssUnloadingInteraction = true;
			_isWaitingForInteraction = true;

			#if !UNITY_ANDROID && !UNITY_IOS && !UNITY_XBOX360
			MasterAudio.PlaySound3DAndForget (TillyController.Instance.IsInSameRoom ? 
				SoundNames.AA_DIAL_TILLY_We_need_help_in_the_warehouse_right_away_v2.ToString() : 
				SoundNames.AA_DIAL_TILLY_We_need_help_in_the_warehouse_right_away_v2_AP.ToString(), transform);
			#endif
		}

		ShowInteractionBubble(LssUnloadingOHDLocalPosition, 
			ShowLssUnloadingOHDScene,
			MetaInteractionOHD.OHDType.SingleClick,
			LssUnloadingInteractionImage, 
			reset);
	}

	private void ShowLssLoadingInteraction(bool reset = true)
	{		
		if (_lssLoadingInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show lss loading interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat ("[Lss:o] - Show LSS Loading interaction, Resetting? : {0}", 
			(reset && _showingLssLoadingInteraction == false));

		if(reset && _showingLssLoadingInteraction == false)
		{
			_showingLssLoadingInteraction = true;
			_isWaitingForInteraction = true;

			if(TillyController.Instance.IsInSameRoom)
			{
				#if !UNITY_ANDROID && !UNITY_IOS && !UNITY_XBOX360
				MasterAudio.PlaySound3DAndForget(SoundNames.AA_DIAL_TILLY_Baggage_convayor_belt_is_ready.ToString(), transform);
				#endif
			}
		}

		ShowInteractionBubble(LssLoadingOHDLocalPosition, 
			ShowLssLoadingOHDScene,
			MetaInteractionOHD.OHDType.SingleClick,
			LssLoadingInteractionImage,
			reset);
	}

	private void ShowPlaneLoadingInteraction(bool reset = true)
	{
		if (_planeLoadingInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show plane loading interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat ("[Lss:o] - Show plane loading interaction, Resetting? : {0}", 
			(reset && _showingPlaneLoadingInteraction == false));

		if(reset && _showingPlaneLoadingInteraction == false)
		{
			_showingPlaneLoadingInteraction = true;
			_isWaitingForInteraction = true;		
		}

		ShowInteractionBubble(PlaneLoadingOHDLocalPosition, 
			ShowPlaneLoadingOHDScene,
			MetaInteractionOHD.OHDType.MiniGame,
			PlaneLoadingInteractionImage, reset);

		if(_showingPlaneLoadingInteraction)
		{
			UpdateInteractionFill(_planeLoadingInteractionProgress);
		}	
	}

	private void ShowLssFuellingInteraction(bool reset = true)
	{
		if (_refuellingInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show fueling interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat ("[Lss:o] - Show LSS refuelling interaction, Resetting? : {0}", 
			(reset && _showingRefuellingInteraction == false));

		if(reset && _showingRefuellingInteraction == false)
		{
			_showingRefuellingInteraction = true;
			_isWaitingForInteraction = true;		
		}

		ShowInteractionBubble(RefuelOHDLocalPosition, 
			ShowRefuelOHDScene, 
			MetaInteractionOHD.OHDType.MultiClickFlipped, 
			LssRequireFuelImage, reset);

		if(_showingRefuellingInteraction)
		{
			UpdateInteractionFill(_refuellingInteractionProgress);
		}
	}

	private void ShowLssMaintenanceInteraction(bool reset = true)
	{
		if (_maintenanceInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show maintainance interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat ("[Lss:o] - Show LSS maintenance interaction, Resetting? : {0}", 
			(reset && _showingMaintainanceInteraction == false));

		if(reset && _showingMaintainanceInteraction == false)
		{
			_showingMaintainanceInteraction = true;
			_isWaitingForInteraction = true;

			if(MaintenanceLiftManager.Instance != null)
			{
				MaintenanceLiftManager.Instance.AnimateUp ();
			}
		}

        LockLiftyToMaintenanceLiftStart();

        ShowInteractionBubble(MaintenanceOHDLocalPosition,
			ShowMaintenanceOHDScene,
			MetaInteractionOHD.OHDType.MultiClick,
			LssRequireMaintenanceImage, reset);
		
		if(_showingMaintainanceInteraction)
		{
			UpdateInteractionFill(_maintenanceInteractionProgress);
		}
	}

	private void ShowBrokenInteraction(bool reset = true)
	{
		if (_brokenInteractionProgress >= 1.0f) 
		{
			TORBENIADebug.Log ("[Lss:o] Attemted to show broken interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat ("[Lss:o] Show broken interaction, Resetting? : {0}", 
			(reset && _showingBrokenInteraction == false));

		if(reset && _showingBrokenInteraction == false)
		{
			_showingBrokenInteraction = true;
			_isWaitingForInteraction = true;

			PlaySmokeVfx (true);
			RogerController.Instance.PlayClipSomethingIsBroken ();
		}

		if (PlayerDataManager.Instance.HasSparePart()) 
		{
			ShowInteractionBubble (LiftyBreakageOHDLocalPosition, 
				ShowLiftyBreakageOHDScene, 
				MetaInteractionOHD.OHDType.Repair, 
				BreakingPartAvailableImage, 
				reset);
		} 
		else 
		{			
			ShowInteractionBubble (LiftyBreakageOHDLocalPosition, 
				ShowLiftyBreakageOHDScene, 
				MetaInteractionOHD.OHDType.Repair, 
				BreakingPartNotAvailableImage, 
				reset);

			MetaInteractionOHDInstance.SetInteractable (false);
		}
	}

	private void PlaySmokeVfx(bool state)
	{
		if(state)
		{
			SmokeParticleSystem.Play (true);
		} 
		else 
		{
			SmokeParticleSystem.Stop (true);
		}
	}
		
	private void OpenPlaneCargoDoor()
	{
		AirportManager.Instance.CurrentActivePlane.PlayOpenCargoDoorAnimation ();
		TORBENIADebug.Log ("[Lss:o] Opening cargo door to start plane unloading.");
	}

	private void ClosePlaneCargoDoor()
	{
		AirportManager.Instance.CurrentActivePlane.PlayCloseCargoDoorAnimation ();
		TORBENIADebug.Log ("[Lss:o] Closing cargo door because plane loading is complete.");
	}
		
	private void OnSuccessUsePart (ConsumeItemResult result)
	{
        var partItem = PlayerDataManager.Instance.GetInventoryItemById("Consumable_TillyPart");
        partItem.RemainingUses = 0;
        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState();
	}

	private void OnFailUsePart (PlayFabError error)
	{
		TORBENIADebug.LogWarningFormat ("LiftyShiftySwityCars.OnFailUsePart - Failed to use part.");
		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState ();
	}

	private void HandleLssShouldBreak()
	{
		if (CurrentLssState.HasFlag (LssState.DecideShouldBreak)) 
		{
			UpdateLssState (_shouldBreakValueThisFlow ? LssState.BreakDownOutsideAirport01 : LssState.DoNotBreakOutsideAirport01);
		}

		TORBENIADebug.LogFormat ("[Lss:o] Handle LssState should break: {0}. New Lss state is: {1}.", 
			_shouldBreakValueThisFlow, 
			CurrentLssState);
	}

	bool ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene sceneToHandleRequest)
	{
		if (PhotonNetwork.isMasterClient 
			&& 
			sceneToHandleRequest == ShardManager.Instance.DestinationScene) 
		{
			bool breakDecisionToReply = false;

			if (_lssShouldBreakDecision == DecisionState.DecisionTaken) 
			{
				breakDecisionToReply = _shouldBreakValueThisFlow;
			} 
			else 
			{
				breakDecisionToReply = UnityEngine.Random.Range (0f, 1f) < PercentageCarCanBreak;

				_shouldBreakValueThisFlow = breakDecisionToReply;
				_lssShouldBreakDecision = DecisionState.DecisionTaken;
			}

			RequestBoolDecisionReply reply = new RequestBoolDecisionReply()
			{
				AirportDecision = AirportDecision.ShouldLssBreak,
				BoolDecisionReply = breakDecisionToReply,
			};

			TORBENIADebug.LogFormat ("I am the MC of {0} - send a reply back. Lss Break: {1}.", 
				sceneToHandleRequest, 
				_shouldBreakValueThisFlow);

			CommManager.Instance.SendShardPublicMessage <RequestBoolDecisionReply>(reply);

			return true;
		}

		return false;
	}
}
