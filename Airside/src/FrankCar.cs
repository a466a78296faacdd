/*
 * Runs a networked catering-and-repair vehicle that stays alive across scene loads as a singleton,
 * reached through Instance. UpdateFrankState takes flag states from outside and routes them to the
 * food multi-click interaction, the break decision or the timed repair interaction. The break
 * decision comes from a random roll on the master client, or from a requested shard reply; Update
 * falls back to "no break" if no reply arrives within five seconds. Each food click adds 1/20
 * progress, is mirrored to other clients by a Photon RPC and hides catering meshes as progress
 * rises. Late joiners ask for state, and the master client answers with a private
 * FrankStateMessage. ResetDataBetweenPlaneLandings clears progress, flags and the decision before
 * each new landing.
 */
using System;
using TORBENIA.GeneralExtensions;
using TORBENIA.UnityExtensions;
using Photon;
using UnityEngine;

/// <summary>
/// Functionality for passing aeroplanes to restock the catering, broken meta interaction.
/// Mono singleton; meta interactions and car state persist between planes.
/// </summary>
public class FrankCar : MetaInteractionObject
{
	#region Constants

	/// <summary>
	/// Seconds that ShouldFrankBreak's request may stay unanswered before Update settles the
	/// decision as "do not break".
	/// </summary>
	private const float TIME_TO_WAIT_FOR_COMM_REPLY = 5f;
	/// <summary>
	/// Granted when the timed repair interaction runs out in Update and the OHD was clicked.
	/// </summary>
	private const int COINS_TO_ADD_PER_CLICK = 25;
	/// <summary>
	/// Granted, through batching, on every local food click.
	/// </summary>
	private const int COINS_TO_ADD_PER_MULTICLICK = 5;
	private const int AIRPORT_POINTS_TO_ADD_PER_CLICK = 0;
	/// <summary>
	/// Each click adds 1f/20 = 0.05 to foodInteractionProgress, so filling takes twenty clicks in
	/// total across all players.
	/// </summary>
	private const int TOTAL_INTERACTIONS_REQUIRED_TO_FILL_FOOD = 20;

	/// <summary>
	/// Passed as a string to PhotonView.RPC, so it must match the name of the [PunRPC] method
	/// below.
	/// </summary>
	private const string FOOD_INTERACTION_RPC = "FrankFoodInteractionRPC";

	private const string TILLY_PART_ITEM_ID = "Consumable_TillyPart";

	#endregion

	#region Animation Fields

	/// <summary>
	/// Hashed once, so each SetTrigger call avoids hashing the string again.
	/// </summary>
	private static readonly int FrankOpenDoorAnimationTrigger = Animator.StringToHash("OpenDoor");
	private static readonly int FrankCloseDoorAnimationTrigger = Animator.StringToHash("CloseDoor");

	#endregion

	#region Inspector Fields

	public Animator DoorAnimator;

	public Sprite FrankCateringImage;
	public Vector3 CateringOHDLocalPosition;

	public Vector3 BreakageOHDLocalPosition;

	public ParticleSystem SmokeParticleSystem;

	/// <summary>
	/// Flags value. UpdateFrankState keeps only the GoToBreakingSpot bit from the previous value
	/// and ORs the new state onto it.
	/// </summary>
	public FrankState CurrentFrankState = FrankState.None;
	
	public SceneConstants.Scene ShowFoodOHDScene;
	public SceneConstants.Scene ShowBreakingOHDScene;

	#endregion

	#region Properties

	public static FrankCar Instance { get { return instance; } }


	#endregion

	#region Private Fields

	/// <summary>
	/// Assigned in Awake, so the most recently awakened FrankCar is the one Instance returns.
	/// </summary>
	private static FrankCar instance;

	/// <summary>
	/// Result of the break decision for the current landing; read only once
	/// frankShouldBreakDecision is DecisionTaken.
	/// </summary>
	private bool shouldBreakValueThisFlow;
	private bool isWaitingForCommMessageReply;
	private float elapsedTimeWaitingForCommMessage;
	/// <summary>
	/// Moves from None to WaitingReply (request sent) to DecisionTaken, and is set back to None
	/// only by ResetDataBetweenPlaneLandings.
	/// </summary>
	private DecisionState frankShouldBreakDecision;

	/// <summary>
	/// True while a shown interaction waits for a local click; Update then hands the job to an NPC
	/// after MaxTimeToWaitUntilInteractionIsSkipped.
	/// </summary>
	private bool isWaitingForInteraction;

	// Catering fields
	private bool showingFoodInteraction; // Catering version
	/// <summary>
	/// Runs from 0 upward; 1 or more means catering is done, and it can pass 1 because
	/// IncrementFoodClick keeps adding after completion.
	/// </summary>
	private float foodInteractionProgress;

	// BrokenInteractionFields
	private bool showingBrokenInteraction; // Tilly Repair version
	private float brokenInteractionProgress;

	// catering indexing
	private float costPerCatering;

	/// <summary>
	/// Catering meshes keyed by VisualCatering.Index; built once by LoadCatering, and
	/// UpdateFrankVisuals relies on it being non-null.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, VisualCatering> orderedCatering;

	#endregion


	#region Methods

	protected override void Awake()
	{
		base.Awake();

		instance = this;

		DontDestroyOnLoad(gameObject);
		PhotonViewInstance.viewID = 503; // Hardcoding these for now.

		// Required for the food filling logic because the mesh is internal.
		LoadCatering();
	}

	protected override void Start()
	{
		base.Start();

		this.CheckReferenceSet(DoorAnimator);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Subscriptions are made here and removed in OnDisable, so a disabled car stops reacting
		// to NPC job completions.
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

		if (isWaitingForInteraction)
		{
			// Only runs while an interaction waits for its first click; the timeout clears the
			// flag before delegating, so the NPC job is requested once.
			ElapsedWaitingTime += Time.deltaTime;
			if (ElapsedWaitingTime > MaxTimeToWaitUntilInteractionIsSkipped)
			{
				isWaitingForInteraction = false; // Just in case.
				GetNpcToFinishInteraction();
			}
		}

		if (isWaitingForCommMessageReply)
		{
			// Timeout for the break decision request: the local client decides "no break", and
			// HandleFrankShouldBreak advances the state only if DecideShouldBreak is still set.
			elapsedTimeWaitingForCommMessage += Time.deltaTime;
			if (elapsedTimeWaitingForCommMessage > TIME_TO_WAIT_FOR_COMM_REPLY)
			{
				TORBENIADebug.LogFormat("Time elapsed so do not break Frank/use default value.");
				frankShouldBreakDecision = DecisionState.DecisionTaken;
				shouldBreakValueThisFlow = false;
				HandleFrankShouldBreak();
				elapsedTimeWaitingForCommMessage = 0f;
				isWaitingForCommMessageReply = false;
			}
		}

		//Check for the end of the interaction so we handle catching the vo end.
		if (!HasInteractionStarted)
		{
			return;
		}

		// Timed interaction, started by the repair click or a remote repair message; once it
		// passes TimeToAllowInteraction, StopInteraction clears HasInteractionStarted, so this
		// block stops after that frame.
		ElapsedInteractionAnimationTime += Time.deltaTime;
		if (ElapsedInteractionAnimationTime > TimeToAllowInteraction)
		{
			StopInteraction(InteractionWasClicked, AIRPORT_POINTS_TO_ADD_PER_CLICK, COINS_TO_ADD_PER_CLICK);
		}

		// Lerp clamps its factor to [0,1]. For example, with TimeToAllowInteraction 10 and 5 s
		// elapsed the fill is 0.5, and past 10 s it stays at 1.
		UpdateInteractionFill(Mathf.Lerp(0f, 1f, ElapsedInteractionAnimationTime / TimeToAllowInteraction));
	}


	/// <summary>
	/// Merges the new flag with the kept GoToBreakingSpot bit, then acts on the first matching flag
	/// in a fixed order: food, food finished, break decision, repair. Other bits of the previous
	/// state are dropped.
	/// </summary>
	public void UpdateFrankState(FrankState stateToUpdate)
	{
		var previousFrankState = CurrentFrankState;
		// Example: current GoToBreakingSpot|DecideShouldBreak updated with ShowBreakingInteraction
		// gives GoToBreakingSpot|ShowBreakingInteraction, which reaches ShowBrokenInteraction.
		var newState = (CurrentFrankState & FrankState.GoToBreakingSpot) // Save the position state.
		               | stateToUpdate;
		CurrentFrankState = newState;


		TORBENIADebug.LogFormat("[Frank:c] Past State : {0}, Current State : {1}", previousFrankState, newState);

		// Order matters: if several of these flags are set together, only the first branch that
		// matches runs.
		if (CurrentFrankState.HasFlag(FrankState.ShowFoodInteraction))
		{
			ShowFoodInteraction();
		}
		else if (CurrentFrankState.HasFlag(FrankState.FinishedFoodInteraction))
		{
			// Waiting for Frank to get catered, let Andy know he's ready. 
			AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.FrankReady);
		}
		else if (CurrentFrankState.HasFlag(FrankState.DecideShouldBreak))
		{
			ShouldFrankBreak();
		}
		else if (CurrentFrankState.HasFlag(FrankState.ShowBreakingInteraction))
		{
			ShowBrokenInteraction();
		}
		else
		{
			TORBENIADebug.LogWarningFormat("[Frank:c] FrankCar is not handling state update: {0}.", CurrentFrankState);
		}
	}

	[PunRPC]
	public void FrankFoodInteractionRPC(PhotonMessageInfo msgInfo)
	{
		if (msgInfo.sender.ID == PlayerAPI.Instance.PhotonViewInstance.viewID)
		{
			TORBENIADebug.LogWarning("Ignore RPCs from myself.");
		}

		// Passing false keeps the receiving client from sending the RPC on again, so one click
		// adds one increment on each client.
		IncrementFoodClick(false);
	}

	#endregion

	#region Overrides

	/// <summary>
	/// Food clicks grant batched coins, add progress and leave the button clickable for more
	/// clicks. Any other click disables the button, and a first repair click also spends a spare
	/// part, starts the timed interaction and tells the shard.
	/// </summary>
	protected override void OnClick()
	{
		base.OnClick();

		TORBENIADebug.LogWarning("[Frank:c] Clicked OHD - Disable button + start timer.");

		if (showingFoodInteraction)
		{
			PlayerDataManager.Instance.BatchToGrantCoinsAndAP(COINS_TO_ADD_PER_MULTICLICK, AIRPORT_POINTS_TO_ADD_PER_CLICK);
			IncrementFoodClick(true);
			return;
		}

		MetaInteractionOHDInstance.SetInteractable(false);
		InteractionWasClicked = true;

		if (showingBrokenInteraction && !HasInteractionStarted)
		{
			var part = PlayerDataManager.Instance.GetInventoryItemById(TILLY_PART_ITEM_ID);
			// Consumption finishes asynchronously through OnSuccessUsePart or OnFailUsePart; the
			// repair starts below without waiting for either.
			PlayerDataManager.Instance.UseConsumableItem(part.ItemInstanceId, OnSuccessUsePart, OnFailUsePart, 1);

			HasInteractionStarted = true;
			ElapsedInteractionAnimationTime = 0f;
			isWaitingForInteraction = false;

			TORBENIADebug.LogWarningFormat("[Frank:c] - Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction);
			// Other clients receive this through ParseMetaInteractionMessage, which marks their
			// repair as started too, so the timer runs on every client.
			BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction, 0f);
		}
	}

	/// <summary>
	/// Clears per-landing progress and flags. LoadCatering re-shows every mesh, and
	/// UpdateFrankVisuals at progress 0 computes remaining 1 / costPerCatering = mesh count, so all
	/// meshes stay visible.
	/// </summary>
	protected override void ResetDataBetweenPlaneLandings()
	{
		base.ResetDataBetweenPlaneLandings();

		TORBENIADebug.LogFormat("[Frank:c] - Reset data before plane lands.");

		foodInteractionProgress = 0f;
		brokenInteractionProgress = 0f;
		elapsedTimeWaitingForCommMessage = 0f;

		showingFoodInteraction = false;
		isWaitingForInteraction = false;
		showingBrokenInteraction = false;

		shouldBreakValueThisFlow = false;
		isWaitingForCommMessageReply = false;


		LoadCatering();
		if (SmokeParticleSystem != null)
		{
			SmokeParticleSystem.Stop();
		}

		if (DoorAnimator != null)
		{
			DoorAnimator.SetTrigger(FrankCloseDoorAnimationTrigger);
		}

		UpdateFrankVisuals();
		// Assigned directly rather than through UpdateFrankState, so nothing is dispatched and the
		// kept GoToBreakingSpot bit is cleared as well.
		CurrentFrankState = FrankState.None;
		frankShouldBreakDecision = DecisionState.None;
	}

	/// <summary>
	/// Passing reset false only redraws the bubble, without replaying the door, sounds or waiting
	/// flags a first showing triggers.
	/// </summary>
	protected override void OnRoomActivated()
	{
		base.OnRoomActivated();

		if (CurrentFrankState.HasFlag(FrankState.ShowFoodInteraction))
		{
			ShowFoodInteraction(false);
		}

		if (CurrentFrankState.HasFlag(FrankState.ShowBreakingInteraction))
		{
			ShowBrokenInteraction(false);
		}
	}

	/// <summary>
	/// Tries each message type in turn: flow state request, meta interaction, break decision
	/// request, break decision reply. A meta interaction message does not return, so the later
	/// checks still run on the same bytes.
	/// </summary>
	protected override void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
	{
		base.OnPublicMessageReceived(channel, sender, bytes);

		RequestLandingFlowStateMessage requestFlowMessage = CommUtil.DeserializeMessage<RequestLandingFlowStateMessage>(bytes);
		if (requestFlowMessage != null)
		{
			// This is a request for frank status info from a new joiner.
			// Only master client should respond.
			if (PhotonNetwork.isMasterClient && !IsWaitingForAirportFlowReply)
			{
				TORBENIADebug.Log("[Frank:c] - I am the MC - I should send Frank info.");
				// Send frank info
				CommManager.Instance.SendPrivateMessage(sender, SerializeFrank());
			}

			return;
		}

		MetaInteractionMessage metaInteractionMessage = CommUtil.DeserializeMessage<MetaInteractionMessage>(bytes);
		if (metaInteractionMessage != null)
		{
			// This is an interaction message!
			ParseMetaInteractionMessage(metaInteractionMessage.MetaInteraction);
		}

		RequestDecisionMessage requestDecisionMessage = CommUtil.DeserializeMessage<RequestDecisionMessage>(bytes);
		if (requestDecisionMessage != null &&
		    requestDecisionMessage.AirportDecision == AirportDecision.ShouldFrankBreak)
		{
			// The reply goes out only if this client is master and the requested scene is
			// ShardManager's destination scene.
			ReplyToRequestDecisionMessageIfMc(requestDecisionMessage.SceneToReply);
			return;
		}

		RequestBoolDecisionReply boolDecisionReply = CommUtil.DeserializeMessage<RequestBoolDecisionReply>(bytes);
		if (boolDecisionReply != null &&
		    boolDecisionReply.AirportDecision == AirportDecision.ShouldFrankBreak)
		{
			// Any client receiving the reply records it, including clients that never sent a
			// request, so later ShouldFrankBreak calls reuse it.
			frankShouldBreakDecision = DecisionState.DecisionTaken;
			shouldBreakValueThisFlow = boolDecisionReply.BoolDecisionReply;
			HandleFrankShouldBreak();
			TORBENIADebug.LogFormat("Received reply. Break Frank: {0}.", boolDecisionReply.BoolDecisionReply);
			return;
		}
	}

	/// <summary>
	/// Mirrors interactions finished or started elsewhere. It is ignored while a local timed
	/// interaction runs. A food message ends local catering without reward, and a repair message
	/// starts the timed repair here too.
	/// </summary>
	protected override void ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction metaInteraction)
	{
		base.ParseMetaInteractionMessage(metaInteraction);

		if (metaInteraction == MetaInteractionsManager.MetaInteraction.FrankFoodInteraction || metaInteraction == MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction)
		{
			if (HasInteractionStarted)
			{
				TORBENIADebug.LogWarning("[Frank:c] - Received message - Interaction already started.");
				return;
			}

			if (metaInteraction == MetaInteractionsManager.MetaInteraction.FrankFoodInteraction)
			{
				TORBENIADebug.LogWarning("[Frank:c] - Received message - Someone completed food actions...");

				// Stop the interacting so the local player doesn't get a reward.
				if (foodInteractionProgress < 1)
				{
					// Passing false grants no reward. StopInteraction also forces progress to 1,
					// so a repeated message reaches the "already done" branch.
					StopInteraction(false);

					AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.FrankReady);
				}
				else
				{
					TORBENIADebug.LogWarning("[Frank:c] - Ignoring Message, I'm already done.");
				}

				return;
			}

			if (metaInteraction == MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction)
			{
				TORBENIADebug.LogWarning("[Frank:c] - Received message - Someone started broken timer...");

				if (brokenInteractionProgress < 1)
				{
					ShowBrokenInteraction();
					HasInteractionStarted = true;
					isWaitingForInteraction = false;
				}
				else
				{
					TORBENIADebug.LogWarning("[Frank:c] - Ignoring Message, I'm already done.");
				}

				return;
			}
		}
	}

	/// <summary>
	/// Keeps only the latest FrankStateMessage bytes per sender channel, and only while waiting for
	/// a flow reply.
	/// </summary>
	protected override void OnPrivateMessageReceived(string channel, byte[] bytes)
	{
		base.OnPrivateMessageReceived(channel, bytes);

		FrankStateMessage message = CommUtil.DeserializeMessage<FrankStateMessage>(bytes);
		if (message != null && IsWaitingForAirportFlowReply)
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
	/// Only the reply from AirportManager's AcceptingRepliesBy is applied. Clear then drops any
	/// other buffered replies, and the waiting flag stops further storing.
	/// </summary>
	protected override void CheckIfStateReceived()
	{
		base.CheckIfStateReceived();

		if (ReceivedStates.ContainsKey(AirportManager.Instance.AcceptingRepliesBy))
		{
			IsWaitingForAirportFlowReply = false;
			DeserializeFrankState(ReceivedStates[AirportManager.Instance.AcceptingRepliesBy]);
			ReceivedStates.Clear();
		}
	}

	/// <summary>
	/// HasInteractionStarted is cleared before the base call, so Update stops the timed
	/// interaction. The food branch forces progress to 1, and StopFillingFood's state update
	/// signals FrankReady. The repair branch sets GoToGarage directly without dispatch.
	/// </summary>
	protected override void StopInteraction(bool grantCoints, int airportPointsToGrant = 0, int coinsToGrant = 0)
	{
		TORBENIADebug.LogFormat("[Frank:c] -StopInteraction() - Grant Coins - {0} APs: {1}. Coins: {2}. Current Frank state is: {3}", grantCoints, airportPointsToGrant, coinsToGrant, CurrentFrankState);

		HasInteractionStarted = false;

		// Grant the player coins!
		base.StopInteraction(grantCoints, airportPointsToGrant, coinsToGrant);

		if (showingFoodInteraction)
		{
			foodInteractionProgress = 1f;
			showingFoodInteraction = false;
			StopFillingFood();

			UpdateFrankVisuals(); // So if we change/back we see the final result.
			PlayerDataManager.Instance.GrantBatchedCoinsAndAP(); // For the weird case where we finish with some catering left.
		}

		if (showingBrokenInteraction)
		{
			brokenInteractionProgress = 1f;
			showingBrokenInteraction = false;
			PlaySmokeVfx(false);

			// Frank is ready to drive off.
			CurrentFrankState = FrankState.GoToGarage;

			RogerController.Instance.PlayClipSomethingIsFixed();
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Snapshot sent to a late joiner: position, FSM state name, path point, state flags,
	/// interaction flags, progress and both timers.
	/// </summary>
	private FrankStateMessage SerializeFrank()
	{
		FrankStateMessage msg = new FrankStateMessage
		{
			// Position data
			PositionData = transform.position,
			RotationData = transform.rotation,
			IsWaitingForInteractionData = isWaitingForInteraction,

			// Interaction data
			ShowingFoodInteractionData = showingFoodInteraction,
			FoodInteractionProgressData = foodInteractionProgress,
			ShowingBrokenInteractionData = showingBrokenInteraction,
			BrokenInteractionProgressData = brokenInteractionProgress,

			FrankStateData = CurrentFrankState,

			FsmActiveStateNameData = FsmStateMachine.ActiveStateName,
			SWSCurrentPoint = BezierMoveInstance.currentPoint,

			ElapsedWaitingTimeData = ElapsedWaitingTime,
			ElapsedInteractionAnimationTimeData = ElapsedInteractionAnimationTime,
			HasInteractionStartedData = HasInteractionStarted,
		};

		return msg;
	}

	/// <summary>
	/// Applies a master client snapshot. UpdateFrankState dispatches before the interaction fields
	/// are copied, so any Show call it makes sees this client's previous flags, which are then
	/// overwritten.
	/// </summary>
	private void DeserializeFrankState(byte[] messageBytes)
	{
		FrankStateMessage message = new FrankStateMessage(messageBytes);

		TORBENIADebug.LogWarningFormat("[Frank:c] - Received state RPC. {0}.", message);
		LastStateReceived = message.ToString();

		PlaySmokeVfx(false);

		// Warp moves the NavMeshAgent without pathing, so the car appears directly at the master
		// client's position.
		NavMeshAgentInstance.Warp(message.PositionData);
		transform.rotation = message.RotationData;

		FSMActiveStateName = message.FsmActiveStateNameData;
		UpdateFsmState(message.FsmActiveStateNameData);
		UpdateFrankState(message.FrankStateData);
		BezierMoveInstance.currentPoint = message.SWSCurrentPoint;

		isWaitingForInteraction = message.IsWaitingForInteractionData;

		showingFoodInteraction = message.ShowingFoodInteractionData;
		foodInteractionProgress = message.FoodInteractionProgressData;
		showingBrokenInteraction = message.ShowingBrokenInteractionData;
		brokenInteractionProgress = message.BrokenInteractionProgressData;

		ElapsedWaitingTime = message.ElapsedWaitingTimeData;
		ElapsedInteractionAnimationTime = message.ElapsedInteractionAnimationTimeData;
		HasInteractionStarted = message.HasInteractionStartedData;

		if (showingFoodInteraction)
		{
			UpdateInteractionFill(foodInteractionProgress);
		}

		UpdateFrankVisuals();

		// With neither interaction showing, this clears any local timed interaction without
		// reward, so a joiner does not keep running a timer the master no longer has.
		if (!showingFoodInteraction && !showingBrokenInteraction)
		{
			StopInteraction(false);
		}
	}

	/// <summary>
	/// Returns true only when this client is master for the given scene. A stored decision is
	/// repeated so every request in a flow gets the same answer. Otherwise it rolls: with
	/// PercentageCarCanBreak 0.3, a roll of 0.25 means break and 0.4 means no break.
	/// </summary>
	private bool ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene sceneToHandleRequest)
	{
		if (PhotonNetwork.isMasterClient && sceneToHandleRequest == ShardManager.Instance.DestinationScene)
		{
			bool hasFrankBrokeAlready = false;
			if (frankShouldBreakDecision == DecisionState.DecisionTaken)
			{
				// This is weird, we need to get up to speed.
				hasFrankBrokeAlready = shouldBreakValueThisFlow;
			}
			else
			{
				hasFrankBrokeAlready = UnityEngine.Random.Range(0f, 1f) < PercentageCarCanBreak;
				shouldBreakValueThisFlow = hasFrankBrokeAlready;
				frankShouldBreakDecision = DecisionState.DecisionTaken;
			}

			RequestBoolDecisionReply reply = new RequestBoolDecisionReply
			{
				AirportDecision = AirportDecision.ShouldFrankBreak,
				BoolDecisionReply = hasFrankBrokeAlready
			};

			TORBENIADebug.LogFormat("I am the MC of {0} - send a reply back. Frank Break: {1}.", sceneToHandleRequest, shouldBreakValueThisFlow);
			// Broadcast to the whole shard, so every listener records the same decision, not just
			// the requester.
			CommManager.Instance.SendShardPublicMessage(reply);

			return true;
		}

		return false;
	}

	#region Interaction Request-ers.

	/// <summary>
	/// Hands an unclicked interaction to an NPC job: food goes to AndyController and repair to
	/// TillyController. Nothing happens if neither interaction is showing.
	/// </summary>
	private void GetNpcToFinishInteraction()
	{
		if (showingFoodInteraction)
		{
			// Voice over no worries. Andy can finish it for you. 
			AndyController.Instance.AddJob(AndyController.AndyInteraction.FrankFood);
			TORBENIADebug.LogFormat("[Frank:c] Ask Andy to finish food interaction");
		}
		else if (showingBrokenInteraction)
		{
			TillyController.Instance.AddJob(TillyController.TillyInteraction.FixFrank);
			TORBENIADebug.LogFormat("[Frank:c] Ask Tilly to finish breakage interaction");
		}
	}

	private void OnAndyFinishingActionCallback(AndyController.AndyInteraction andyInteraction)
	{
		// The progress check ignores a job that finishes after catering is already complete;
		// StopInteraction(false) grants no reward.
		if (andyInteraction == AndyController.AndyInteraction.FrankFood && foodInteractionProgress < 1)
		{
			TORBENIADebug.LogWarning("[Frank:c] - Andy finished food interaction for Frank.");
			StopInteraction(false);
		}
	}

	private void OnTillyFinishActionCallback(TillyController.TillyInteraction tillyInteraction)
	{
		// Broadcasts the repair and also applies it locally through ParseMetaInteractionMessage,
		// which starts the timed repair unless one is already running.
		if (tillyInteraction == TillyController.TillyInteraction.FixFrank && brokenInteractionProgress < 1)
		{
			BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction);

			ParseMetaInteractionMessage(MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction);

			TORBENIADebug.LogFormat("[Frank:c] - Tilly finished {0}, -> Firing shard message for {0}.", MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction);
		}
	}

	#endregion

	#region Catering

	/// <summary>
	/// Returns early once catering is complete. The first call with reset opens the door, plays the
	/// lift sound and starts the skip timer. Later calls, such as on room activation, only redraw
	/// the bubble and its fill.
	/// </summary>
	private void ShowFoodInteraction(bool reset = true)
	{
		if (foodInteractionProgress >= 1)
		{
			TORBENIADebug.Log("[Frank:c] Attempted to show food interaction, but we're done.");
			return;
		}

		TORBENIADebug.LogFormat("[Frank:c]Show food interaction, Resetting? : {0}", reset && !showingFoodInteraction);
		if (reset && !showingFoodInteraction)
		{
			showingFoodInteraction = true;
			isWaitingForInteraction = true;

			DoorAnimator.SetTrigger(FrankOpenDoorAnimationTrigger);
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(SoundNames.AA_Vehicles_Frank_Crate_LiftRaise.ToString(), gameObject.transform);
		}

		ShowInteractionBubble(
			CateringOHDLocalPosition,
			ShowFoodOHDScene,
			MetaInteractionOHD.OHDType.MultiClick,
			FrankCateringImage,
			reset);

		if (showingFoodInteraction)
		{
			UpdateInteractionFill(foodInteractionProgress);
		}
	}

	private void StopFillingFood()
	{
		TORBENIADebug.Log("[Frank:c] - Finished Food Interaction");
		// The new state makes UpdateFrankState signal AirportFlowState.FrankReady.
		UpdateFrankState(FrankState.FinishedFoodInteraction);
		DoorAnimator.SetTrigger(FrankCloseDoorAnimationTrigger);
		DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(SoundNames.AA_Vehicles_Frank_CrateDoorClose_LiftLower.ToString(), gameObject.transform);
	}

	/// <summary>
	/// wasAlreadyFull makes completion fire once, even though late clicks and RPCs keep adding.
	/// Example: the click taking progress from 0.95 to 1.0 stops the interaction, signals
	/// FrankReady and broadcasts; a further click to 1.05 only refreshes visuals.
	/// </summary>
	private void IncrementFoodClick(bool shouldSendRPC)
	{
		bool wasAlreadyFull = foodInteractionProgress >= 1;
		foodInteractionProgress += (1f / TOTAL_INTERACTIONS_REQUIRED_TO_FILL_FOOD);

		TORBENIADebug.LogWarningFormat("[Frank:c] - Current catering progress is: {0} ", foodInteractionProgress);

		UpdateFrankVisuals();
		UpdateInteractionFill(foodInteractionProgress);

		if (!wasAlreadyFull && foodInteractionProgress >= 1)
		{
			StopInteraction(false);

			// Waiting for Frank to get catered, let Andy know he's ready. 
			AirportManager.Instance.UpdateAirportFlowState(AirportFlowState.FrankReady);

			BroadcastShardWideMetaInteractionEvent(MetaInteractionsManager.MetaInteraction.FrankFoodInteraction, foodInteractionProgress);
		}

		if (shouldSendRPC)
		{
			PhotonViewInstance.RPC(FOOD_INTERACTION_RPC, PhotonTargets.Others);
		}
	}

	/// <summary>
	/// With 4 meshes, costPerCatering is 0.25. Progress 0.3 leaves 0.7, floor(0.7 / 0.25) = 2, so
	/// meshes with Index 0 and 1 show. Progress above 1 gives a negative count, which the clamp
	/// turns into 0.
	/// </summary>
	private void UpdateFrankVisuals()
	{
		float fractionRemaining = 1 - foodInteractionProgress;

		int cateringToShow = Mathf.FloorToInt(fractionRemaining / costPerCatering);
		cateringToShow = Mathf.Clamp(cateringToShow, 0, orderedCatering.Count);

		// Show all catering with an index less than 'cateringToShow'
		foreach (var kvp in orderedCatering)
		{
			kvp.Value.gameObject.SetActive(kvp.Key < cateringToShow);
		}
	}

	/// <summary>
	/// Load Frank's catering and show all of it.
	/// </summary>
	private void LoadCatering()
	{
		// The dictionary is built only on the first call; later calls just reactivate every mesh.
		if (orderedCatering == null)
		{
			// Group Catering by index.
			// We should have a behaviour that handles this, but the catering isn't in its own game object, which is why we need this GROSS code.
			VisualCatering[] foundCatering = GetComponentsInChildren<VisualCatering>();
			orderedCatering = new System.Collections.Generic.Dictionary<int, VisualCatering>(foundCatering.Length);
			foreach (VisualCatering c in foundCatering)
			{
				if (orderedCatering.ContainsKey(c.Index))
				{
					TORBENIADebug.LogError(string.Format("There are multipled catering with index: {0}.", c.Index));
					return;
				}

				orderedCatering.Add(c.Index, c);
			}

			// For example, 4 meshes give 0.25 progress per mesh.
			costPerCatering = 1f / orderedCatering.Count;
		}

		foreach (var kvp in orderedCatering)
		{
			kvp.Value.gameObject.SetActive(true);
		}
	}

	#endregion

	#region Broken

	/// <summary>
	/// Advances only while DecideShouldBreak is still set, so replies that arrive after the state
	/// has moved on only update the stored decision.
	/// </summary>
	private void HandleFrankShouldBreak()
	{
		if (CurrentFrankState.HasFlag(FrankState.DecideShouldBreak))
		{
			UpdateFrankState(shouldBreakValueThisFlow ? FrankState.GoToBreakingSpot : FrankState.AllowFoodInteraction);
		}

		TORBENIADebug.LogFormat("[Frank:c] Handle Frank should break: {0}. New Frank state is: {1}.", shouldBreakValueThisFlow, CurrentFrankState);
	}

	/// <summary>
	/// Same reset rules as ShowFoodInteraction. The bubble image depends on whether the player
	/// holds a spare part; without one, the bubble is made non-clickable so OnClick cannot try to
	/// spend a part.
	/// </summary>
	private void ShowBrokenInteraction(bool reset = true)
	{
		if (brokenInteractionProgress >= 1)
		{
			TORBENIADebug.Log("[Frank:c] Attempted to show broken interaction after we're done.");
			return;
		}

		TORBENIADebug.LogFormat("[Frank:c] Show broken interaction, Resetting? : {0}", reset && !showingBrokenInteraction);
		if (reset && !showingBrokenInteraction)
		{
			showingBrokenInteraction = true;
			isWaitingForInteraction = true;

			// The dialogue line variant depends on whether TillyController reports being in the
			// same room.
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget((TillyController.Instance.IsInSameRoom ? SoundNames.AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield : SoundNames.AA_DIAL_TILLY_we_need_someone_to_deliver_a_spare_part_to_the_airfield_AP).ToString(), gameObject.transform);

			PlaySmokeVfx(true);
			// Play Roger's "Something is broken" vo
			RogerController.Instance.PlayClipSomethingIsBroken();
		}

		if (PlayerDataManager.Instance.HasSparePart())
		{
			ShowInteractionBubble(
				BreakageOHDLocalPosition,
				ShowBreakingOHDScene,
				MetaInteractionOHD.OHDType.Repair,
				BreakingPartAvailableImage,
				reset);
		}
		else
		{
			ShowInteractionBubble(
				BreakageOHDLocalPosition,
				ShowBreakingOHDScene,
				MetaInteractionOHD.OHDType.Repair,
				BreakingPartNotAvailableImage,
				reset);

			MetaInteractionOHDInstance.SetInteractable(false);
		}
	}

	private void PlaySmokeVfx(bool state)
	{
		// State indicates play or not.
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
	/// After a successful use, the local item is marked as having no uses left and the HUD part
	/// display is refreshed; on failure only the HUD is refreshed.
	/// </summary>
	private void OnSuccessUsePart(PlayFab.ClientModels.ConsumeItemResult result)
	{
		var part = PlayerDataManager.Instance.GetInventoryItemById(TILLY_PART_ITEM_ID);
		part.RemainingUses = 0;
		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState(); // We should use the SparePartUI instead.
	}

	private void OnFailUsePart(PlayFab.PlayFabError error)
	{
		TORBENIADebug.LogWarningFormat("FrankCar.OnFailUsePart - Failed to use part.");
		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState(); // We should use the SparePartUI instead.
	}

	/// <summary>
	/// The master client decides and replies at once. A client that already holds a decision reuses
	/// it. Otherwise a request is sent and Update's five-second timeout covers a missing answer.
	/// </summary>
	private void ShouldFrankBreak()
	{
		if (ReplyToRequestDecisionMessageIfMc(SceneConstants.Scene.Airfield))
		{
			// We handled the request for an answer.
			HandleFrankShouldBreak();
		}
		else
		{
			if (frankShouldBreakDecision == DecisionState.DecisionTaken)
			{
				// We got an answer at some point and can continue!
				HandleFrankShouldBreak();
			}
			else
			{
				// No one's made a decision yet.
				TORBENIADebug.Log("[Frank:c] Frank state was none - so sending a request decision message.");
				isWaitingForCommMessageReply = true;
				frankShouldBreakDecision = DecisionState.WaitingReply;

				RequestDecisionMessage message = new RequestDecisionMessage
				{
					AirportDecision = AirportDecision.ShouldFrankBreak,
					SceneToReply = SceneConstants.Scene.Airfield
				};

				CommManager.Instance.SendShardPublicMessage(message);
			}
		}
	}

	#endregion

	#endregion
}
