/*
 * Holds the state until the AirportManager flow state passes a HasFlag test against
 * AirportFlowStateToWaitFor. The check runs once on entry, then again each time more than
 * TimeToWaitBetweenPollChecks seconds have accumulated. On a match it finishes rather than sending
 * an event.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class WaitForAllVehiclesToBeReady : FsmStateAction
{
    private float _elapsedTime;

    public bool ShowDebug;

    public AirportFlowState AirportFlowStateToWaitFor;

    public float TimeToWaitBetweenPollChecks = 5.0f;

    public override void OnEnter()
    {
        base.OnEnter();

        CheckState();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        _elapsedTime += Time.deltaTime;
        // The comparison is strict: with the default of 5, a check runs on the first frame where
        // the total passes 5 seconds. Resetting to zero then drops any overshoot.
        if (_elapsedTime > TimeToWaitBetweenPollChecks)
        {
            CheckState();
            _elapsedTime = 0.0f;
        }
    }

    private void CheckState()
    {
        if (ShowDebug)
        {
            TORBENIADebug.LogFormat("{0} WaitForAllVehiclesToBeReady.CheckState : State to wait for {1}", Owner.name, AirportFlowStateToWaitFor);
            TORBENIADebug.LogFormat("current airport state {0}", AirportManager.Instance.AirportFlowStateInstance);
        }
        if (AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowStateToWaitFor))            
        {
            Finish();
        }
    }
}
