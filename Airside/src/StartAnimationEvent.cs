/*
 * An animator state behaviour that raises OnStartAnimation each time its state is entered; with no
 * subscribers it does nothing.
 */
using UnityEngine;
using System;

public class StartAnimationEvent : StateMachineBehaviour {

    public event Action OnStartAnimation;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (OnStartAnimation != null)
            OnStartAnimation();
    }
}
