/*
 * An extension method that stops a Rigidbody's movement and spin by zeroing both its linear and
 * angular velocity.
 */
using UnityEngine;

namespace TORBENIA.UnityExtensions
{
    public static class RigidbodyHelpers
    {
        public static void ResetVelocities(this Rigidbody rigidbody)
        {
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
        }
    }
}
