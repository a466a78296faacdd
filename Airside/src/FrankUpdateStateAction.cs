/*
 * Pushes a chosen FrankState into the FrankCar component on the FSM's owner target when the state
 * is entered, then finishes. A missing component is logged instead of updated.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// TORBENIA: Update Frank's current state.
public class FrankUpdateStateAction : FsmStateAction
{
    [CheckForComponent(typeof(FrankCar))] public FsmOwnerDefault FsmOwnerGameObject;

    public FrankState StateToUpdate;

    public override void OnEnter()
    {
        // A None state is only logged here; execution continues and the None value is still passed
        // to UpdateFrankState.
        if (StateToUpdate == FrankState.None)
        {
            TORBENIADebug.LogError(string.Format("Frank interaction cannot be none."));
        }
        var go = Fsm.GetOwnerDefaultTarget(FsmOwnerGameObject);

        FrankCar frankStateComp = go.GetComponent<FrankCar>();

        if (frankStateComp == null)
        {
            TORBENIADebug.LogError("Missing Frank component on Frank FSM.");
        }
        else
        {
            frankStateComp.UpdateFrankState(StateToUpdate);
        }

        Finish();
    }

    /// <summary>
    /// Finish is already called in OnEnter, so this only ends the action if it is still running on
    /// an update tick.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        Finish();
    }
}
