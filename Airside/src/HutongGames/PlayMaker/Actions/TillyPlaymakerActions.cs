/*
 * Playmaker actions that point NPC navigation at job routes and switch an object between navmesh
 * agent and navmesh obstacle. The destination actions only pick their path or mover from a
 * singleton and leave the rest to their base OnEnter.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    using UnityEngine;
    using SWS;

    [ActionCategory(ActionCategory.NPC)]
    public class SetTillyJobDestinationAction : SetNPCAgentDestination
    {
        public bool StartJob;

        public override void OnEnter()
        {
            // StartJob true sends Tilly out along the job path, and false brings it back.
            SwsPointsPath = StartJob ? TillyController.Instance.JobPathTo : TillyController.Instance.JobPathBack;

            base.OnEnter();
        }
    }

    [ActionCategory(ActionCategory.NPC)]
    public class SetTrunkSWSNavDestination : SetSWSNavDestination
    {
        public override void OnEnter()
        {
            base.OnEnter();
            // The mover is assigned only after the base OnEnter has run, and subclasses set their
            // path before they call this OnEnter.
            BezierMoveInstance = TrunkCar.Instance.BezierMoveInstance;
        }
    }

}

public class ToggleObstacleAgentAction : FsmStateAction
{
    [CheckForComponent(typeof(NavMeshAgent))]
    public FsmOwnerDefault NavAgent;

    [CheckForComponent(typeof(NavMeshObstacle))]
    public FsmOwnerDefault NavObstacle;

    public FsmBool IsObstacle;

    public override void OnEnter()
    {
        NavMeshAgent navAgent = Fsm.GetOwnerDefaultTarget(NavAgent).GetComponent<NavMeshAgent>();
        NavMeshObstacle navObstacle = Fsm.GetOwnerDefaultTarget(NavObstacle).GetComponent<NavMeshObstacle>();

        if(navAgent == null || navObstacle == null)
        {
            TORBENIADebug.LogError("ToggleObstacleAgentAction - This action requires an Nav Mesh agent and an Nav Obstalce.");
            return;
        }

        // Both are switched off first, so only the one chosen below is left enabled.
        navAgent.enabled = false;
        navObstacle.enabled = false;

        if(IsObstacle.Value)
        {
            navObstacle.enabled = true;
        }
        else
        {
            navAgent.enabled = true;
        }

        Finish();
    }
}
