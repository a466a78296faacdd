/*
 * Sends a movement component toward the target object's position, or the owner's when none is set,
 * and finishes either at once or when the movement component calls back on arrival.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Movement")]
public class SetDestinationAction : FsmStateAction
{
    #region Properties and Members

    [CheckForComponent(typeof(PlayerMovement))]
    [Tooltip("If an PlayerMovement handler is not set, we will set the player's movement.")]
    public PlayerMovement PlayerMovement;

    [Tooltip("If a GameObject handler is not set, we will use the Owner of this FSM.")]
    public FsmGameObject TargetPosition;

    [Tooltip("Will call FINISH on arrival to destination, else it'll call FINISH immediatly.")]
    public bool FinishOnArrival;

    [Tooltip("Do we want to lock movement in this action call?, only works if set to player.")]
    public bool LockMovement;

    #endregion Properties and Members

    /// <summary>
    /// Called when the state is entered.
    /// </summary>
    public override void OnEnter()
    {
        Vector3 targetPosition;

        if (TargetPosition.Value == null)
        {
            targetPosition = Owner.transform.position;
        }
        else
        {
            targetPosition = TargetPosition.Value.transform.position;
        }

        if (PlayerMovement == null)
        {
            // Only the player path passes LockMovement; an assigned PlayerMovement gets the
            // two-argument call.
            PlayerAPI.Instance.PlayerMovement.SetTargetPosition(targetPosition, OnArriveAtDestination, LockMovement);
        }
        else
        {
            PlayerMovement.SetTargetPosition(targetPosition, OnArriveAtDestination);
        }

        // With FinishOnArrival false the action finishes now, though the arrival callback has
        // still been handed over.
        if (!FinishOnArrival)
        {
            Finish();
        }
    }

    /// <summary>
    /// Callback passed to SetTargetPosition; it finishes the action whatever FinishOnArrival holds.
    /// </summary>
    private void OnArriveAtDestination()
    {
        Finish();
    }
}
