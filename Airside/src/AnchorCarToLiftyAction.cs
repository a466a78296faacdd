/*
 * Tells the LiftyShiftySwityCars singleton to anchor or release one vehicle when the state is
 * entered, then finishes at once. A Vehicle.None target only logs a warning, skips the call and
 * finishes.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class AnchorCarToLiftyAction : FsmStateAction
{
    public bool Anchor;
    public Vehicle VehicleToAnchor;

    public override void OnEnter()
    {
        base.OnEnter();

        if(VehicleToAnchor == Vehicle.None)
        {
            TORBENIADebug.LogWarning("AnchorCarToLiftyAction.OnEnter() - Vehicle cannot be null.");
            Finish();
            return;
        }

        LiftyShiftySwityCars.Instance.AnchorCar(VehicleToAnchor, Anchor);

        Finish();
    }
}
