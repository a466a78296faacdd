/*
 * Stops one animation type on an AnimationHandler when the state is entered, then finishes. It
 * uses the assigned handler or looks one up from the owner upward, and logs an error if none is
 * found.
 */
using UnityEngine;
using HutongGames.PlayMaker;

// Stop a named state on the Animation.
[ActionCategory(ActionCategory.Animation)]
public class StopAnimationStateAction : FsmStateAction
{
    [CheckForComponent(typeof(AnimationHandler))]
    [Tooltip("If an Animation handler is not set, we will look for one in the parent object.")]
    public AnimationHandler AnimationHandler;
    public bool IsNetworked;

    public AnimationHelper.AnimationType StateToCall;

    public override void OnEnter()
    {
        if (AnimationHandler == null)
        {
            // The found handler is stored back into the public field, so later entries reuse it
            // without searching again.
            AnimationHandler = Owner.GetComponentInParent<AnimationHandler>();
        }

        if (AnimationHandler == null)
        {
            TORBENIADebug.LogError(string.Format("No Animation handler found on {0}.", Owner.name));
            Finish();
            return;
        }

        AnimationHandler.StopAnimation(StateToCall, IsNetworked);
        Finish();
    }
}
