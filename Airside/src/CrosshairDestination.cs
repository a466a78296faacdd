/*
 * Makes a UI crosshair follow the mouse after the first mouse press that comes after Start. Start
 * subscribes to InputManager's OnMouseDown. The handler then switches on per-frame tracking, and
 * Update writes the mouse position into the RectTransform each frame.
 */
using UnityEngine;

public class CrosshairDestination : MonoBehaviour
{
    private RectTransform _rectTransform;
    private bool _isActive;

    private void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        InputManager.Instance.OnMouseDown += OnMouseDown;
    }

    private void Update()
    {
        if (_isActive)
        {
            _rectTransform.transform.position = InputManager.Instance.MousePosition;
        }
    }

    private void OnDestroy()
    {
        InputManager.Instance.OnMouseDown -= OnMouseDown;
    }

    private void OnMouseDown()
    {
        // The handler removes itself here, so only the first press counts.
        InputManager.Instance.OnMouseDown -= OnMouseDown;
        _isActive = true;
    }
}
