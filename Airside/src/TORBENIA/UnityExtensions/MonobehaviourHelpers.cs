using UnityEngine;

namespace TORBENIA.UnityExtensions
{
    /// <summary>
    /// Checks a component runs on its own references, usually in Awake or Start. Each check logs an
    /// error naming the owner and the missing piece, so a scene or prefab set up wrongly is seen in
    /// the log at once; none of them throws.
    /// </summary>
    public static class MonobehaviourHelpers
    {
        /// <summary>
        /// Logs an error when a reference that should have been set in the inspector is missing.
        /// </summary>
        public static void CheckReferenceSet<T>(this Component owner, T reference) where T : Object
        {
            if (reference == null)
            {
                TORBENIADebug.LogErrorFormat("{0} ({1}) - A reference of type {2} is not set.", owner.name, owner.GetType().Name, typeof(T).Name);
            }
        }

        /// <summary>
        /// Logs an error when the array is missing or empty, and one for each element that is not set.
        /// </summary>
        public static void CheckArrayReferenceSet<T>(this Component owner, T[] references) where T : Object
        {
            if (references == null || references.Length == 0)
            {
                TORBENIADebug.LogErrorFormat("{0} ({1}) - The array of {2} is not set.", owner.name, owner.GetType().Name, typeof(T).Name);
                return;
            }

            for (int i = 0; i < references.Length; i++)
            {
                if (references[i] == null)
                {
                    TORBENIADebug.LogErrorFormat("{0} ({1}) - Element {2} of the array of {3} is not set.", owner.name, owner.GetType().Name, i, typeof(T).Name);
                }
            }
        }

        /// <summary>
        /// Returns the component of type T on the owner's GameObject, logging an error when there
        /// is none.
        /// </summary>
        public static T CheckComponentExists<T>(this Component owner) where T : Component
        {
            T component = owner.GetComponent<T>();
            if (component == null)
            {
                TORBENIADebug.LogErrorFormat("{0} ({1}) - Component {2} is missing on the GameObject.", owner.name, owner.GetType().Name, typeof(T).Name);
            }

            return component;
        }

        /// <summary>
        /// Fills the field with the component on the owner's GameObject when the field is not
        /// already set, logging an error when there is none.
        /// </summary>
        public static void CheckComponentExists<T>(this Component owner, ref T component) where T : Component
        {
            if (component == null)
            {
                component = owner.CheckComponentExists<T>();
            }
        }

        /// <summary>
        /// Returns the first component of type T on the owner or its children, logging an error
        /// when there is none.
        /// </summary>
        public static T CheckChildComponentExists<T>(this Component owner) where T : Component
        {
            T component = owner.GetComponentInChildren<T>();
            if (component == null)
            {
                TORBENIADebug.LogErrorFormat("{0} ({1}) - Component {2} is missing on the GameObject and its children.", owner.name, owner.GetType().Name, typeof(T).Name);
            }

            return component;
        }
    }
}
