/*
 * Drives a NavMeshAgent on the FSM owner toward a target transform and fires EventOnArrival once
 * the agent is within 0.75 units of it. OnEnter picks the target and the agent, and subscribes to
 * the ShardManager room events. The target comes from NavTarget through NavHelper, or else is
 * whatever TargetTransform already holds. OnExit removes those subscriptions. OnUpdate first waits
 * out DelayBeforeLeaving, then holds while a room transition starts and for three seconds after
 * room activation. After that it requests the path whenever the agent has none or a stale one.
 * Room transitions and arrival clear the agent's path, so the next unblocked update asks for it
 * again.
 */
using System;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory( ActionCategory.AI )]
    public class SetAgentDestination : FsmStateAction
	{
		/// <summary>
		/// Seconds OnUpdate waits after OnRoomActivated before pathing resumes; the check is strict
		/// greater-than, so pathing resumes on the first frame past 3 seconds.
		/// </summary>
		protected const float TIME_TO_WAIT_AFTER_ROOM_ACTIVATED = 3f;


		#region Public Variables

        [Tooltip("Use this in editor only to show more logs while troubleshooting.")]
        public bool ShowDebug;
        [RequiredField]
        [CheckForComponent( typeof( NavMeshAgent ) )]
        [Tooltip( "The Game Object to work with. NOTE: The Game Object must have a NavMeshAgent component attached." )]
        public FsmOwnerDefault FsmOwnerGameObject;
        [Tooltip( "Trigger event when we arrive at destination." )]
        public FsmEvent EventOnArrival;
        /// <summary>
        /// When None, OnEnter keeps TargetTransform as it is, so a subclass must assign it before
        /// calling base.OnEnter.
        /// </summary>
        public NavHelper.NavTarget NavTarget;
        /// <summary>
        /// Seconds from OnEnter before any path is requested; with 0 pathing can start on the first
        /// update.
        /// </summary>
        public float DelayBeforeLeaving;
        /// <summary>
        /// Phase read by OnUpdate; it is overwritten on Awake, Reset and every OnEnter, so an
        /// inspector value does not survive entry.
        /// </summary>
        public SetDestinationState SetDestinationStateInstance;

		#endregion

		
		#region Protected Variables

		protected float ElapsedTime;
        /// <summary>
        /// Counts only while in WaitingRoomLoading and is zeroed by OnRoomActivated.
        /// </summary>
        protected float ElapsedTimeSinceRoomActivation;
        protected Transform TargetTransform;
		protected bool WaitForRoomActivation;
        protected NavMeshAgent NavMeshAgentInstance;

		#endregion

		#region Action Methods

		/// <summary>
		/// When the owner target is null, NavMeshAgentInstance keeps whatever it held before; if
		/// that is null, SetDestination logs and finishes the action.
		/// </summary>
		protected void _getAgent()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget( FsmOwnerGameObject );

			if ( go == null )
			{
				return;
			}

			NavMeshAgentInstance = go.GetComponent<NavMeshAgent>();
		}

		/// <summary>
		/// Once the initial delay has passed, only PauseBeforeRoomTransition and WaitingRoomLoading
		/// block pathing; the other values fall through to the agent checks.
		/// </summary>
		public enum SetDestinationState
		{
			None = 0,
			WaitingInitialDelay,
			PauseBeforeRoomTransition,
			WaitingRoomLoading,
            Normal
		}

		public override void Reset()
		{
			ElapsedTime = 0f;
			FsmOwnerGameObject = null;
			ElapsedTimeSinceRoomActivation = 0;
			NavTarget = NavHelper.NavTarget.None;
			SetDestinationStateInstance = SetDestinationState.None;
		}

		public override void Awake()
		{
			base.Awake();
			SetDestinationStateInstance = SetDestinationState.None;
		}

		public override void OnEnter()
		{
			// Each entry is a new trip: the delay counts from now, and the room events are heard
			// until OnExit removes them.
			ElapsedTime = 0f;
			SetDestinationStateInstance = SetDestinationState.None;
			ShardManager.OnRoomActivated += OnRoomActivated;
			ShardManager.OnStartingRoomTransition += OnStartingRoomTransition;

			if ( NavTarget == NavHelper.NavTarget.None )
			{
				TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnEnter() - Nav target is not set. Using TargetTransform", Owner.name );
			}
			else
			{
				// This lookup replaces any TargetTransform a subclass set, which is why subclasses
				// that set the transform force NavTarget to None.
				TargetTransform = NavHelper.Instance.GetNavTransform( NavTarget );

				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnEnter() - Setting target transform to {1}", Owner.name, TargetTransform );
				}
			}

			_getAgent();
		}


		#endregion
		
		#region Update Methods

		public override void OnUpdate()
		{
			base.OnUpdate();
			// ElapsedTime keeps growing after the delay, so the delay applies once per entry.
			// Example: a delay of 2 with 0.5 s frames returns at 0.5, 1.0 and 1.5, then continues
			// at 2.0. A room event that arrives during the delay is overwritten on the next frame.
			ElapsedTime += Time.deltaTime;

			if ( ElapsedTime < DelayBeforeLeaving )
			{
				SetDestinationStateInstance = SetDestinationState.WaitingInitialDelay;
				return;
			}

			if ( SetDestinationStateInstance == SetDestinationState.PauseBeforeRoomTransition )
			{
				return;
			}

			if ( SetDestinationStateInstance == SetDestinationState.WaitingRoomLoading )
			{
				// With 0.5 s frames the counter reaches 3.0 on the sixth frame, which is not over
				// 3. It switches to Normal on the seventh, and because this branch returns, the
				// path is requested on the frame after.
				ElapsedTimeSinceRoomActivation += Time.deltaTime;
				if ( ElapsedTimeSinceRoomActivation > TIME_TO_WAIT_AFTER_ROOM_ACTIVATED )
				{
					SetDestinationStateInstance = SetDestinationState.Normal;
				}

				return;
			}
			
			if (ShowDebug)
			{
				TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnUpdate() - Path status is: {1}.", Owner.name, NavMeshAgentInstance.pathStatus );
			}

			// After ResetNav from a room transition or an arrival, hasPath is false, so this
			// branch asks for the path again.
			if ( !NavMeshAgentInstance.hasPath && !NavMeshAgentInstance.pathPending )
			{
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnUpdate() - Setting destination for the first time. HasPath: {1}. Path Pending: {2}", Owner.name, NavMeshAgentInstance.hasPath, NavMeshAgentInstance.pathPending );
				}

				SetDestination();
			}
			else if ( NavMeshAgentInstance.isPathStale )
			{
				TORBENIADebug.LogWarningFormat( "{0} SetAgentDestination.OnUpdate() - Path was stale. Resetting and trying again.", Owner.name );
				SetDestination();
			}
			else
			{
				// Arrival is decided by straight-line distance to the target, not by the agent's
				// remainingDistance; the distance log below still runs on the arrival frame.
				float distance = Vector3.Distance( NavMeshAgentInstance.transform.position, TargetTransform.position );
				if ( distance < 0.75f )
				{
					if (ShowDebug)
					{
						TORBENIADebug.LogFormat( "{0} - SetAgentDestination - READY. Firing ready event - Remaining distance is: {1}", Owner.name, NavMeshAgentInstance.remainingDistance  );
					}

					// The path is cleared before the event fires, so the agent is already stopped
					// when the FSM reacts.
					ResetNav();
					Fsm.Event( EventOnArrival );
				}
			
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnUpdate() - Remaining distance is: {1}", Owner.name, distance );
				}
			}
		}

		#endregion

		#region Class Methods

		public override void OnExit()
        {
            base.OnExit();
			ShardManager.OnRoomActivated -= OnRoomActivated;
			ShardManager.OnStartingRoomTransition -= OnStartingRoomTransition;
		}

		/// <summary>
		/// Stops the agent at once; OnUpdate then returns early until OnRoomActivated moves the
		/// state on.
		/// </summary>
		protected void OnStartingRoomTransition()
		{
			ResetNav();

			SetDestinationStateInstance = SetDestinationState.PauseBeforeRoomTransition;
		}

		protected void OnRoomActivated()
		{
			ElapsedTimeSinceRoomActivation = 0f;
			SetDestinationStateInstance = SetDestinationState.WaitingRoomLoading;
        }

        /// <summary>
        /// Finishes the action if the target or the agent is missing. An agent off the NavMesh is
        /// left untouched, and OnUpdate retries on every frame while it has no path.
        /// </summary>
        protected void SetDestination()
        {
			if ( TargetTransform == null || NavMeshAgentInstance == null )
			{
				TORBENIADebug.LogError( string.Format( "{0} - SetAgentDestination.SetDestination()  TargetTransform: {1}", Owner.name, TargetTransform ) );
				TORBENIADebug.LogError( string.Format( "{0} - SetAgentDestination.SetDestination() _navMeshAgentInstance: {1}", Owner.name, NavMeshAgentInstance ) );

				Finish();
				return;
			}
			if ( NavMeshAgentInstance.isOnNavMesh )
			{
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( "{0} - SetAgentDestination.SetDestination() - IsOnNavMesh - Resetting current Nav and setting new destination.", Owner.name );
				}

				ResetNav();
				NavHelper.Instance.SetDestination( NavMeshAgentInstance, TargetTransform.position, 0f );
			}
        }

        protected void ResetNav()
        {
            if ( NavMeshAgentInstance != null )
            {
                NavMeshAgentInstance.Stop();
                NavMeshAgentInstance.ResetPath();
            }
        }
		#endregion
    }
}
