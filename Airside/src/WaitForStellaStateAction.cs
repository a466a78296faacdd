/*
 * Waits until StellaCar's current state has the chosen flag, then sends EventOnArrival. It checks
 * once on entry and then every TimeToWaitBetweenPollChecks seconds.
 */
using TORBENIA.GeneralExtensions;
using HutongGames.PlayMaker;
using UnityEngine;

public class WaitForStellaStateAction : FsmStateAction
{
    private float _elapsedTime;

    public StellaState StellaStateToWaitFor;

    [RequiredField]
    [HutongGames.PlayMaker.Tooltip("Trigger event when Stella is in correct state.")]
    public FsmEvent EventOnArrival;

    public float TimeToWaitBetweenPollChecks = 5f;

    public override void OnEnter()
    {
        base.OnEnter();

        CheckState();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        _elapsedTime += Time.deltaTime;

        // With the default 5, a check comes on the first frame where elapsed time passes 5
        // seconds, and the count then restarts from zero.
        if(_elapsedTime > TimeToWaitBetweenPollChecks)
        {
            CheckState();
            _elapsedTime = 0f;
        }
    }

    private void CheckState()
    {
        if (StellaCar.Instance.CurrentStellaState.HasFlag(StellaStateToWaitFor))
        {
            TORBENIADebug.LogWarning(string.Format("Stella state is: {0}. State to look for is: {1}", StellaCar.Instance.CurrentStellaState, StellaStateToWaitFor));
            Fsm.Event(EventOnArrival);
        }
    }
}
