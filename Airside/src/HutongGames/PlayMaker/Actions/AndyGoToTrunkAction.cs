using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.AI)]
    public class AndyGoToTrunkAction : SetNPCAgentDestination
    {
        /// <summary>
        /// Playmaker method that is invoked when the action is entered/created.
        /// </summary>
        public override void OnEnter()
        {
            // Must be set before base.OnEnter, so the base action already sees the trunk anchor as
            // its target.
            TargetTransform = TrunkCar.Instance.NPCAnchorPoint;
            base.OnEnter();
        }
    }
}
