/*
 * A PlayMaker state action that fires the named trigger on the assigned Animator when its state is
 * entered, then finishes at once. Awake logs an error and finishes when either field is unset.
 */
using UnityEngine;
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

public class SetTriggerAnimatorAction : FsmStateAction {

	[RequiredField]
	public string TriggerName;

    [RequiredField]
    public Animator AnimatorInstance;

	public SetTriggerAnimatorAction()
	{

	}

	public override void Awake()
	{
		base.Awake();

		if (string.IsNullOrEmpty(TriggerName))
		{
			TORBENIADebug.LogError(String.Format("SetTriggerAnimatorAction.Awake() -  Trigger name is empty on {0}.", Owner.name));
			Finish();
		}

        if (AnimatorInstance == null)
        {
			TORBENIADebug.LogError(String.Format("SetTriggerAnimatorAction.Awake() -  AnimatorInstance is null on {0}.", Owner.name));
            Finish();
        }
	}

	public override void OnEnter()
	{
		base.OnEnter();

	    AnimatorInstance.SetTrigger(TriggerName);
        // Finishing right after the trigger marks the action done, so it does no work on later
        // frames.
        Finish();
	}
}
