/*
 * Opens a door when a NavMeshAgent enters its trigger, and closes it once no agent is within
 * DistanceToCheckDoorsOpen. OnTriggerEnter calls OpenDoor, which sets the target state, restarts
 * the animation timer and plays sounds. Update then moves the animated object between the closed
 * pose captured in Start and the open pose over TimeToAnimate. CheckProximity runs on a repeating
 * timer, looks for agents around an open door and calls OpenDoor(false) when none are found.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]
public class OpenDoorOnProximity : MonoBehaviour
{
    /// <summary>
    /// Interval in seconds between CheckProximity runs, so an open door closes at the first check
    /// after the last agent has left the radius.
    /// </summary>
    private const float TIME_BETWEEN_CHECKS = 5f;
    private const float SPEED_MULTIPLIER_WHEN_ANIMATING_DOORS = 2f;

    /// <summary>
    /// When left empty, Start falls back to this object's own transform.
    /// </summary>
    public Transform ObjectToAnimate;

    public float TimeToAnimate = 3f;
    public Vector3 OpenPosition;
    public Vector3 OpenRotation;
    public Vector3 OpenScale = Vector3.one;

    public float DistanceToCheckDoorsOpen = 10f;

    public bool LoopingOpenSound;

    public string SoundClipToPlayOnOpen;
    public string SoundClipToPlayOnClose;

    private bool _isOpening;
    private bool _isClosing;
    private bool _animateDoor;
    private bool _isDoorOpen;
    private Vector3 _closedScale;
    private Vector3 _closedPosition;
    private Quaternion _closedRotation;
    private float _elapsedTimeAnimatingDoor;

    void Start()
    {
        // The closed pose is read once from the local transform, and every later close animates
        // back to it.
        if (ObjectToAnimate == null)
            ObjectToAnimate = transform;
        _closedScale = ObjectToAnimate.transform.localScale;
        _closedPosition = ObjectToAnimate.transform.localPosition;
        _closedRotation = ObjectToAnimate.transform.localRotation;

        // Runs first at time 0 and is invoked by name, so renaming CheckProximity stops doors from
        // closing.
        InvokeRepeating("CheckProximity", 0f, TIME_BETWEEN_CHECKS);
    }

    void OnTriggerEnter(Collider other)
    {
        NavMeshAgent agent = other.transform.GetComponent<NavMeshAgent>();
        if (agent != null)
        {
            OpenDoor(true);
            // Halving here and doubling in OnTriggerExit bring the speed back to its start value
            // when each enter is matched by an exit, e.g. 4 to 2 to 4.
            agent.speed *= 0.5f; // Makes the agent slower when opening (or closing) the door
        }
    }

    void OnTriggerExit(Collider other)
    {
        NavMeshAgent agent = other.transform.GetComponent<NavMeshAgent>();
        if (agent != null)
            agent.speed *= SPEED_MULTIPLIER_WHEN_ANIMATING_DOORS;
    }
 

    void Update() 
    {
        if (_animateDoor)
        {
            _elapsedTimeAnimatingDoor += Time.deltaTime;
            // With TimeToAnimate 3, after 1.5 seconds this is 0.5; it can pass 1 on the final
            // frame.
            var percentageComplete = _elapsedTimeAnimatingDoor / TimeToAnimate;

            if (_isDoorOpen)
            {
                // Position and scale lerp from their current value each frame, so they ease in
                // faster than linear, while rotation lerps from a fixed start pose.
                ObjectToAnimate.transform.localPosition = Vector3.Lerp(ObjectToAnimate.transform.localPosition, OpenPosition, percentageComplete);
                ObjectToAnimate.transform.localRotation = Quaternion.Lerp(_closedRotation, Quaternion.Euler(OpenRotation), percentageComplete);
                ObjectToAnimate.transform.localScale = Vector3.Lerp(ObjectToAnimate.transform.localScale, OpenScale, percentageComplete);
            }
            else
            {
                ObjectToAnimate.transform.localPosition = Vector3.Lerp(ObjectToAnimate.transform.localPosition, _closedPosition, percentageComplete);
                ObjectToAnimate.transform.localRotation = Quaternion.Lerp(Quaternion.Euler(OpenRotation), _closedRotation, percentageComplete);
                ObjectToAnimate.transform.localScale = Vector3.Lerp(ObjectToAnimate.transform.localScale, _closedScale, percentageComplete);
            }

            // Lerp clamps values above 1, so the last frame lands exactly on the target pose.
            if (_elapsedTimeAnimatingDoor > TimeToAnimate)
            {
                _animateDoor = false;
            }
        }
    }

    void CheckProximity()
    {
        if (_isDoorOpen == false)
            return; // nothing to do
         
        // Any collider in the sphere that carries a NavMeshAgent keeps the door open for another
        // interval.
        var hitColliders = Physics.OverlapSphere(ObjectToAnimate.transform.position, DistanceToCheckDoorsOpen);
        foreach (var hitCollider in hitColliders)
        {
            if (hitCollider.GetComponent<NavMeshAgent>())
                return; // If the door has a navmesh agent still near it then do nothing (keep the door open)
        }
            
        // Close the door
        OpenDoor(false);
    }

    void OpenDoor(bool state)
    {
        // A request for the current state is ignored, so a second agent entering does not restart
        // the animation or replay the sound.
        if (_isDoorOpen == state)
        {
            return;
        }
        _animateDoor = true;
        _isDoorOpen = state;
        _elapsedTimeAnimatingDoor = 0f;

        if (_isDoorOpen && !string.IsNullOrEmpty(SoundClipToPlayOnOpen))
        {
            MasterAudio.PlaySound3DAndForget(SoundClipToPlayOnOpen, transform);
        }
        // When the open sound loops, closing stops it instead of playing the close clip.
        if (LoopingOpenSound && !_isDoorOpen && !string.IsNullOrEmpty(SoundClipToPlayOnOpen))
        {
            // This is a looping sound and so we want to stop it now.
            MasterAudio.StopAllOfSound(SoundClipToPlayOnOpen);
        }
        else if (_isDoorOpen == false && !string.IsNullOrEmpty(SoundClipToPlayOnClose))
        {
            MasterAudio.PlaySound3DAndForget(SoundClipToPlayOnClose, transform);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Shows the radius that CheckProximity searches around the animated object.
        Gizmos.DrawWireSphere(ObjectToAnimate.transform.position, DistanceToCheckDoorsOpen);
    }

}
