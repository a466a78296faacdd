/*
 * Collects a car's child pivot, Bezier mover, nav agent and follow component in Awake, then in
 * Start clamps this car's pivot to the ShiftyPivotPoint of the SwiftyInstance reached through
 * LiftyShiftySwityCars. StartFollowing passes its flag on and never asks for a lock.
 */
using UnityEngine;

public class ShiftyCar : MonoBehaviour
{
    private Pivot _pivotPoint;
    private ClampAndFollow _clampAndFollow;
    public SWS.bezierMove BezierMoveInstance { get; private set; }
    public UnityEngine.NavMeshAgent NavAgentInstance { get; private set; }

    public void Awake()
    {
        _pivotPoint = GetComponentInChildren<Pivot>();
        BezierMoveInstance = GetComponentInChildren<SWS.bezierMove>();
        NavAgentInstance = GetComponentInChildren<UnityEngine.NavMeshAgent>();
        _clampAndFollow = GetComponentInChildren<ClampAndFollow>();
    }

    public void Start()
    {
        _clampAndFollow.SetClampingProperties(
            _pivotPoint.transform,
            LiftyShiftySwityCars.Instance.SwiftyInstance.ShiftyPivotPoint.transform
        );
    }

    public void StartFollowing(bool state)
    {
        _clampAndFollow.StartFollowing(state, false);
    }
}
