/*
 * Pushes a chosen LssState into the LiftyShiftySwityCars component on the FSM's owner target when
 * the state is entered, then finishes. If that component is absent, an error is logged instead.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// TORBENIA: Update LiftyCar's current state.
public class LiftyUpdateStateAction : FsmStateAction
{
    [CheckForComponent(typeof(LiftyShiftySwityCars))]
    public FsmOwnerDefault FsmOwnerGameObject;

    public LssState StateToUpdate;

    public override void OnEnter()
    {
        // A None state only produces an error log; the update further down still receives None.
        if (StateToUpdate == LssState.None)
        {
            TORBENIADebug.LogError(string.Format("[Lss:o] interaction cannot be none."));
        }
        var go = Fsm.GetOwnerDefaultTarget(FsmOwnerGameObject);

        LiftyShiftySwityCars liftyController = go.GetComponent<LiftyShiftySwityCars>();

        if (liftyController == null)
        {
            TORBENIADebug.LogError("[Lss:o] Missing LiftyShiftySwityCars component on Lifty FSM.");
        }
        else
        {
            liftyController.UpdateLssState(StateToUpdate);
        }

        Finish();
    }

}
