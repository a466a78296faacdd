/*
 * Passes a chosen StellaState to the StellaCar on the target object, then finishes.
 */
using HutongGames.PlayMaker;

public class StellaUpdateStateAction : FsmStateAction
{
    [CheckForComponent(typeof(StellaCar))]
    public FsmOwnerDefault FsmOwnerGameObject;

    public StellaState StateToUpdate;

    public override void OnEnter()
    {
        // None is only logged, and the lookup and update below still run with it.
        if(StateToUpdate == StellaState.None)
        {
            TORBENIADebug.LogError(string.Format("Stella interaction cannot be none."));
        }

        var go = Fsm.GetOwnerDefaultTarget(FsmOwnerGameObject);
        StellaCar stella = go.GetComponent<StellaCar>();

        if (stella == null)
        {
            TORBENIADebug.LogError("Missing Stella component on Stella FSM.");
        }
        else
        {
            stella.UpdateStellaState(StateToUpdate);
        }

        // Finish is reached on every path, including a missing StellaCar.
        Finish();
    }
}
