using System;
using UnityEngine;

namespace TORBENIA.UnityExtensions
{
    /// <summary>
    /// Various extension methods for the <see cref="UnityEngine.Transform"/> class.
    /// </summary>
    public static class TransformHelpers
    {
        /// <summary>
        /// Gets the path of the Transform within the Hierarchy. 
        /// </summary>
        /// <returns>The path. For example, "/Parent/Child"</returns>
        /// <param name="transform">The Transform in question.</param>
        public static string GetPath(this Transform transform)
        {
            //recurse to get the full path of the current transform
            return transform.parent == null ? "/" + transform.name : transform.parent.GetPath() + "/" + transform.name;
        }

        /// <summary>
        /// Clones the Transform. 
        /// </summary>
        /// <returns>The new, cloned Transform</returns>
        /// <param name="transform">The Transform to be cloned</param>
        public static Transform Clone(this Transform transform)
        {
            GameObject goCopy = new GameObject();
            Transform tCopy = goCopy.GetComponent<Transform>();
            tCopy.localPosition = transform.localPosition;
            tCopy.localRotation = transform.localRotation;
            tCopy.localScale = transform.localScale;
            // The copy has no parent, so these world assignments replace the local position and
            // rotation set above. The result sits where the source sits in the world, with the
            // source's local scale.
            tCopy.position = transform.position;
            tCopy.rotation = transform.rotation;
            return tCopy;
        }

        /// <summary>
        /// Finds the in Hierarchy. Be aware: Suffers various edge cases and lots of recursion!
        /// </summary>
        /// <returns>The in hierarchy.</returns>
        /// <param name="transform">Transform.</param>
        /// <param name="transformName">Transform name.</param>
        public static Transform FindInHierarchy(this Transform transform, string transformName)
        {
            // Includes this transform itself and skips inactive children. Returns the first match
            // in depth-first order, compared case-insensitively with current-culture rules.
            foreach (Transform t in transform.GetComponentsInChildren<Transform>())
            {
                if (String.Compare(t.name, transformName, true) == 0)
                {
                    return t;
                }
            }

            // Returns null when no transform has the name.
            return null; // None found!
        }
    }
}
