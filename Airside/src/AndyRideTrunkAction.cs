using HutongGames.PlayMaker;

/// <summary>
/// Lets Andy get on or off the trunk.
/// </summary>
public class AndyRideTrunkAction : FsmStateAction
{
    public FsmBool GetOnTrunk;

    /// <summary>
    /// PlayMaker method that is invoked when the action is entered/created.
    /// </summary>
    public override void OnEnter()
    {
        // True puts Andy on the trunk and false takes him off. The action then finishes right
        // away.
        AndyController.Instance.GetAndyToRideTrunk(GetOnTrunk.Value);
        Finish();
    }
}
