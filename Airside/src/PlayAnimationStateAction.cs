using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory(ActionCategory.Animation)]
public class PlayAnimationStateAction : FsmStateAction
{
    #region Properties and Members
    [Tooltip("If an Animation handler is not set, we will look for one in the parent object.")]
    [CheckForComponent(typeof(AnimationHandler))]
    public AnimationHandler AnimationHandler;

    public bool IsNetworked;

    [Tooltip("If this is set true, we'll always use the player.")]
    public bool UsePlayer;

    [Tooltip("If true, Finish() will be called after FinishedAnimationEvent fires 'finished' event. Make sure the component is added on the Animator.")]
    public bool CallFinishAfterEndOfAnimation;

    public AnimationHelper.AnimationType StateToCall;
    #endregion Properties and Members

    /// <summary>
    /// Called when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        // Falls back to a handler on the owner or its parents. The result is written back into the
        // field, so later entries reuse it.
        if (AnimationHandler == null)
        {
            AnimationHandler = Owner.GetComponentInParent<AnimationHandler>();
        }

        // UsePlayer is applied after the fallback, so it overrides even an inspector-assigned
        // handler.
        if (UsePlayer)
        {
            AnimationHandler = PlayerAPI.Instance.AnimationHandler;
        }

        if (AnimationHandler == null)
        {
            TORBENIADebug.LogError("No Animation handler found on "+ Owner.name + ".");
            Finish();
            return;
        }

        AnimationHandler.PlayAnimation(StateToCall, IsNetworked);

        // When waiting, Finish happens in OnFinishedAnimation. The FinishedAnimationEvent
        // component must be on the Animator, or the action never finishes.
        if (CallFinishAfterEndOfAnimation)
        {
            // This is a static event shared by all animators, so the handler filters by animator
            // below.
            FinishedAnimationEvent.OnFinishedAnimation += OnFinishedAnimation;
        }
        else
        {
            Finish();
        }
    }

    /// <summary>
    /// On exiting the state, we'll unsubscribe the Animation finished event.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();

        if (CallFinishAfterEndOfAnimation)
        {
            // Unsubscribing under the same flag keeps the handler from running after the state has
            // been left.
            FinishedAnimationEvent.OnFinishedAnimation -= OnFinishedAnimation;
        }
    }

    /// <summary>
    /// On Finished animation, we call playmaker finish().
    /// </summary>
    /// <param name="animator">The animator of the animation that finished.</param>
    private void OnFinishedAnimation(Animator animator, AnimatorStateInfo animatorStateInfo)
    {
        // the event will be triggered for every animation on animation layer,
        // we check if this is the animator that we need to call from the component.
        if (AnimationHandler.AnimatorInstance == animator)
        {
            // Finish runs only for this handler's animator. Animations ending on other characters
            // are ignored.
            Finish();
        }
    }
}
