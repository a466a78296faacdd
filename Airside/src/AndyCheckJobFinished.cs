using HutongGames.PlayMaker;

/// <summary>
/// Branches the state machine depending on whether the current job was already completed elsewhere.
/// </summary>
public class AndyCheckJobFinished : FsmStateAction
{
    [RequiredField]
    [Tooltip("Trigger event when job was done by something else.")]
    public FsmEvent EventIfJobDone;

    /// <summary>
    /// Playmaker method that is invoked when the action is entered/created. Does a direct call into the Andy Manager to get what the current job status is.
    /// </summary>
    public override void OnEnter()
    {
        bool isJobDone = AndyController.Instance.CheckIfCurrentJobIsDone();
        if (isJobDone)
        {
            // Sends the event instead of calling Finish, so the configured transition leaves this
            // state.
            Fsm.Event(EventIfJobDone);
        }
        else
        {
            Finish();
        }
    }
}
