/*
 * Waits until HerculesCar's current state passes a HasFlag test against HerculesStateToWaitFor.
 * The check runs once on entry and then after each TimeToWaitBetweenPollChecks seconds. On a match
 * it finishes instead of sending an event.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TORBENIA.GeneralExtensions;

public class WaitForHerculesStateAction : FsmStateAction
{
    private float _elapsedTime;

    public HerculesState HerculesStateToWaitFor;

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
        if (_elapsedTime > TimeToWaitBetweenPollChecks)
        {
            CheckState();
            _elapsedTime = 0.0f;
        }
    }

    private void CheckState()
    {
        if (HerculesCar.Instance.CurrentHerculesState.HasFlag(HerculesStateToWaitFor))            
        {
            Finish();
        }
    }
}
