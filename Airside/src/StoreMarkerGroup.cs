/*
 * Spins this object about its up axis with horizontal drags: a 10-unit drag turns it 3 degrees.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StoreMarkerGroup : MonoBehaviour, IDragHandler
{
    public float anglePerDelta = 0.3f;

    public void OnDrag(PointerEventData pointerEventData)
    {
        this.transform.Rotate(Vector3.up, -pointerEventData.delta.x * anglePerDelta);
    }
}
