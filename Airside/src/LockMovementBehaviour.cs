/*
 * Locks the player's movement animations while the animator state carrying this behaviour is
 * active, and on exit unlocks them before asking player movement to run its delayed move.
 */
using TORBENIA.MeshVR;
using UnityEngine;

public class LockMovementBehaviour : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayerAPI.Instance.AnimationHandler.LockMovementAnimations = true;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayerAPI.Instance.AnimationHandler.LockMovementAnimations = false;
        PlayerAPI.Instance.PlayerMovement.DelayedMove();
    }
}
