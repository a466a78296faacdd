/*
 * Asks AirportManager to fire its open-gate event for the configured vehicle on entry, then
 * finishes immediately.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class OpenGateAction : FsmStateAction
{
    public Vehicle VehicleGate;

    public override void OnEnter()
    {
        AirportManager.Instance.FireOpenGateEvent(VehicleGate);
        Finish();
    }
}
