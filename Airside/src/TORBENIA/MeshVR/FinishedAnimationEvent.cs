/*
 * Raises one static callback with the animator and state info when any state carrying this
 * behaviour exits, so subscribers hear exits from every animator using it.
 */
using System;
using UnityEngine;

namespace TORBENIA.MeshVR
{
    public class FinishedAnimationEvent : StateMachineBehaviour
    {

        public static Action<Animator, AnimatorStateInfo> OnFinishedAnimation;

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (OnFinishedAnimation != null)
            {
                OnFinishedAnimation(animator, stateInfo);
            }
        }
    }
}
