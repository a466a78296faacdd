/*
 * Points the agent at AndyController's job target transform, assigned before base.OnEnter so the
 * inherited entry logic already has it.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory( ActionCategory.AI )]
    public class SetAndyJobDestination : SetNPCAgentDestination
    {
	    public override void OnEnter()
	    {
		    TargetTransform = AndyController.Instance.AndyJobTargetTransform;
		    base.OnEnter();
	    }
    }
}
