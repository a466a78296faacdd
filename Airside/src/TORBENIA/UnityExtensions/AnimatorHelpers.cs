using UnityEngine;

namespace TORBENIA.UnityExtensions
{
    /// <summary>
    /// Checks on an Animator's state machine behaviours.
    /// </summary>
    public static class AnimatorHelpers
    {
        /// <summary>
        /// Returns the animator's behaviour of type T, logging an error when its controller has none.
        /// </summary>
        public static T CheckBehaviourExists<T>(Animator animator) where T : StateMachineBehaviour
        {
            T behaviour = animator.GetBehaviour<T>();
            if (behaviour == null)
            {
                TORBENIADebug.LogErrorFormat("{0} (Animator) - State machine behaviour {1} is missing.", animator.name, typeof(T).Name);
            }

            return behaviour;
        }
    }
}
