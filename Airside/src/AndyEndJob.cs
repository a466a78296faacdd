using HutongGames.PlayMaker;

public class AndyEndJob : FsmStateAction
{
    /// <summary>
    /// Plymaker method that is invoked when the action is entered/created. Does a direct call into the Andy Manager to End Current Job.
    /// </summary>
    public override void OnEnter()
    {
        // Ends the job and continues in the same frame, without waiting.
        AndyController.Instance.EndJob();
        Finish();
    }
}
