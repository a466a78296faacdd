/*
 * Turns touch input into game callbacks every frame and exposes them through a static Instance set
 * in Awake. Two touches produce a pinch zoom value. A single touch is tracked from Began to Ended
 * and classed by how long it lasts: a release within 0.2 seconds becomes a move input at the touch
 * point, while a longer press sends pan deltas as the finger moves and one last pan on release.
 * Each move or pan carries whether UI blocked the touch when it began. Escape opens a quit prompt
 * unless a warning is already showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputManager : MonoBehaviour
{
    private static InputManager _instance;
    public static InputManager Instance { get { return _instance; } }

    /// <summary>
    /// Screen position of the last single touch, in pixels; two-finger input does not update it.
    /// </summary>
    public Vector3 MousePosition;

    public event Action OnMouseUp;
    public event Action OnMouseDown;
    public Action<float> OnZoomInput;
    public Action<Vector3, bool> OnMoveInput;
    public Action<Vector2, bool> OnPanInput;

    /// <summary>
    /// Time.time when the current touch began, compared against the tap window.
    /// </summary>
    private float _moveStartTime;
    private bool _panOrTapBegun;
    private Vector2 _panLastPosition;
    /// <summary>
    /// Worked out once when the touch begins and passed with every move or pan sent for that touch.
    /// </summary>
    private bool _isTapBlocked;

    /// <summary>
    /// Scales the change in screen-normalized finger distance into a zoom value.
    /// </summary>
    private float INPUTMANAGER_ZOOMINPUT_PINCH_FACTOR = 1000;
    private float INPUTMANAGER_MOVEINPUT_TAP_TIMESPAN = 0.2f;

    private void Awake()
    {
        _instance = this;

        _moveStartTime = 0.0f;
        _panOrTapBegun = false;
        _panLastPosition = Vector2.zero;
        _isTapBlocked = false;
    }

    private void Update()
    {
        if (Input.touchCount == 2)
        {
            // Zoom is processed, and any pending pan or tap cancelled, only when a zoom listener
            // is set.
            if (OnZoomInput != null)
            {
                var touchZero = Input.GetTouch(0);
                var touchOne = Input.GetTouch(1);

                var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Distances are measured in screen-normalized units, so the result does not depend
                // on resolution. For example, fingers going from 0.30 to 0.35 apart give (0.35 -
                // 0.30) * 1000 = 50, and pinching inward gives a negative value.
                var prevTouchDeltaMag = ScreenNormalize(touchZeroPrevPos - touchOnePrevPos).magnitude;
                var touchDeltaMag = ScreenNormalize(touchZero.position - touchOne.position).magnitude;

                var zoomValue = (touchDeltaMag - prevTouchDeltaMag) * INPUTMANAGER_ZOOMINPUT_PINCH_FACTOR;

                OnZoomInput(zoomValue);

                // cancel pan or tap events
                _panOrTapBegun = false;
                _isTapBlocked = false;
            }
        }
        else if (Input.touchCount == 1)
        {
            var touch = Input.GetTouch(0);
            MousePosition = touch.position;

            // TAP OR PAN BEGIN.
            if (touch.phase == TouchPhase.Began)
            {
                _panLastPosition = touch.position;
                _moveStartTime = Time.time;
                _panOrTapBegun = true;

                _isTapBlocked = IsElementBlockingHit(touch.position);

                if (OnMouseDown != null)
                {
                    OnMouseDown();
                }
            }
            // TAP OR STOP PAN, DEPENDING IF IT's BEEN LONG PRESSED.
            else if (touch.phase == TouchPhase.Ended && _panOrTapBegun)
            {
                if (OnMouseUp != null)
                {
                    OnMouseUp();
                }

                // SHORT PRESS + UP, FOR TAPS: move input at the touch position.
                var touchTime = Time.time - _moveStartTime;
                // A release 0.2 seconds or less after Began counts as a tap; 0.15 seconds fires
                // OnMoveInput, while 0.5 seconds falls through to a final pan. With no move
                // listener set, even a short press falls through to pan.
                if (touchTime <= INPUTMANAGER_MOVEINPUT_TAP_TIMESPAN && OnMoveInput != null)
                {
                    OnMoveInput(touch.position, _isTapBlocked);
                }
                // LONG PRESS + MOVE + UP, FOR PAN: moves camera.
                else if (OnPanInput != null)
                {
                    // The delta is the anchor minus the current position, so dragging right gives
                    // a negative x.
                    var actualTouch = ScreenNormalize(_panLastPosition - touch.position);

                    OnPanInput(actualTouch, _isTapBlocked);
                }

                _panOrTapBegun = false;
                _isTapBlocked = false;
            }
            // PAN MOVE FROM TOUCH DELTA.
            else if (_panOrTapBegun)
            {
                // Inside the tap window only the anchor moves, so panning starts from where the
                // finger is when the window ends, not from where the touch began.
                if (Time.time - _moveStartTime > INPUTMANAGER_MOVEINPUT_TAP_TIMESPAN && OnPanInput != null)
                {
                    var touchPosition = touch.position;
                    var touchPositionNormal = ScreenNormalize(_panLastPosition - touchPosition);
                    _panLastPosition = touchPosition;
                    OnPanInput(touchPositionNormal, _isTapBlocked);
                }
                else
                {
                    _panLastPosition = touch.position;
                }
            }
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // While any warning is on screen, Escape does nothing, so the quit prompt never stacks
            // on top of another screen.
            if (UIManager.Instance.WarningScreensInstance.IsShowing)
            {
                return;
            }

            UIManager.Instance.WarningScreensInstance.ShowWarning(
               WarningScreensUI.WarningTitles.DoYouWantToQuit,
               WarningScreensUI.WarningMessageKeys.None,
               WarningScreensUI.WarningMessageKeys.None,
               WarningScreensUI.APPLICATIONQUIT_BUTTONINFO,
               WarningScreensUI.HIDEWARNING_CANCEL_BUTTONINFO,
               1f);
        }
    }

    /// <summary>
    /// Divides each axis by the screen size in pixels; on a 1920x1080 screen, (960, 540) becomes
    /// (0.5, 0.5).
    /// </summary>
    private Vector2 ScreenNormalize(Vector2 point)
    {
        return new Vector2(point.x / Screen.width, point.y / Screen.height);
    }

    /// <summary>
    /// Raycasts every event-system raycaster at the point through EventSystem.current and stops at
    /// the first hit that matches a blocking layer. No hits, or no matching hits, return false.
    /// </summary>
    public bool IsElementBlockingHit(Vector3 screenPosition)
    {
        var raycastPositionIsOnWrongLayer = false;

        var pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = screenPosition;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, raycastResults);

        foreach (var rayCastResult in raycastResults)
        {
            // BLOCKED WHEN HITTING THE UI LAYER (BUT NOT THE PLAYER NAME UI) OR THE BLOCK CLICK LAYER.
            if ((rayCastResult.gameObject.layer == LayerMask.NameToLayer(LayerName.UI.ToString()) &&
                rayCastResult.gameObject.layer != LayerMask.NameToLayer(LayerName.PlayerOHDUI.ToString())) ||
                rayCastResult.gameObject.layer ==  LayerMask.NameToLayer(LayerName.BlockClick.ToString()))
            {
                raycastPositionIsOnWrongLayer = true;
                break;
            }
        }

        return raycastPositionIsOnWrongLayer;
    }
}
