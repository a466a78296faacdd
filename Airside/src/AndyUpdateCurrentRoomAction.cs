using HutongGames.PlayMaker;

/// <summary>
/// What room is Andy currently in.
/// </summary>
public class AndyUpdateCurrentRoomAction : FsmStateAction
{
    public SceneConstants.Scene CurrentAndyScene;

    /// <summary>
    /// Code that runs on entering the state.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        // A scene that is not a room is logged and leaves AndysInRoom unchanged. The action
        // finishes either way.
        if (!SceneConstants.IsRoomScene(CurrentAndyScene))
        {
            TORBENIADebug.LogError("AndyUpdateCurrentRoomAction.OnEnter() -  " + CurrentAndyScene + " is an invalid room for Andy.");
        }
        else
        {
            AndyController.Instance.AndysInRoom = CurrentAndyScene;
        }
        Finish();
    }
}
