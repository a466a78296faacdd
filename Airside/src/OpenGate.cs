/*
 * Swings a gate open when AirportManager raises OnOpenGateAction for the matching Vehicle, holds
 * it open, then swings it shut. Update rotates the gate from the closed rotation captured in
 * OnEnable toward RotationWhenOpen. Once TimeToStayOpen has passed, it switches to closing, resets
 * the timer and plays the close sound, then stops after another TimeToAnimate.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

/// <summary>
/// Opens the gate in the direction
/// </summary>
public class OpenGate : MonoBehaviour
{
    public Vehicle VehicleGate;

    public float TimeToAnimate = 1f;
    public float TimeToStayOpen = 5f;
    public Vector3 RotationWhenOpen;

    public string DoorOpenSound;
    public string DoorCloseSound;

    private bool _isOpen;
    private bool _isAnimating;
    private Quaternion _closedRotation;
    private float _elapsedTimeAnimatingGate;

    private void OnEnable()
    {
        // This is captured on each enable, so the gate must be closed whenever it is enabled.
        _closedRotation = transform.localRotation;
        AirportManager.Instance.OnOpenGateAction += OnOpenGateAction;
    }

    private void OnDisable()
    {
        AirportManager.Instance.OnOpenGateAction -= OnOpenGateAction;
    }

    private void OnOpenGateAction(Vehicle vehicleGate)
    {
        if (vehicleGate != VehicleGate)
            return;
        _isOpen = true;
        _isAnimating = true;
        _elapsedTimeAnimatingGate = 0f;
        MasterAudio.PlaySound3DFollowTransform(DoorOpenSound, transform);
    }

    public void Update()
    {
        if (_isAnimating)
        {
            _elapsedTimeAnimatingGate += Time.deltaTime;
            var percentageComplete = _elapsedTimeAnimatingGate/TimeToAnimate;
            transform.localRotation = _isOpen
                ? Quaternion.Lerp(_closedRotation, Quaternion.Euler(RotationWhenOpen), percentageComplete)
                : Quaternion.Lerp(Quaternion.Euler(RotationWhenOpen), _closedRotation, percentageComplete);

            // One timer covers both opening and holding, so TimeToAnimate 1 and TimeToStayOpen 5
            // keep the gate fully open for about four seconds.
            if (_isOpen && _elapsedTimeAnimatingGate > TimeToStayOpen)
            {
                _isOpen = false;
                MasterAudio.PlaySound3DFollowTransform(DoorCloseSound, transform);
                _elapsedTimeAnimatingGate = 0f;
            }
            if (_isOpen == false && _elapsedTimeAnimatingGate > TimeToAnimate)
            {
                _isAnimating = false;
            }
        }
    }
}
