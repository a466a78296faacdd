/*
 * Teleports a chosen vehicle's NavMeshAgent to a target position and facing when the state is
 * entered. OnEnter works in a fixed order. It sets _warpPosition from a nav target or from a point
 * on a SWS bezier path, then looks up the vehicle's agent in the matching singleton. Last, it
 * warps the agent, sets its rotation and finishes. The steps share state only through
 * _warpPosition and _navMeshInstanceToWarp.
 */
using UnityEngine;
using SWS;
using HutongGames.PlayMaker;
using NavTarget = NavHelper.NavTarget;
using WayPointsPath = NavHelper.WayPointsPath;

public class WarpVehicleAction : FsmStateAction
{
    /// <summary>
    /// Path points per waypoint step: waypoint n is read as path point n times this value.
    /// </summary>
    private const int POINTS_BETWEEN_WAYPOINTS = 4;

    public Vehicle VehicleToWarp;

    public NavTarget NavTarget;

    public int SwsWayPointIndex;

    public WayPointsPath SwsPointsPath;

    private bool _hasWarped;
    private Vector3 _warpPosition;
    private NavMeshAgent _navMeshInstanceToWarp;

    public override void OnEnter()
    {
        base.OnEnter();
        SetWarpPosition();
        SetVehicleToWarp();

        WarpAgent();
    }

    private void SetWarpPosition()
    {
        // With neither source set, the owner's position is kept. With both set, the nav target is
        // used and a warning is logged. Otherwise whichever source is set is used.
        if (NavTarget == NavTarget.None && SwsPointsPath == WayPointsPath.None)
        {
            _warpPosition = Owner.transform.position;
            TORBENIADebug.LogWarning(string.Format("{0}. No path specified - Staying at same position.", Owner.name));
        }
        else if (NavTarget != NavTarget.None && SwsPointsPath != WayPointsPath.None)
        {
            SetNavPosition();
            TORBENIADebug.LogWarning(string.Format("{0}. Both paths specified - Using Nav Target.", Owner.name));
        }
        else if (NavTarget != NavTarget.None)
        {
            SetNavPosition();
        }
        else if (SwsPointsPath != WayPointsPath.None)
        {
            SetSwsPosition();
        }
    }

    private void SetVehicleToWarp()
    {
        // Each supported vehicle gets its agent from its own singleton. Lifty, Shifty and Swifty
        // share one manager, and Shifty and Swifty are reached through its sub-instances. None and
        // unsupported values only log and leave the agent field as it was.
        switch (VehicleToWarp)
        {
            case Vehicle.None:
                TORBENIADebug.LogError(string.Format("{0} - No vehicle set.", Owner.name));
                break;
            case Vehicle.Hercules:
                _navMeshInstanceToWarp = HerculesCar.Instance.NavMeshAgentInstance;
                break;
            case Vehicle.Stella:
                _navMeshInstanceToWarp = StellaCar.Instance.NavMeshAgentInstance;
                break;
            case Vehicle.Gallon:
                _navMeshInstanceToWarp = GallonCar.Instance.NavMeshAgentInstance;
                break;
            case Vehicle.Frank:
                _navMeshInstanceToWarp = FrankCar.Instance.NavMeshAgentInstance;
                break;
            case Vehicle.Lifty:
                _navMeshInstanceToWarp = LiftyShiftySwityCars.Instance.NavMeshAgentInstance;
                break;
            case Vehicle.Shifty:
                _navMeshInstanceToWarp = LiftyShiftySwityCars.Instance.ShiftyInstance.NavAgentInstance;
                break;
            case Vehicle.Swifty:
                _navMeshInstanceToWarp = LiftyShiftySwityCars.Instance.SwiftyInstance.NavAgentInstance;
                break;
            case Vehicle.Trunk:
                _navMeshInstanceToWarp = TrunkCar.Instance.NavMeshAgentInstance;
                break;
            default:
                TORBENIADebug.LogError(string.Format("{0} - Not supporting {1} yet.", Owner.name, VehicleToWarp));
                break;
        }
    }

    private void SetSwsPosition()
    {
        BezierPathManager bpm = NavHelper.Instance.GetSwsNavPath(SwsPointsPath);
        // The path detail is forced to 0.5 before any points are read, since the n times 4 lookup
        // below is tied to that detail.
        if (!Mathf.Approximately(bpm.pathDetail, 0.5f))
        {
            TORBENIADebug.LogWarning(string.Format("WarpVehicleAction.SetSwsPosition() - Path detail should be 0.5f.  Its {0} on {1}.", bpm.pathDetail, SwsPointsPath));
            bpm.pathDetail = 0.5f;
        }
        // Only indexes above zero whose point exists are used. Index 3 reads point 12 and needs at
        // least 13 path points, while index 0 or an index past the end keeps the owner's position.
        if (SwsWayPointIndex > 0 && SwsWayPointIndex * POINTS_BETWEEN_WAYPOINTS < bpm.GetPathPoints(false).Length)
        {
            _warpPosition = bpm.GetPathPoints(false)[SwsWayPointIndex * POINTS_BETWEEN_WAYPOINTS];
            TORBENIADebug.LogWarning(string.Format("{0}. Warp vehicle action.SetSWSPosition() - WarpPosition", Owner.name));
        }
        else
        {
            _warpPosition = Owner.transform.position;
            TORBENIADebug.LogWarning(string.Format("{0}. Sws Point index {1} on path {2} is invalid. Length is: {3}. Keeping same position.",
                Owner.name,
                SwsWayPointIndex,
                SwsPointsPath,
                bpm.waypoints.Length));
        }
    }

    private void SetNavPosition()
    {
        _warpPosition = NavHelper.Instance.GetNavTransform(NavTarget).position;
    }

    private void WarpAgent()
    {
        base.OnEnter();
        _navMeshInstanceToWarp.Warp(_warpPosition);
        // Rotation is always taken from the NavTarget transform, whichever source gave the
        // position.
        _navMeshInstanceToWarp.transform.rotation = NavHelper.Instance.GetNavTransform(NavTarget).rotation;
        Finish();
    }
}
