/*
 * Paths the NavMeshAgent to the active plane's LssAnchorPoint; NavTarget is forced to None first
 * so the base OnEnter keeps this transform instead of looking one up.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;


[ActionCategory( ActionCategory.AI )]
public class SetLiftyAgentDestination : SetAgentDestination
{
	#region Overrides

	public override void OnEnter()
	{
		NavTarget = NavHelper.NavTarget.None;
		TargetTransform = AirportManager.Instance.CurrentActivePlane.LssAnchorPoint;
		base.OnEnter();
	}

	#endregion
}
