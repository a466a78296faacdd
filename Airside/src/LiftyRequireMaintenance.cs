/*
 * Reports each update whether LiftyShiftySwityCars needs maintenance, by logging its
 * MaintenanceState and RequireMaintenance values and sending one of two events.
 */
using TORBENIA.GeneralExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

public class LiftyRequireMaintenance : FsmStateAction
{
    [Tooltip("Trigger event if LSS requires maintenance.")]
    [RequiredField] public FsmEvent RequireMaintenanceEvent;

    [Tooltip("Trigger event if LSS does not require maintenance.")]
    [RequiredField] public FsmEvent DoesNotRequireMaintenanceEvent;

    public override void OnUpdate()
    {
        base.OnUpdate();
        TORBENIADebug.Log(string.Format("LiftyRequireMaintenance - Maintenace: {0}. Require Maintenance: {1}.",
            LiftyShiftySwityCars.Instance.MaintenanceState,
            LiftyShiftySwityCars.Instance.RequireMaintenance));
        // The action never finishes by itself; one of the two events is sent on every update while
        // it stays active.
        Fsm.Event(LiftyShiftySwityCars.Instance.RequireMaintenance ? RequireMaintenanceEvent : DoesNotRequireMaintenanceEvent);
    }

}
