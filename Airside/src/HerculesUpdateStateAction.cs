/*
 * Pushes a chosen HerculesState into the HerculesCar component on the FSM's owner target when the
 * state is entered, then finishes. A missing component is logged instead of updated.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// TORBENIA: Update Hercules's current state.
public class HerculesUpdateStateAction : FsmStateAction
{
    [CheckForComponent(typeof(HerculesCar))] public FsmOwnerDefault FsmOwnerGameObject;

    public HerculesState StateToUpdate;

    public override void OnEnter()
    {
        // A None state is only logged; the method goes on and still hands None to
        // UpdateHerculesState.
        if (StateToUpdate == HerculesState.None)
        {
            TORBENIADebug.LogError(string.Format("Hercules interaction cannot be none."));
        }
        var go = Fsm.GetOwnerDefaultTarget(FsmOwnerGameObject);

        HerculesCar HerculesStateComp = go.GetComponent<HerculesCar>();

        if (HerculesStateComp == null)
        {
            TORBENIADebug.LogError("Missing Hercules component on Hercules FSM.");
        }
        else
        {
            HerculesStateComp.UpdateHerculesState(StateToUpdate);
        }

        Finish();
    }
}
