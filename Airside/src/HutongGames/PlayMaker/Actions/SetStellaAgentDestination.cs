/*
 * Gives the base interpolation the active plane's StellaAnchorPoint as its target, assigned after
 * base.OnEnter has captured the owner's starting position and rotation.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory( ActionCategory.AI )]
    public class SetStellaAgentDestination : SetNavDestinationBase
    {
        #region Overrides

        public override void OnEnter()
        {
            base.OnEnter();

            TargetTransform = AirportManager.Instance.CurrentActivePlane.StellaAnchorPoint;
        }

        #endregion
    }
}
