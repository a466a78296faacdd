using HutongGames.PlayMaker;
using UnityEngine;

public class AndyFinishInteraction : FsmStateAction
{
    private bool _isDone;

    /// <summary>
    /// PlayMaker method that is invoked when the action is waiting/updating.
    /// </summary>
    public override void OnUpdate()
    {
        if (!_isDone)
        {
            _isDone = true;
#if UNITY_EDITOR
            Debug.Log("AndyFinishInteraction.OnUpdate() Andy finished interacting with Andy.");
#endif
            AndyController.Instance.FinishCurrentJob();
        }

        if (_isDone)
        {
            Finish();
#if UNITY_EDITOR
            Debug.Log("AndyFinishInteraction.OnUpdate() Action finished.");
#endif
        }
    }

    /// <summary>
    /// Playmaker method that is invoked when the action is exited.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();
        _isDone = false;
    }
}
