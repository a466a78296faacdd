/*
 * Runs a second camera that the player turns by dragging while the binocular view is shown. Start
 * subscribes to the shared pan event and hides the view. SetVisible switches the camera, its
 * canvas and its depth, and saves or restores the main CameraManager's pan and zoom. Each pan
 * rotates the transform. CheckAnglesInBounds then compares the new Euler angles with the clamps
 * and reverts any axis that left its range to the angle recorded before that rotation.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Camera))]
public class BinocularManager : MonoBehaviour
{
    public Vector2 RotationSpeed;
    public Vector2 MinRotationClamp;
    public Vector2 MaxRotationClamp;
    public Canvas BinocularsCanvas;

    public int VisibleDepth = 1;
    public int HiddenDepth = -1;

    private Camera _camera;
    private Vector3 _oldEulerAngle;
    private CameraManager _cameraManager;

    private void Start()
    {
        InputManager.Instance.OnPanInput += OnPanInput;
        SetVisible(false);
    }

    private void OnDestroy()
    {
        InputManager.Instance.OnPanInput -= OnPanInput;
    }

    public void SetVisible(bool visible)
    {
        TORBENIA.UnityExtensions.MonobehaviourHelpers.CheckComponentExists<Camera>(this, ref _camera);
        TORBENIA.UnityExtensions.MonobehaviourHelpers.CheckReferenceSet<Canvas>(this, BinocularsCanvas);

        // The CameraManager is looked up only once and then cached for later show and hide calls.
        if (_cameraManager == null) {
            _cameraManager = GameObject.FindObjectOfType<CameraManager>();
        }

        _camera.enabled = visible;
        BinocularsCanvas.gameObject.SetActive(visible);

        if (visible) {
            // CameraManager also receives pan input while the binoculars are up, so saving here
            // and loading on hide puts its zoom and pan back as they were.
            _cameraManager.SavePanningAndZoom();
            _camera.depth = VisibleDepth;
            AirportManager.Instance.SetBinocularsCamera(_camera);
        }
        else {
            _cameraManager.LoadPanningAndZoom();
            _camera.depth = HiddenDepth;
            AirportManager.Instance.SetBinocularsCamera(null);
        }
    }

    private void OnPanInput(Vector2 panDelta, bool onUI)
    {
        // Negating the delta turns the view opposite to the drag.
        panDelta *= -1;

        // This is the angle each axis falls back to if the rotation below takes it out of bounds.
        _oldEulerAngle = transform.eulerAngles;
        // Yaw is applied about world up and pitch about the local axis.
        transform.Rotate(Vector3.up, panDelta.x * RotationSpeed.x, Space.World);
        transform.Rotate(Vector3.left, panDelta.y * RotationSpeed.y, Space.Self);

        CheckAnglesInBounds();
    }

    private void CheckAnglesInBounds()
    {
        // Roll is zeroed, so whatever roll the two rotations introduce is dropped on every
        // assignment.
        Vector3 newEulerAngle = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0);

        // Min above Max marks a range that wraps through 0/360, because eulerAngles are reported
        // in 0..360. For example, Min.y 300 and Max.y 60 allow 0..60 and 300..360, while 200 fails
        // both tests and is reverted.
        if (MinRotationClamp.y > MaxRotationClamp.y)
        {
            if (!((transform.eulerAngles.y > 0) && (transform.eulerAngles.y < MaxRotationClamp.y)))
            {
                if (!((transform.eulerAngles.y < 360) && (transform.eulerAngles.y > MinRotationClamp.y)))
                {
                    newEulerAngle.y = _oldEulerAngle.y;
                }
            }
        }
        else
        {
            // This is a plain range: with Min.y 10 and Max.y 40, a yaw of 45 is reverted.
            if (transform.eulerAngles.y > MaxRotationClamp.y || transform.eulerAngles.y < MinRotationClamp.y)
            {
                newEulerAngle.y = _oldEulerAngle.y;
            }
        }

        // Pitch follows the same rule, so a wrapped range such as Min.x 330 and Max.x 30 lets the
        // view tilt across the horizon.
        if (MinRotationClamp.x > MaxRotationClamp.x)
        {
            if (!((transform.eulerAngles.x > 0) && (transform.eulerAngles.x < MaxRotationClamp.x)))
            {
                if (!((transform.eulerAngles.x < 360) && (transform.eulerAngles.x > MinRotationClamp.x)))
                {
                    newEulerAngle.x = _oldEulerAngle.x;
                }
            }
        }
        else
        {
            if (transform.eulerAngles.x > MaxRotationClamp.x || transform.eulerAngles.x < MinRotationClamp.x)
            {
                newEulerAngle.x = _oldEulerAngle.x;
            }
        }

        AssignEulerAngle(newEulerAngle);
    }

    /// <summary>
    /// Quaternion is a struct, so the angles are set on a local copy that is then written back to
    /// the transform.
    /// </summary>
    private void AssignEulerAngle(Vector3 newAngles)
    {
        Quaternion q = transform.rotation;
        q.eulerAngles = newAngles;
        transform.rotation = q;
    }
}
