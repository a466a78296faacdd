using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Waits WaitTime seconds through a temporary child object carrying a TORBENIAWait.
/// </summary>
[ActionCategory("TORBENIA/Lerp")]
public class TORBENIAWaitAction : FsmStateAction
{
    public FsmFloat WaitTime;

    private TORBENIAWait _timer;

    public override void OnEnter()
    {
        // Parenting the timer to the owner means it is destroyed along with the owner.
        var timerGameObject = new GameObject { transform = { parent = Owner.transform } };

        timerGameObject.name = string.Format("TORBENIAWaitTimerFor{0}", Owner.name);

        _timer = timerGameObject.AddComponent<TORBENIAWait>();

        _timer.TimerSpeed = WaitTime.Value;

        _timer.OnTick += OnTickEvent;

        var timer = _timer;

        _timer.OnCompletion = () =>
        {
            if (timer == _timer) OnCompletionEvent();
            else Object.Destroy(timer.gameObject);
        };

        _timer.Init();
    }

    public override void OnExit()
    {
        // A state left before its wait is over takes its timer along, so the old timer cannot end
        // the next visit's wait.
        if (_timer != null)
        {
            Object.Destroy(_timer.gameObject);
        }
    }

    /// <summary>
    /// Returning true ends the loop after one tick, so the total wait equals one TimerSpeed
    /// interval.
    /// </summary>
    private bool OnTickEvent()
    {
        return true;
    }

    private void OnCompletionEvent()
    {
        // The timer object removes itself before the state finishes, so each entry starts with a
        // new one.
        Object.Destroy(_timer.gameObject);
        Finish();
    }
}
