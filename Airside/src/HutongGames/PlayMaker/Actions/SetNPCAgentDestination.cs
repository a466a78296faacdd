/*
 * Moves an NPC's NavMeshAgent to one of three kinds of target, picked in this order: a named
 * NavTarget, a point on a Simple Waypoint System bezier path, or TargetTransform. It fires
 * EventOnArrival once the NPC is within 0.75 units of the end. OnEnter subscribes to room events
 * and runs Init, which fetches the agent and NPCController, maps waypoint indices to path points,
 * resolves TargetPosition and, unless MoveToPath is set, warps there. OnUpdate then waits out the
 * start delay and room changes, issues destinations, and passes each frame to
 * CheckIfArrivedAtDestination, which advances the current point, finishes, or resolves the target
 * again after a timeout. The current point lives on NPCController, so Init, SetSwsPosition and
 * ResetTargetPosition all read and write that shared value.
 */
using System;
using SWS;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory( ActionCategory.AI )]
    public class SetNPCAgentDestination : FsmStateAction
	{
		/// <summary>
		/// Zero, so movement resumes on the first frame after room activation.
		/// </summary>
		protected const float TIME_TO_WAIT_AFTER_ROOM_ACTIVATED = 0f;
        /// <summary>
        /// Seconds without arriving before the target position is resolved again.
        /// </summary>
        private const float TIME_TO_WAIT_UNTIL_RETARGET = 10;
		[Tooltip("Use this in editor only to show more logs while troubleshooting.")]
        public bool ShowDebug;
        [RequiredField]
        [CheckForComponent( typeof( NavMeshAgent ) )]
        [Tooltip( "The Game Object to work with. NOTE: The Game Object must have a NavMeshAgent component attached." )]
        public FsmOwnerDefault FsmOwnerGameObject;
        [Tooltip( "Trigger event when we arrive at destination." )]
        public FsmEvent EventOnArrival;
        public NavHelper.NavTarget NavTarget;
		public int SWSWayPointStart;
		/// <summary>
		/// -1 means run to the end of the path.
		/// </summary>
		public int SwsWayPointEnd = -1;
		public NavHelper.WayPointsPath SwsPointsPath;
        public float DelayBeforeLeaving;
        public SetDestinationState SetDestinationStateInstance;
        protected float ElapsedTime;
        protected float ElapsedTimeSinceRoomActivation;
		protected Vector3 TargetPosition;
        protected Transform TargetTransform;
		protected bool WaitForRoomActivation;
        protected NavMeshAgent NavMeshAgentInstance;
		/// <summary>
		/// Set only when SwsPointsPath is not None. SetSwsPosition and the SWS branch of
		/// ResetTargetPosition are reached only under that same condition.
		/// </summary>
		private BezierPathManager _bezierPathManager;
		private bool _inited;
		public bool MoveToPath;
		private NPCController _npcController;
		/// <summary>
		/// Wall-clock start of the current target attempt, read by the retarget timeout in
		/// CheckIfArrivedAtDestination.
		/// </summary>
		private DateTime _pathStartTime;
		/// <summary>
		/// Stays at -1 unless an SWS path sets it, so in NavTarget or transform mode any
		/// SWSCurrentPoint of -1 or more counts as the end and the first close frame fires arrival.
		/// </summary>
		private int _swsWayPointEnd = -1;

		protected void _getAgent()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget( FsmOwnerGameObject );

			if ( go == null )
			{
				return;
			}

			NavMeshAgentInstance = go.GetComponent<NavMeshAgent>();
		}

		public enum SetDestinationState
		{
			None = 0,
			WaitingInitialDelay,
			PauseBeforeRoomTransition,
			WaitingRoomLoading,
            Normal
		}

		/// <summary>
		/// Restores the timers, owner, NavTarget and state. The SWS fields, MoveToPath and
		/// DelayBeforeLeaving keep their values.
		/// </summary>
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
			ElapsedTime = 0f;
			SetDestinationStateInstance = SetDestinationState.None;
			// These handlers are added on every entry and removed in OnExit, so each entry must be
			// paired with an exit or the handlers run more than once.
			ShardManager.OnRoomActivated += OnRoomActivated;
			ShardManager.OnStartingRoomTransition += OnStartingRoomTransition;
			// Init runs once per entry. OnExit clears _inited.
			if ( !_inited )
			{
				Init();
			}
		}

		private void Init()
		{
			_inited = true;
			_getAgent();
			// Read in every mode by CheckIfArrivedAtDestination and ArrivedAtEndOfPath, not only
			// when a path is set.
			_npcController = Owner.GetComponent<NPCController>();
			
			if ( SwsPointsPath != NavHelper.WayPointsPath.None )
			{
				_bezierPathManager = NavHelper.Instance.GetSwsNavPath( SwsPointsPath );

				// If the controller's stored state name matches this state, the NPC resumes at its
				// saved SWSCurrentPoint and the stored name is cleared. Otherwise it starts at
				// SWSWayPointStart.
				if ( string.Equals( _npcController.FSMActiveStateName, Fsm.ActiveStateName ) )
				{
					_npcController.FSMActiveStateName = string.Empty;
				}
				else
				{
					// Waypoint index times 5 gives the path point index, for example waypoint 2
					// gives point 10.
					_npcController.SWSCurrentPoint = SWSWayPointStart + ( 4 * SWSWayPointStart );
				}

				if ( SwsWayPointEnd == -1 )
				{
					// With -1, the end is the point count, for example 40 points gives 40. The
					// last valid index is 39.
					_swsWayPointEnd = _bezierPathManager.GetPathPoints().Length;
				}
				else
				{
					// The same times-5 mapping, for example waypoint 3 gives point 15.
					_swsWayPointEnd = SwsWayPointEnd + ( 4 * SwsWayPointEnd );
				}

				if ( !Mathf.Approximately( _bezierPathManager.pathDetail, 0.5f ) )
				{
					if (ShowDebug)
					{
						TORBENIADebug.LogWarning( $"[NPC:c] {Owner.name} - SetNPCAgentDestination.OnEnter() - Path detail should be 0.5f.  Its {_bezierPathManager.pathDetail} on {SwsPointsPath}." );
					}

					// Forced to 0.5 so the times-5 waypoint mapping matches the path points.
					_bezierPathManager.pathDetail = 0.5f;
				}
			}

			// Must run after the SWS block, because its SWS branch reads the SWSCurrentPoint that
			// block has just set or kept.
			ResetTargetPosition();

			// Without MoveToPath the NPC is warped straight to the first target instead of walking
			// there.
			if ( !MoveToPath )
			{
				if ( ShowDebug )
				{
					TORBENIADebug.LogFormat( "[NPC:c] SetNPCAgentDestination.OnEnter() - Warping to {0}", TargetPosition );
				}

				// In SWS mode TargetPosition is the start point, so SWSWayPointStart 2 warps the
				// NPC onto path point 10.
				NavHelper.Instance.SetWarpTo( NavMeshAgentInstance, TargetPosition, 0f );
			}
		}
		
		#region Update Methods

		public override void OnUpdate()
		{
			base.OnUpdate();
			ElapsedTime += Time.deltaTime;

			// ElapsedTimeSinceRoomActivation is not reset on entry. OnRoomActivated zeroes it
			// before the WaitingRoomLoading branch reads it.
			if ( ElapsedTime < DelayBeforeLeaving )
			{
				SetDestinationStateInstance = SetDestinationState.WaitingInitialDelay;
				return;
			}

			// OnStartingRoomTransition has already stopped the agent, so returning here keeps it
			// idle and also skips the retarget timeout.
			if ( SetDestinationStateInstance == SetDestinationState.PauseBeforeRoomTransition )
			{
				return;
			}

			if ( SetDestinationStateInstance == SetDestinationState.WaitingRoomLoading )
			{
				ElapsedTimeSinceRoomActivation += Time.deltaTime;
				// Any positive deltaTime passes this check. The frame that flips the state to
				// Normal still returns, so pathing restarts on the next frame.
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

			//Target is set
			if ( NavTarget != NavHelper.NavTarget.None )
			{
				// No path and none pending means the agent is idle, at the start or after
				// ResetNav, so a destination is issued again.
				if ( !NavMeshAgentInstance.hasPath && !NavMeshAgentInstance.pathPending )
				{
					if (ShowDebug)
					{
						TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnUpdate() - Setting destination for the first time. HasPath: {1}. Path Pending: {2}", Owner.name, NavMeshAgentInstance.hasPath, NavMeshAgentInstance.pathPending );
					}

					SetNavDestination();
				}
				else if ( NavMeshAgentInstance.isPathStale )
				{
					if (ShowDebug)
					{
						TORBENIADebug.LogWarningFormat( "{0} SetAgentDestination.OnUpdate() - Path was stale. Resetting and trying again.", Owner.name );
					}

					SetNavDestination();
					// The stale path is replaced and arrival is still checked in the same frame.
					CheckIfArrivedAtDestination();
				}
				else
				{
					CheckIfArrivedAtDestination();
				}
			}
			else if ( SwsPointsPath != NavHelper.WayPointsPath.None )
			{
				// On a waypoint path the destination is reissued every frame to the current point.
				SetSwsPosition();
				CheckIfArrivedAtDestination();
			}
			else
			{
				// No NavTarget and no path: walk to TargetTransform.
				if ( !NavMeshAgentInstance.hasPath && !NavMeshAgentInstance.pathPending )
				{
					if (ShowDebug)
					{
						TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnUpdate() - TRANSFORM DIRECTLY - Setting destination for the first time. HasPath: {1}. Path Pending: {2}", Owner.name, NavMeshAgentInstance.hasPath, NavMeshAgentInstance.pathPending );
					}

					SetTransformDestination();
					CheckIfArrivedAtDestination();
				}
				else if ( NavMeshAgentInstance.isPathStale )
				{
					if (ShowDebug)
					{
						TORBENIADebug.LogWarningFormat( "{0} SetAgentDestination.OnUpdate() - TRANSFORM DIRECTLY - Path was stale. Forcing as Done.", Owner.name );
					}

					SetTransformDestination();
					CheckIfArrivedAtDestination();
				}
				else
				{
					CheckIfArrivedAtDestination();
				}
			}
		}

		#endregion

		#region Class Methods

		public override void OnExit()
        {
            base.OnExit();
			_inited = false;
			ShardManager.OnRoomActivated -= OnRoomActivated;
			ShardManager.OnStartingRoomTransition -= OnStartingRoomTransition;
		}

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

        protected void SetNavDestination()
        {
			if ( NavMeshAgentInstance == null )
			{
				TORBENIADebug.LogError( $"{Owner.name} - SetAgentDestination.SetNavDestination() _navMeshAgentInstance: {NavMeshAgentInstance}" );
				Finish();
				return;
			}

			// An agent off the mesh gets no destination this frame and is tried again on the next
			// idle frame.
			if ( NavMeshAgentInstance.isOnNavMesh )
			{
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( "{0} - SetAgentDestination.SetNavDestination() - IsOnNavMesh - Resetting current Nav and setting new destination.", Owner.name );
				}

				ResetNav();
				// Uses the cached TargetPosition, not the live NavTarget transform. A moving
				// NavTarget is only read again when the retarget timeout calls
				// ResetTargetPosition.
				NavHelper.Instance.SetDestination( NavMeshAgentInstance, TargetPosition, 0f );
			}
        }
        
        protected void SetTransformDestination()
        {
	        if ( NavMeshAgentInstance == null )
	        {
		        TORBENIADebug.LogError( $"{Owner.name} - SetAgentDestination.SetTransformDestination() _navMeshAgentInstance: {NavMeshAgentInstance}" );
		        Finish();
		        return;
	        }
	        if ( NavMeshAgentInstance.isOnNavMesh )
	        {
		        if ( ShowDebug )
		        {
			        TORBENIADebug.LogFormat( "{0} - SetAgentDestination.SetTransformDestination() - IsOnNavMesh - Resetting current Nav and setting new destination.", Owner.name );
		        }

		        ResetNav();
		        // This reads TargetTransform's live position, but arrival is measured against the
		        // TargetPosition that ResetTargetPosition captured.
		        NavHelper.Instance.SetDestination( NavMeshAgentInstance, TargetTransform.position, 0f );
	        }
        }

        private void SetSwsPosition()
        {
	        // An out-of-range index targets the NPC's own position, so it stands still rather than
	        // throwing.
	        if ( ( _npcController.SWSCurrentPoint >= 0 ) && ( _npcController.SWSCurrentPoint < _bezierPathManager.GetPathPoints().Length ) )
	        {
		        TargetPosition = _bezierPathManager.GetPathPoints()[ _npcController.SWSCurrentPoint ];
		        if ( ShowDebug )
		        {
			        TORBENIADebug.LogWarning( $"{Owner.name}. Move.SetSwsPosition() - WarpPosition {_npcController.SWSCurrentPoint} to {TargetPosition}" );
		        }
	        }
	        else
	        {
		        TargetPosition = Owner.transform.position;
		        if ( ShowDebug )
		        {
			        TORBENIADebug.LogWarning( $"{Owner.name}. Sws Point index {_npcController.SWSCurrentPoint} on path {SwsPointsPath} is invalid. Length is: {_bezierPathManager.GetPathPoints().Length}. Keeping same position." );
		        }

	        }

	        // Unlike SetNavDestination, this has no isOnNavMesh check and no ResetNav before it,
	        // and it runs every frame.
	        NavHelper.Instance.SetDestination( NavMeshAgentInstance, TargetPosition , 0f );
        }

        protected void ResetNav()
        {
            // Clearing the path makes hasPath false, which is what sends the next OnUpdate into
            // the branch that issues a new destination.
            if ( NavMeshAgentInstance != null )
            {
                NavMeshAgentInstance.Stop();
                NavMeshAgentInstance.ResetPath();
            }
        }

        private void ArrivedAtEndOfPath()
        {
			if (ShowDebug)
	        {
		        TORBENIADebug.Log( $"{Owner.name} -> Arrived" );
	        }

	        // The controller is stopped first, then the agent path is cleared, then the event
	        // fires.
	        _npcController.StopMoving();
			ResetNav();
			Fsm.Event( EventOnArrival );
        }

        /// <summary>
        /// Inside 0.75 units, the NPC either advances one path point or, past the end index,
        /// finishes. With a NavTarget or TargetTransform, SWSCurrentPoint is still compared against
        /// _swsWayPointEnd.
        /// </summary>
        private void CheckIfArrivedAtDestination()
        {
	        float distance = Vector3.Distance( NavMeshAgentInstance.transform.position, TargetPosition );

	        // Straight-line distance to TargetPosition, not the agent's remainingDistance.
	        if ( distance < 0.75f )
	        {
		        if (ShowDebug)
		        {
			        TORBENIADebug.LogFormat( "MyPOS: {0} -  Target pos: {1}", NavMeshAgentInstance.transform.position, TargetPosition );
			        TORBENIADebug.LogFormat("My point: {0} - Target end point: {1}", _npcController.SWSCurrentPoint, _swsWayPointEnd);
		        }
		        // Example with an end of -1 on 40 points, so the end is 40. Reaching point 39
		        // increments to 40. SetSwsPosition then sees 40 as out of range and targets the
		        // NPC's own position, the distance is near 0, and 40 >= 40 fires the arrival.
		        if ( _npcController.SWSCurrentPoint >= _swsWayPointEnd )
		        {
			        ArrivedAtEndOfPath();
		        }
		        else
		        {
			        // The next frame's SetSwsPosition sends the agent on to this new point.
			        _npcController.SWSCurrentPoint++;
		        }
	        }
	        else if ( ( DateTime.Now - _pathStartTime ).TotalSeconds > TIME_TO_WAIT_UNTIL_RETARGET )
	        {
		        // DateTime.Now is the system clock and ignores Time.timeScale, so time spent
		        // paused for a room change also counts toward the 10 seconds.
		        ResetTargetPosition();
	        }

	        if (ShowDebug)
	        {
		        TORBENIADebug.LogFormat( "{0} - SetAgentDestination.OnUpdate() - Remaining distance is: {1}", Owner.name, distance );
	        }
        }

		private void ResetTargetPosition()
        {
	        // Restarts the retarget timer on every resolve.
	        _pathStartTime = DateTime.Now;
            if ( NavTarget != NavHelper.NavTarget.None )
            {
				// The NavTarget transform is resolved here once per attempt and copied into
				// TargetPosition.
				TargetPosition = NavHelper.Instance.GetNavTransform( NavTarget ).position;
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( $"[NPC:c] {Owner.name} - SetNPCAgentDestination.ResetTargetPosition() - Setting target transform to {TargetPosition.ToString()} : NavTarget" );
				}
			}
            else if ( SwsPointsPath != NavHelper.WayPointsPath.None )
            {
				// Unlike SetSwsPosition, this does not bounds-check SWSCurrentPoint.
				TargetPosition = _bezierPathManager.GetPathPoints()[ _npcController.SWSCurrentPoint ];
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( $"[NPC:c] {Owner.name} - SetNPCAgentDestination.ResetTargetPosition() - Setting target transform to {TargetPosition.ToString()} : SWS" );
				}
			}
            else if ( TargetTransform != null )
            {
				TargetPosition = TargetTransform.position;
				if (ShowDebug)
				{
					TORBENIADebug.LogFormat( $"[NPC:c] {Owner.name} - SetNPCAgentDestination.ResetTargetPosition() - Setting target transform to {TargetPosition.ToString()} : TransformBased" );
				}
			}
        }

		#endregion
    }
}
