/*
 * Reports each update whether LiftyShiftySwityCars needs fuel, by logging its FuelState and
 * RequireFuel values and sending one of two events.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class LiftyRequireFuelAction : FsmStateAction
{
    [Tooltip("Trigger event if LSS requires fuel.")]
    [RequiredField] public FsmEvent RequireFuelEvent;

    [Tooltip("Trigger event if LSS does not require fuel.")]
    [RequiredField] public FsmEvent DoesNotRequireFuelEvent;

    public override void OnUpdate()
    {
        base.OnUpdate();
        TORBENIADebug.Log(string.Format("LiftyRequireFuelAction - Fuel: {0}. Require Fuel: {1}.",
            LiftyShiftySwityCars.Instance.FuelState,
            LiftyShiftySwityCars.Instance.RequireFuel));
        // Nothing here calls Finish, so the chosen event is sent on every update while the action
        // is active.
        Fsm.Event(LiftyShiftySwityCars.Instance.RequireFuel ? RequireFuelEvent : DoesNotRequireFuelEvent);
    }

}
