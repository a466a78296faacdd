/*
 * Attaches a cleanup component to the owner, links it to this FSM, then finishes.
 */
using HutongGames.PlayMaker;

[ActionCategory("TORBENIA/Customisations")]
public class OnEquipItemCleanupAction : FsmStateAction
{
    public override void OnEnter()
    {
        var cleanupScript = Owner.AddComponent<OnEquipItemChangeCleanup>();
        cleanupScript.FSM = Fsm;

        Finish();
    }
}
