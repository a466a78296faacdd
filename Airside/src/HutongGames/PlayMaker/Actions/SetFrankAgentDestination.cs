/*
 * Moves the owner to the active plane's LssAnchorPoint with the base class's timed interpolation;
 * the target is set after base.OnEnter, which only records the starting pose.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.AI )]
	public class SetFrankAgentDestination : SetNavDestinationBase
	{
		#region Overrides

		public override void OnEnter()
		{
			base.OnEnter();
			
			TargetTransform = AirportManager.Instance.CurrentActivePlane.LssAnchorPoint;
		}

		#endregion
	}
}
