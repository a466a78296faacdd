/*
 * Two actions that send the Trunk vehicle along its job route. Each takes the outbound or return
 * path from a singleton, then runs the shared Trunk destination setup.
 */
namespace HutongGames.PlayMaker.Actions
{
    using UnityEngine;
    using SWS;

    [ActionCategory(ActionCategory.NPC)]
    public class TrunkGoFromJobDestinationAction : SetTrunkSWSNavDestination
    {
        public override void OnEnter()
        {
            SwsPointsPath = AndyController.Instance.TrunkJobPathBack;

            base.OnEnter();
        }
    }

    [ActionCategory(ActionCategory.NPC)]
    public class TrunkGoToJobDestinationAction : SetTrunkSWSNavDestination
    {
        public override void OnEnter()
        {
            SwsPointsPath = AndyController.Instance.TrunkJobPathTo;

            base.OnEnter();
        }
    }
}
