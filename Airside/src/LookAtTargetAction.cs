/*
 * Turns a character's movement component to face a target position, either finishing at once or
 * waiting for that component to report that its forced rotation is done. The handler subscribed on
 * entry is removed on exit under the same FinishOnArrival test, so that flag must stay unchanged
 * while the state is active.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Movement")]
public class LookAtTargetAction : FsmStateAction
{
    #region Properties and Members
    [Tooltip("If a GameObject handler is not set, we will use the Owner of this FSM.")]
    public FsmGameObject TargetGameObject;

    [Tooltip("If an PlayerMovement handler is not set, we will set the player's movement.")]
    [CheckForComponent(typeof(PlayerMovement))]
    public PlayerMovement PlayerMovement;

    /// <summary>
    /// Handler resolved for this visit, either the assigned PlayerMovement or the player's own;
    /// OnExit unsubscribes from this same instance.
    /// </summary>
    private PlayerMovement _playerMovement;

    [Tooltip("Will call FINISH on arriving at desired rotation, else it'll call FINISH immediatly.")]
    public bool FinishOnArrival = true;

    public bool IsNetworked = true;
    #endregion Properties and Members

    /// <summary>
    /// Called when the state is entered.
    /// </summary>
    public override void OnEnter()
    {
        Vector3 targetPosition;

        if (TargetGameObject.Value == null)
        {
            targetPosition = Owner.transform.position;
        }
        else
        {
            targetPosition = TargetGameObject.Value.transform.position;
        }

        if (PlayerMovement == null)
        {
            _playerMovement = PlayerAPI.Instance.PlayerMovement;
        }
        else
        {
            _playerMovement = PlayerMovement;
        }

        // IsNetworked only chooses between the two movement calls; both receive the same position.
        if (IsNetworked)
        {
            _playerMovement.SetLookAt(targetPosition);
        }
        else
        {
            _playerMovement.SetLookAtLogic(targetPosition);
        }

        if (!FinishOnArrival)
        {
            Finish();
        }
        else
        {
            // Finish then comes from OnFinishedLookAt when OnFinishedForcedRotation is raised; if
            // it never fires, the state stays active until something else leaves it.
            _playerMovement.OnFinishedForcedRotation += OnFinishedLookAt;
        }
    }

    /// <summary>
    /// OnExit unsubscribe from event.
    /// </summary>
    public override void OnExit()
    {
        base.OnExit();

        if (FinishOnArrival)
        {
            _playerMovement.OnFinishedForcedRotation -= OnFinishedLookAt;
        }
    }

    /// <summary>
    /// On Event to call playmaker to call finish.
    /// </summary>
    private void OnFinishedLookAt()
    {
        Finish();
    }
}
