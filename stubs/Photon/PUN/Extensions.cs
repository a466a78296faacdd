// Stand-in for Photon PUN classic (Extensions): the small helpers PUN adds to Unity types.
using UnityEngine;

public static class Extensions
{
    public static bool GetActive(this GameObject target)
    {
        return target.activeInHierarchy;
    }

    // True when the two points are closer than the given squared distance.
    public static bool AlmostEquals(this Vector3 target, Vector3 second, float sqrMagnitudePrecision)
    {
        return (target - second).sqrMagnitude < sqrMagnitudePrecision;
    }

    // True when the two rotations differ by less than the given angle (degrees).
    public static bool AlmostEquals(this Quaternion target, Quaternion second, float maxAngle)
    {
        return Quaternion.Angle(target, second) < maxAngle;
    }

    public static bool AlmostEquals(this float target, float second, float floatDiff)
    {
        return Mathf.Abs(target - second) < floatDiff;
    }
}
