/*
 * Small Playmaker actions that forward Tilly job steps to the TillyController singleton and then
 * finish.
 */
using HutongGames.PlayMaker;

public class TillyCheckJobFinished : FsmStateAction
{
    [RequiredField]
    [Tooltip("Trigger event when job was done by something else.")]
    public FsmEvent EventIfJobDone;

    public override void OnEnter()
    {
        var isDoneByAnothorPlayer = TillyController.Instance.CheckIfCurrentJobIsDone();
        if (isDoneByAnothorPlayer)
        {
            // Only the event is sent here; the action does not call Finish and leaves the state to
            // that event.
            Fsm.Event(EventIfJobDone);
        }
        else
        {
            Finish();
        }
    }
}

public class TillyCreatePart : FsmStateAction
{
    public override void OnEnter()
    {
        TillyController.Instance.CreateSparePart();
        Finish();
    }
}

public class TillyEndJob : FsmStateAction
{
    public override void OnEnter()
    {
        TillyController.Instance.EndJob();
        Finish();
    }
}

public class TillyFinishInteractionAction : FsmStateAction
{
    private bool _isDone;

    public override void OnUpdate()
    {
        // The job is finished on the first update rather than on entry, and only once per visit.
        // Finish follows in the same update.
        if (!_isDone)
        {
            _isDone = true;
            TillyController.Instance.FinishCurrentJob();
        }

        if(_isDone)
        {
            Finish();
        }
    }

    public override void OnExit()
    {
        base.OnExit();
        // Resetting here lets the next visit to the state run FinishCurrentJob again.
        _isDone = false;
    }
}

public class TillyReleasePart : FsmStateAction
{
    public override void OnEnter()
    {
        TillyController.Instance.ReleaseSparePart();
        Finish();
    }
}
