/*
 * Pushes a chosen GallonState into the GallonCar component on the FSM's owner target when the
 * state is entered, then finishes. A missing component is logged instead of updated.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// TORBENIA: Update Gallon's current state.
public class GallonUpdateStateAction : FsmStateAction
{
    [CheckForComponent(typeof(GallonCar))] public FsmOwnerDefault FsmOwnerGameObject;

    public GallonState StateToUpdate;

    public override void OnEnter()
    {
        // Logging a None state does not stop the method; the update below still runs with None.
        if (StateToUpdate == GallonState.None)
        {
            TORBENIADebug.LogError(string.Format("Gallon interaction cannot be none."));
        }
        var go = Fsm.GetOwnerDefaultTarget(FsmOwnerGameObject);

        GallonCar gallonStateComp = go.GetComponent<GallonCar>();

        if (gallonStateComp == null)
        {
            TORBENIADebug.LogError("Missing Gallon component on Gallon FSM.");
        }
        else
        {
            gallonStateComp.UpdateGallonState(StateToUpdate);
        }

        Finish();
    }

}
