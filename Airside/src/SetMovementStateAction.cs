/*
 * Enables or disables movement on a character's PlayerMovement, choosing the assigned component,
 * else one found in the owner's parents, with UsePlayer overriding both, and finishes on entry.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Movement")]
public class SetMovementStateAction : FsmStateAction
{
    [Tooltip("If an PlayerMovement handler is not set, we will look for one in the parent object.")]
    [CheckForComponent(typeof(PlayerMovement))]
    public PlayerMovement PlayerMovement;

    [Tooltip("If set to true, we'll lock our player always, else we'll use the AnimationHandler above.")]
    public bool UsePlayer;

    public bool CanMove;

    public bool StopMoving = true;

    public bool ClearDestinationTarget = true;

    /// <summary>
    /// Called when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        // The found component is stored in the public field, so later visits skip the search.
        if (PlayerMovement == null)
        {
            PlayerMovement = Owner.GetComponentInParent<PlayerMovement>();
        }

        if (UsePlayer)
        {
            PlayerMovement = PlayerAPI.Instance.PlayerMovement;
        }

        if (PlayerMovement == null)
        {
            TORBENIADebug.LogError("No Animation handler found on " + Owner.name + ".");
            Finish();
            return;
        }

        // StopMoving and ClearDestinationTarget default to true and are passed on together with
        // CanMove.
        PlayerMovement.ToggleMovement(CanMove, StopMoving, ClearDestinationTarget);
        Finish();
    }
}
