using UnityEngine;

namespace TORBENIA.UnityExtensions
{
    /// <summary>
    /// Stops both linear and angular motion at once.
    /// </summary>
    public static class RigidbodyHelpers
    {
        public static void ResetVelocities(this Rigidbody _rigidBody)
        {
            _rigidBody.velocity = Vector3.zero;
            _rigidBody.angularVelocity = Vector3.zero;
        }
    }
}
