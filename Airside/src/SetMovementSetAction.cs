using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Animation")]
public class SetMovementSetAction : FsmStateAction
{
    /// <summary>
    /// Collection of animations that we want to change to.
    /// </summary>
    [Tooltip("If an Animation handler is not set, we will look for one in the parent object.")]
    [CheckForComponent(typeof(AnimationHandler))]
    public AnimationHandler AnimationHandler;

    /// <summary>
    /// If set to true, player will always be binded to animation.
    /// </summary>
    [Tooltip("If set to true, we'll lock our player always, else we'll use the AnimationHandler above.")]
    public bool UsePlayer;

    /// <summary>
    /// How the player is going to walk after this Playmaker action is called.
    /// </summary>
    [Tooltip("The walk style the character is going to adopt")]
    public AnimationHelper.WalkStyle WalkStyle;

    /// <summary>
    /// Called when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        // Falls back to a handler on the owner or its parents. The result is written back into the
        // field for later entries.
        if (AnimationHandler == null)
        {
            AnimationHandler = Owner.GetComponentInParent<AnimationHandler>();
        }

        // UsePlayer is applied last, so it overrides both the assigned handler and the fallback.
        if (UsePlayer)
        {
            AnimationHandler = PlayerAPI.Instance.AnimationHandler;
        }

        if (AnimationHandler == null)
        {
            TORBENIADebug.LogError("No Animation handler found on " + Owner.name + ".");
            Finish();
            return;
        }

        // Swaps the animator overrides to the chosen walk style. The change stays until another
        // walk style is set.
        AnimationHandler.SetAnimatorOverrides(WalkStyle);
        Finish();
    }
}
