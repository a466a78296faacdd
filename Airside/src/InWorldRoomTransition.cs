using UnityEngine;

/// <summary>
/// In-world room transition
/// </summary>
public class InWorldRoomTransition : RoomTransition
{
    private Collider _collider;

    private void Awake()
    {
        _collider = GetComponent<Collider>();
    }

    private void OnEnable()
    {
        // OnEnable turns the collider back on, since OnTriggerEnter disables it after one use. It
        // also forces trigger mode so OnTriggerEnter fires.
        _collider.enabled = true;
        _collider.isTrigger = true;
    }

    // Goes through this object when there's an object entering
    private void OnTriggerEnter(Collider otherCollider)
    {
        // Only an enabled PlayerAPI counts, so other colliders and disabled player objects do not
        // switch rooms.
        var playerApi = otherCollider.gameObject.GetComponent<PlayerAPI>();
        if (playerApi != null && playerApi.enabled)
        {
            // We don't want to trigger the event twice or we'll queue many scene loads
            _collider.enabled = false;
            SwitchRoom();
        }
    }

}
