/*
 * Turns a target object about its own vertical axis while the pointer drags over this element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RotateCharacterOnPlayerCard : MonoBehaviour, IDragHandler
{
    public GameObject targetToRotate;
    public float anglePerDelta = 0.3f;
    public float maxRotationDelta = 100;

    public void OnDrag(PointerEventData eventData)
    {
        // Horizontal drag maps linearly to yaw: a 10-pixel drag to the right gives -3 degrees with
        // the default factor of 0.3.
        targetToRotate.transform.RotateAround(targetToRotate.transform.position, Vector3.up, (-eventData.delta.x) * anglePerDelta);
    }
}
