/*
 * Moves a bezierMove component along a waypoint path and fires EventOnArrival when a chosen
 * waypoint or the path end is reached. OnEnter finds the mover and the path from NavHelper and
 * subscribes to the room events. OnUpdate waits DelayBeforeLeaving, starts the move once, then
 * watches the mover's current point. Room transitions pause the mover and room activation resumes
 * it. OnExit detaches the path, resets the mover and removes all three subscriptions. Derived
 * classes supply a car's mover from LiftyShiftySwityCars before the base entry runs.
 */
using System;
using HutongGames.PlayMaker;
using SWS;
using UnityEngine;

public class SetSWSNavDestination : FsmStateAction
{
	#region Public Variables

	[HutongGames.PlayMaker.Tooltip( "Use this in editor only to show more logs while troubleshooting." )]
	public bool ShowDebug;

	[RequiredField]
	[CheckForComponent( typeof( bezierMove ) )]
	[HutongGames.PlayMaker.Tooltip( "The Game Object to work with. NOTE: The Game Object must have a NavMeshAgent component attached." )]
	public bezierMove BezierMoveInstance;
	public float DelayBeforeLeaving;
	/// <summary>
	/// SetDestination multiplies this by five to get the mover's startPoint, so 2 becomes 10.
	/// </summary>
	public int StartAtWayPointIndex;
	/// <summary>
	/// Copied into _stopAtWayPointIndex on each entry. A negative value becomes the last bezier
	/// point index and also hooks the mover's finished-path callback.
	/// </summary>
	[HutongGames.PlayMaker.Tooltip( "Leave a value of -1, if you want to stop at end of path." )]
	public int StopAtWayPointIndex = -1;

	[HutongGames.PlayMaker.Tooltip( "Trigger event when we arrive at destination." )]
	public FsmEvent EventOnArrival;
	public NavHelper.WayPointsPath SwsPointsPath;
	public bool MoveToPath;
	
	#endregion

	#region Private Variables

	/// <summary>
	/// Lets OnUpdate call SetDestination only once per entry; OnExit clears it.
	/// </summary>
	private bool _isInit;
	private float _elapsedTime;
	private BezierPathManager _path;
	private int _stopAtWayPointIndex;

	#endregion

	#region Navigation

	public override void OnEnter()
	{
		base.OnEnter();
		
		_stopAtWayPointIndex = StopAtWayPointIndex;

		ShardManager.OnRoomActivated += OnRoomActivated;
		ShardManager.OnStartingRoomTransition += OnStartingRoomTransition;
		
		if ( BezierMoveInstance == null )
		{
			BezierMoveInstance = Owner.GetComponent<bezierMove>();
		}

		_path = NavHelper.Instance.GetSwsNavPath( SwsPointsPath );

		if ( (_path == null) || ( BezierMoveInstance == null ) )
		{
			TORBENIADebug.LogError( $"{Owner.name} - Path {SwsPointsPath} not found." );
			TORBENIADebug.LogError( $"{Owner.name} - BezierMoveInstance cannot be null." );
			Finish();
			return;
		}

		if ( _stopAtWayPointIndex < 0 )
		{
			// With 12 bezier points the stop index becomes 11. Only in this case is
			// FinishedPathAction hooked, so either the index check or the mover's callback can end
			// the trip.
			_stopAtWayPointIndex = _path.bPoints.Count - 1;
			BezierMoveInstance.OnFinishedPathAction += FinishedPathAction;
		}

		if ( ShowDebug )
		{
			TORBENIADebug.Log( $"{Owner.name} - PathName: {_path.name} Our stop Point is: {_stopAtWayPointIndex}.  Total # of waypoints is: {_path.bPoints.Count}." );
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		// _elapsedTime is zeroed in OnExit rather than in OnEnter, so the delay counts from the
		// first update after the previous exit.
		_elapsedTime += Time.deltaTime;

		if ( _elapsedTime < DelayBeforeLeaving )
		{
			return;
		}

		if ( !_isInit )
		{
			_isInit = true;
			SetDestination();
		}
		else
		{
			// Checked each frame after the move starts; reaching or passing the stop index stops
			// the mover and fires the arrival event.
			if ( BezierMoveInstance.currentPoint >= _stopAtWayPointIndex )
			{
				ArrivedAtEndOfPath();
			}

			if ( ShowDebug )
			{
				TORBENIADebug.Log( $"{Owner.name} - Current point: {BezierMoveInstance.currentPoint}. Destination point:  {_stopAtWayPointIndex}" );
			}
		}
	}

	#endregion

	#region Destination methods

	public override void OnExit()
	{
		base.OnExit();
		_isInit = false;
		_elapsedTime = 0f;
		// Detaching the path and calling ResetToStart leaves the mover to be set up again by
		// SetDestination on the next entry.
		BezierMoveInstance.pathContainer = null;
		BezierMoveInstance.ResetToStart();
		ShardManager.OnRoomActivated -= OnRoomActivated;
		BezierMoveInstance.OnFinishedPathAction -= FinishedPathAction;

		ShardManager.OnStartingRoomTransition -= OnStartingRoomTransition;
	}

	private void OnRoomActivated()
	{
		TORBENIADebug.LogWarning($"{Owner.name} resuming.");
		BezierMoveInstance.Resume();
	}
	private void OnStartingRoomTransition()
	{
		TORBENIADebug.LogWarning($"{Owner.name} pausing.");
		BezierMoveInstance.Pause(0);
	}

	private void SetDestination()
	{
		// The corrected pathDetail is written to the path object NavHelper returned, so it stays
		// changed after this action exits.
		if ( !Mathf.Approximately( _path.pathDetail, 0.5f ) )
		{
			TORBENIADebug.LogWarning( $"SetSWSNavDestination.SetDestination() - Path detail should be 0.5f.  Its {_path.pathDetail} on {SwsPointsPath}." );
			_path.pathDetail = 0.5f;
		}

		BezierMoveInstance.pathContainer = _path;
		BezierMoveInstance.moveToPath = MoveToPath;

		MetaInteractionObject interactionObject = Owner.GetComponent<MetaInteractionObject>();

		// When the owner's interaction object recorded this FSM state as active, the move resumes
		// from the mover's current point without moving to the path first. Clearing the record
		// makes the next entry use StartAtWayPointIndex. The owner must have a
		// MetaInteractionObject here.
		if ( string.Equals( interactionObject.FSMActiveStateName, Fsm.ActiveStateName ) )
		{
			// Five times the current point; for example point 3 gives startPoint 15.
			BezierMoveInstance.startPoint = BezierMoveInstance.currentPoint + ( BezierMoveInstance.currentPoint * 4 );
			BezierMoveInstance.moveToPath = false;
			interactionObject.FSMActiveStateName = string.Empty;
		}
		else
		{
			BezierMoveInstance.startPoint = StartAtWayPointIndex + ( StartAtWayPointIndex * 4 );
		}

		BezierMoveInstance.StartMove();
	}

	/// <summary>
	/// Called by the mover at the path end; it is subscribed only when StopAtWayPointIndex is
	/// negative.
	/// </summary>
	private void FinishedPathAction()
	{
		ArrivedAtEndOfPath();
	}

	private void ArrivedAtEndOfPath()
	{
		TORBENIADebug.Log( $"{Owner.name} -> Arrived" );
		BezierMoveInstance.Stop();
		Fsm.Event( EventOnArrival );
	}

	#endregion
}

/// <summary>
/// Uses the Shifty car's mover, assigned before base.OnEnter so that the owner's own bezierMove is
/// not looked up.
/// </summary>
public class SetShiftySWSNavDestination : SetSWSNavDestination
{
    #region Public Methods

    
    public override void OnEnter ()
    {
        BezierMoveInstance = LiftyShiftySwityCars.Instance.ShiftyInstance.BezierMoveInstance;
        base.OnEnter();
    }

    #endregion Public Methods
	
}
