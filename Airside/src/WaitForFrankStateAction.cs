/*
 * Polls FrankCar's current state on entry and then every TimeToWaitBetweenPollChecks seconds,
 * sending EventOnArrival when a HasFlag test against FrankStateToWaitFor passes. It never calls
 * Finish, so it keeps polling and can send the event again at each check while the state stays
 * active.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class WaitForFrankStateAction : FsmStateAction
{
    /// <summary>
    /// GallonCar state polling with the same shape as the Frank action: on entry, then every
    /// TimeToWaitBetweenPollChecks seconds, EventOnArrival is sent whenever a HasFlag test against
    /// GallonStateToWaitFor passes. Finish is never called, so the event can repeat at each later
    /// check until the FSM leaves the state.
    /// </summary>
    private float _elapsedTime;

    public FrankState FrankStateToWaitFor;

    [Tooltip("Trigger event when Frank is in correct state.")]
    [RequiredField] public FsmEvent EventOnArrival;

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
        // The timer resets only after a check, so checks are spaced by at least the poll interval
        // of frame time.
        if (_elapsedTime > TimeToWaitBetweenPollChecks)
        {
            CheckState();
            _elapsedTime = 0.0f;
        }
    }

    private void CheckState()
    {
        if (FrankCar.Instance.CurrentFrankState.HasFlag(FrankStateToWaitFor))            
        {
            TORBENIADebug.LogWarning(string.Format("Frank state is: {0}. State to look for is: {1}",
                FrankCar.Instance.CurrentFrankState,
                FrankStateToWaitFor));

            Fsm.Event(EventOnArrival);
        }
    }

}
