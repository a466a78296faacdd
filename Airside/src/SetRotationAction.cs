/*
 * Turns a player to match the rotation of a target GameObject, or of the FSM owner when no target
 * is set. OnEnter picks the rotation, then the PlayerMovement: the assigned one, or the local
 * player's from PlayerAPI. It applies the rotation through either the networked or the local-only
 * setter. With FinishOnArrival, it subscribes to OnFinishedForcedRotation and finishes from that
 * callback. OnExit unsubscribes under the same flag, so the flag must not change between entry and
 * exit.
 */
using UnityEngine;
using HutongGames.PlayMaker;

// Rotate a player to the rotation of a GameObject.
[ActionCategory("TORBENIA/Movement")]
public class SetRotationAction : FsmStateAction
{
    [Tooltip("If a GameObject handler is not set, we will use the Owner of this FSM.")]
    public FsmGameObject TargetGameObject;

    [Tooltip("If an PlayerMovement handler is not set, we will set the player's movement.")]
    [CheckForComponent(typeof(PlayerMovement))]
    public PlayerMovement PlayerMovement;
    private PlayerMovement _playerMovement;

    [Tooltip("Will call FINISH on arriving at desired rotation, else it'll call FINISH immediatly.")]
    public bool FinishOnArrival = true;
    public bool IsNetworked = true;

    public override void OnEnter()
    {
        Quaternion lookAtRotation;

        if (TargetGameObject.Value == null)
        {
            // The owner's own rotation is copied, not a direction pointing at the owner.
            lookAtRotation = Owner.transform.rotation;
        }

        else
        {
            lookAtRotation = TargetGameObject.Value.transform.rotation;
        }

        if (PlayerMovement == null)
        {
            _playerMovement = PlayerAPI.Instance.PlayerMovement;
        }

        else
        {
            _playerMovement = PlayerMovement;
        }

        if (IsNetworked)
        {
            _playerMovement.SetTargetRotation(lookAtRotation);
        }

        else
        {
            _playerMovement.SetTargetRotationLogic(lookAtRotation);
        }
        
        // Without FinishOnArrival the action finishes before the rotation completes, and no
        // handler is attached.
        if (!FinishOnArrival)
        {
            Finish();
        }

        else
        {
            _playerMovement.OnFinishedForcedRotation += OnFinishedRotating;
        }

    }

    public override void OnExit()
    {
        base.OnExit();
        
        if (FinishOnArrival)
        {
            _playerMovement.OnFinishedForcedRotation -= OnFinishedRotating;
        }

    }

    void OnFinishedRotating()
    {
        Finish();
    }
}
