/*
 * Turns move input into a walk target: each screen position from OnMoveInput is raycast from the
 * main camera, and the hit point goes to the local player's PlayerMovement.
 */
using UnityEngine;

public class DestinationPicker : MonoBehaviour
{
    private void Start()
    {
        InputManager.Instance.OnMoveInput += SetTargetPosition;
    }

    private void OnDestroy()
    {
        InputManager.Instance.OnMoveInput -= SetTargetPosition;
    }

    private void SetTargetPosition(Vector3 screenPosition, bool _isTapBlocked)
    {
        if (_isTapBlocked == true) return;
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        RaycastHit hit;

        // Masks out only the proxy avatar layer, so other players' avatars never catch the ray.
        int mask = ~(1 << LayerMask.NameToLayer(LayerName.ProxyAvatar.ToString()));

        if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
        {
            PlayerAPI.Instance.PlayerMovement.SetTargetPosition(hit.point, null, false, null);
        }
    }
}
