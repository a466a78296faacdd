/*
 * Rotates the object each physics step. In Loop mode it spins about AxisVector3 by RotateSpeed
 * degrees per step. In PingPong mode it swings the Y angle between MinYAngle and MaxYAngle, each
 * leg taking TimeToAnimate seconds. Awake sets the starting rotation to MinYAngle about Y.
 */
using UnityEngine;

public class SimpleRotate : MonoBehaviour
{
    public enum AnimType    {Loop, PingPong}

    public float RotateSpeed = 5f;
    public Vector3 AxisVector3 = Vector3.up;

    public float MinYAngle;
    public float MaxYAngle;
    public AnimType AnimationType;
    public float TimeToAnimate;

    private bool _direction;                //true is Increasseing, false Decreasing
    private float _elapsedTimeAnimating;

    //------------------------------------------------------------------------------------//

    private void Awake()
    {
        transform.rotation = Quaternion.Euler(0, MinYAngle, 0);
    }

    //------------------------------------------------------------------------------------//

    public void FixedUpdate ()
    {
        if (AnimationType == AnimType.Loop)
        {
            // Speed is per physics step, so degrees per second depend on the fixed timestep.
            transform.Rotate(AxisVector3, RotateSpeed);
            return;
        }

        if (AnimationType == AnimType.PingPong)
        {
            _elapsedTimeAnimating += Time.deltaTime;

            // _direction starts false, so the first leg runs from MaxYAngle down to MinYAngle even
            // though Awake set MinYAngle.
            var newAngle = _direction ? Mathf.Lerp(MinYAngle, MaxYAngle, _elapsedTimeAnimating / TimeToAnimate) : Mathf.Lerp(MaxYAngle, MinYAngle, _elapsedTimeAnimating / TimeToAnimate);

            transform.rotation = Quaternion.Euler(0, newAngle, 0);

            if (_elapsedTimeAnimating > TimeToAnimate)
            {
                _direction = !_direction;
                // Resetting to zero discards any time past TimeToAnimate, so each leg starts
                // exactly at its end angle.
                _elapsedTimeAnimating = 0;
            }
        }
    }
}
