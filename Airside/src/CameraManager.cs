/*
 * Moves and rotates a camera in LateUpdate, driven by a four-state mode machine. In FollowPlayer
 * it applies zoom and pan input, keeps the camera still while the player stays in a snap zone
 * along the starting right axis, and shifts the zone when the player leaves it. Camera movement is
 * clamped to a wider strafing band, and the camera yaws toward the player only once the player is
 * beyond that band. SwitchToGoToTransformMode and SwitchToFollowPlayerMode start the trip to a
 * fixed pose and the trip back, and ChangeMode records the pose to return to. Zoom and pan live as
 * offsets that are removed from the transform each frame and then recomputed and reapplied.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TORBENIA.UnityExtensions;

public class CameraManager : MonoBehaviour
{
    #region INSPECTOR_MEMBERS
    /// <summary>
    /// The fixed values bound the snap zone as distances along the starting right axis. The
    /// strafing values bound the band that the camera's position is clamped to.
    /// </summary>
    [Range(-100, -0.01f)]
    public float fixedMinHorizontalValue = -15;
    [Range(0.01f, 100)]
    public float fixedMaxHorizontalValue = 15;
    [Range(-100, -0.01f)]
    public float strafingMinHorizontalValue = -20;
    [Range(0.01f, 100)]
    public float strafingMaxHorizontalValue = 20;
    /// <summary>
    /// These are the degrees of extra yaw allowed from the starting rotation once the player is
    /// past the left or right strafing bound.
    /// </summary>
    [Range(-90, 0)]
    public float boundsNegYRotation = -15;
    [Range(0, 90)]
    public float boundsPosYRotation = 15;

    /// <summary>
    /// Each damping value is multiplied by Time.deltaTime and used as a lerp factor. At 60 fps, a
    /// damping of 1 closes about 1/60 of the remaining gap per frame.
    /// </summary>
    [Range(0, 10)]
    public float horizontalPositionDamping = 1;
    [Range(0, 10)]
    public float verticalPositionDamping = 1;
    [Range(0, 10)]
    public float rotationDamping = 5;

    /// <summary>
    /// This is the height above the player's pivot that the camera aims at.
    /// </summary>
    [Range(-10, 10)]
    public float targetVerticalOffset = 1;
    /// <summary>
    /// This is the number of seconds during which a zoom input keeps adding smaller and smaller
    /// increments.
    /// </summary>
    [Range(0.1f, 10)]
    public float zoomSmoothTime = 1.2f;
    /// <summary>
    /// At 100% zoom the camera sits this far forward of its root position.
    /// </summary>
    [Range(0, 50)]
    public float zoomMaxDistance = 5;

    /// <summary>
    /// These are the pan extents in world units. Awake forces min to 0 or below and max to 0 or
    /// above, so the sign of the normalized offset chooses which extent scales it.
    /// </summary>
    public Vector2 panningMinValue = new Vector2(-5, -5);
    public Vector2 panningMaxValue = new Vector2(5, 5);
    [Range(0.1f, 10)]
    public float panningHorizontalSensitivity = 1;
    [Range(0.1f, 10)]
    public float panningVerticalSensitivity = 1;

    #endregion


    public Transform targetPlayer;

    /// <summary>
    /// This is the Transform returned by transform.Clone() in OnEnable. It serves as the reference
    /// pose for zones, rotation and vertical offset.
    /// </summary>
    private Transform _cameraInitialTransform;
    /// <summary>
    /// This is the pose captured when the camera leaves FollowPlayer, used as the return point.
    /// </summary>
    private Transform _cameraPastTransform;
    /// <summary>
    /// This is the shift of the snap zone from the starting position. It is updated whenever the
    /// player leaves the zone.
    /// </summary>
    private Vector3 _horizontalOffset;

    /// <summary>
    /// The usual sequence is FollowPlayer, then FollowPlayerToGoToTransform for one frame, then
    /// GoToTransform, then AtTransformToFollowPlayer, then back to FollowPlayer.
    /// </summary>
    public enum CameraMode
    {
        FollowPlayer = 0,
        FollowPlayerToGoToTransform = 1,
        GoToTransform = 2,
        AtTransformToFollowPlayer = 3
    }

    public CameraMode Mode
    {
        get
        {
            return _cameraMode;
        }
    }
    private CameraMode _cameraMode;
    private CameraMode _oldMode;

    /// <summary>
    /// This stays false during the first follow frame, so the damping factors are 1 and the camera
    /// snaps straight to its target.
    /// </summary>
    private bool _initialHomeOnTarget;

    /// <summary>
    /// This is the camera's height above the player. NaN means it has not been set yet.
    /// </summary>
    private float _verticalOffset;

    //Target Position after processing FollowPlayerToGoToTransform
    private Vector3 _goToPosition;

    //Target Rotation after processing FollowPlayerToGoToTransform
    private Quaternion _goToRotation;

    private Vector3 _previousPosition;
    private Quaternion _previousRotation;

    private float _zoomElapsedSmoothTime;
    /// <summary>
    /// This is kept between 0 and 100.
    /// </summary>
    private float _zoomPercentageOffset;
    private float _zoomDelta;
    /// <summary>
    /// These hold the offsets applied on the last follow frame, so the next frame can subtract
    /// them.
    /// </summary>
    private Vector3 _zoomPositionOffset;
    /// <summary>
    /// Each axis is kept between -1 and 1.
    /// </summary>
    private Vector2 _panNormalizedOffset = Vector2.zero;
    private Vector3 _panPositionOffset;

    private float tempSaveZoomOffset;
    private Vector2 tempSavePanOffset = Vector2.zero;

    private void Awake()
    {
        // For example, a fixedMin of -25 with a strafingMin of -20 becomes -20, so the snap zone
        // never extends past the strafing band.
        fixedMinHorizontalValue = Mathf.Clamp(fixedMinHorizontalValue, strafingMinHorizontalValue, 0);
        fixedMaxHorizontalValue = Mathf.Clamp(fixedMaxHorizontalValue, 0, strafingMaxHorizontalValue);

        panningMinValue.x = Mathf.Min(panningMinValue.x, 0);
        panningMinValue.y = Mathf.Min(panningMinValue.y, 0);

        panningMaxValue.x = Mathf.Max(panningMaxValue.x, 0);
        panningMaxValue.y = Mathf.Max(panningMaxValue.y, 0);

        // A PhysicsRaycaster lets the EventSystem send pointer events to 3D colliders seen through
        // this camera.
        if (GetComponent<PhysicsRaycaster>() == null) {
            gameObject.AddComponent<PhysicsRaycaster>();
        }

        // An assigned target without PlayerAPI has its GameObject destroyed. Once Unity reports it
        // as null, AssignTargetPlayer falls back to PlayerAPI.Instance.
        if (targetPlayer != null && targetPlayer.GetComponent<PlayerAPI>() == null) {
            Destroy(targetPlayer.gameObject);
        }
    }

    private void OnEnable()
    {
        // The reference pose is captured again on every enable, so zones are measured from
        // wherever the camera is at that moment.
        _cameraInitialTransform = transform.Clone();
        _cameraInitialTransform.name = "CameraInitialPosition";

        _horizontalOffset = Vector2.zero;

        AssignTargetPlayer();
        _cameraMode = CameraMode.FollowPlayer;
        _goToPosition = Vector3.zero;
        _goToRotation = Quaternion.identity;
        _previousPosition = Vector3.zero;
        _previousRotation = Quaternion.identity;
        _initialHomeOnTarget = false;

        _zoomElapsedSmoothTime = 0;
        _zoomDelta = 0;
        _zoomPositionOffset = Vector3.zero;
        _zoomPercentageOffset = 0;

        _panNormalizedOffset = Vector2.zero;
        _panPositionOffset = Vector2.zero;

        // With no target yet, the offset is marked unset and computed once a target is found.
        _verticalOffset = (targetPlayer != null) ? _cameraInitialTransform.position.y - targetPlayer.position.y : float.NaN;
    }

    private void Start()
    {
        InputManager.Instance.OnZoomInput += HandleZoomInput;
        InputManager.Instance.OnPanInput += HandlePanInput;
    }

    private void OnDestroy()
    {
        InputManager.Instance.OnZoomInput -= HandleZoomInput;
        InputManager.Instance.OnPanInput -= HandlePanInput;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so the camera follows the player's position for the
    /// current frame.
    /// </summary>
    private void LateUpdate()
    {
        ProcessMode();
    }

    /// <summary>
    /// ChangeMode records the previous mode and sets the pose fields that the entered mode reads.
    /// </summary>
    private void ChangeMode(CameraMode newMode)
    {
        _oldMode = _cameraMode;
        _cameraMode = newMode;

        switch (_cameraMode)
        {
            case CameraMode.FollowPlayer:
                break;
            case CameraMode.FollowPlayerToGoToTransform:
                // Leaving FollowPlayer saves the current pose as the place to come back to.
                if(_oldMode == CameraMode.FollowPlayer)
                {
                    _cameraPastTransform = transform.Clone();
                }
                // If the camera is interrupted while returning, its current pose goes into the
                // _previous fields, and _cameraPastTransform keeps the pose from FollowPlayer.
                if (_oldMode == CameraMode.AtTransformToFollowPlayer)
                {
                    _previousPosition = transform.position;
                    _previousRotation = transform.rotation;
                }
                else if (_oldMode == CameraMode.GoToTransform)
                {
                    _previousPosition = _cameraPastTransform.position;
                    _previousRotation = _cameraPastTransform.rotation;
                }
                break;
            case CameraMode.GoToTransform:                
                break;
            case CameraMode.AtTransformToFollowPlayer:
                // Coming back from GoToTransform, the target is the pose saved when FollowPlayer
                // was left.
                if (_oldMode == CameraMode.GoToTransform)
                {
                    _goToPosition = _cameraPastTransform.position;
                    _goToRotation = _cameraPastTransform.rotation;
                }
                else
                {
                    _goToPosition = _previousPosition;
                    _goToRotation = _previousRotation;
                }
                break;
            default:
                TORBENIADebug.LogWarningFormat("CameraManager.ProcessMode - Please support this new mode properly");
                break;
        }
    }

    private void ProcessMode()
    {
        switch (_cameraMode)
        {
            case CameraMode.FollowPlayer:
                ProcessZooming();
                ProcessPanning();
                ProcessFollowPlayer();
                break;
            case CameraMode.FollowPlayerToGoToTransform:
                ProcessFollowPlayerToGoToTransform();
                break;
            case CameraMode.GoToTransform:
                ProcessGoToTransform();
                break;
            case CameraMode.AtTransformToFollowPlayer:
                // The return trip uses the same easing as the outward trip, then checks whether
                // the camera has arrived.
                ProcessGoToTransform();
                ProcessGoToTransformToFollowPlayer();
                break;
            default:
                TORBENIADebug.LogWarningFormat("CameraManager.ProcessMode - Please support this new mode properly");
                break;
        }
    }

    #region INPUT_HANDLING

    /// <summary>
    /// Each zoom input restarts the smoothing timer and adds its delta at once. ProcessZooming then
    /// keeps adding a shrinking share of that delta.
    /// </summary>
    private void HandleZoomInput(float zoomDelta)
    {
        if(_cameraMode != CameraMode.FollowPlayer)
        {
            return;
        }

        _zoomElapsedSmoothTime = 0;
        _zoomDelta = zoomDelta;
        _zoomPercentageOffset += _zoomDelta;
        _zoomPercentageOffset = Mathf.Clamp(_zoomPercentageOffset, 0, 100);
    }

    private void HandlePanInput(Vector2 panDelta, bool isUITap)
    {
        // UI taps and pans outside FollowPlayer are ignored. Pans are scaled by sensitivity and
        // accumulated.
        if(isUITap || _cameraMode != CameraMode.FollowPlayer)
        {
            return;
        }

        panDelta.x *= panningHorizontalSensitivity;
        panDelta.y *= panningVerticalSensitivity;

        _panNormalizedOffset += panDelta;
        _panNormalizedOffset.x = Mathf.Clamp(_panNormalizedOffset.x, -1, 1);
        _panNormalizedOffset.y = Mathf.Clamp(_panNormalizedOffset.y, -1, 1);
    }

    #endregion

    private void ProcessZooming()
    {
        //animate zoom offset
        _zoomElapsedSmoothTime += Time.deltaTime;

        if(_zoomElapsedSmoothTime > zoomSmoothTime)
        {
            return;
        }

        // The added share falls linearly to 0 over zoomSmoothTime. For example, with a delta of 10
        // and a smooth time of 1.2, a frame at 0.6 s adds 5.
        float newZoomDelta = Mathf.Lerp(_zoomDelta, 0, _zoomElapsedSmoothTime / zoomSmoothTime);
        _zoomPercentageOffset += newZoomDelta;
        _zoomPercentageOffset = Mathf.Clamp(_zoomPercentageOffset, 0, 100);

    }

    private void ProcessPanning()
    {
        //reset pan when zoomed out
        if(_zoomPercentageOffset <= 0)
        {
            float distance = Vector2.Distance(_panNormalizedOffset, Vector2.zero);
            _panNormalizedOffset = Vector2.Lerp(_panNormalizedOffset, Vector2.zero, Time.deltaTime * distance);
        }
    }

    private void ProcessFollowPlayer()
    {
        // Nothing happens until a target exists.
        if(!AssignTargetPlayer())
        {
            return;
        }

        if (float.IsNaN(_verticalOffset))
        {
            // This fills in the offset that OnEnable left as NaN when it had no target.
            _verticalOffset = _cameraInitialTransform.position.y - targetPlayer.position.y;
        }

        //-----Reset pan translation----
        //remove the current pan translation to get the desired "root" position of the camera
        transform.position -= _panPositionOffset; 
        //remove the current zoom translation as well
        transform.position -= _zoomPositionOffset;

        //Consider current position/rotation and go towards the new desired position/rotation, in this case - toTransform
        Vector3 cameraPosition = transform.position;

        //Calculate Targeted Position
        Vector3 targetPosition = targetPlayer.transform.position;
        targetPosition.y += _verticalOffset;

        // The snap zone is centred on the starting position plus the accumulated horizontal
        // offset.
        Vector3 initialPosition = (_cameraInitialTransform.position + _horizontalOffset);

        //zone boundaries
        Vector3 zoneLeftBound = initialPosition + _cameraInitialTransform.right * fixedMinHorizontalValue;
        Vector3 zoneRightBound = initialPosition + _cameraInitialTransform.right * fixedMaxHorizontalValue;

        //check if the player is within the "snap zone", position
        if (IsInZone(zoneLeftBound, zoneRightBound, targetPosition))
        {
            // Inside the zone, the camera keeps the zone centre's x and z and follows only the
            // player's height.
            targetPosition = new Vector3(initialPosition.x, targetPosition.y, initialPosition.z);
        }
        else
        {
            // The target is projected onto the zone line. With a zone of -15..15 along x, the
            // start at x=0 and the player at x=20, dot is 35, so the offset becomes 20 and the
            // zone is recentred on the player.
            _horizontalOffset = CalculateOffset(zoneLeftBound, zoneRightBound, targetPosition, _cameraInitialTransform.position);
            _horizontalOffset.y = 0.0f;
            Vector3 newTargetPosition = _cameraInitialTransform.position + _horizontalOffset;
            newTargetPosition.y = targetPosition.y;
            targetPosition = newTargetPosition;
        }

        //Calculate Positional Damping
        Vector3 dampingMagnitude = new Vector3((_initialHomeOnTarget) ? horizontalPositionDamping * Time.deltaTime : 1,
                                               (_initialHomeOnTarget) ? verticalPositionDamping * Time.deltaTime : 1,
                                               (_initialHomeOnTarget) ? horizontalPositionDamping * Time.deltaTime : 1);

        cameraPosition.x = Mathf.Lerp(cameraPosition.x, targetPosition.x, dampingMagnitude.x);
        cameraPosition.y = Mathf.Lerp(cameraPosition.y, targetPosition.y, dampingMagnitude.y);
        cameraPosition.z = Mathf.Lerp(cameraPosition.z, targetPosition.z, dampingMagnitude.z);

        //clamp the result position to strafing bounds
        Vector3 strafingLeftBound = _cameraInitialTransform.position + _cameraInitialTransform.right * strafingMinHorizontalValue;
        Vector3 strafingRightBound = _cameraInitialTransform.position + _cameraInitialTransform.right * strafingMaxHorizontalValue;

        // The height is kept because ClampToZone returns a point on the bounds line at the
        // starting height, which also drops any drift off that line.
        float yPos = cameraPosition.y;
        cameraPosition = ClampToZone(strafingLeftBound, strafingRightBound, cameraPosition);
        cameraPosition.y = yPos;

        transform.position = cameraPosition;

        //Calculate Rotation
        Vector3 targetLookAt = new Vector3(targetPlayer.transform.position.x, targetPlayer.transform.position.y + targetVerticalOffset, targetPlayer.transform.position.z);
        Quaternion desiredRotation = Quaternion.LookRotation(targetLookAt - transform.position);

        // While the player is inside the strafing band, the camera keeps its starting rotation.
        if(IsInZone(strafingLeftBound, strafingRightBound, targetPosition))
        {
            desiredRotation = _cameraInitialTransform.rotation;
        }
        else
        {
            // DeltaAngle gives the signed yaw from the starting heading, between -180 and 180.
            float newYRotation = Mathf.DeltaAngle(_cameraInitialTransform.rotation.eulerAngles.y, desiredRotation.eulerAngles.y);
            ClampAngle(ref newYRotation);

            float zoneOvershootDirection = ZoneOvershootDirection(strafingLeftBound, strafingRightBound, targetPosition);
            float minClampAngle = 0;
            float maxClampAngle = 0;

            // Past the left bound the yaw is clamped to boundsNeg..0, and past the right bound to
            // 0..boundsPos. For example, a player beyond the right bound wanting a yaw of 25 with
            // boundsPos 15 gets 15.
            if (zoneOvershootDirection < 0)
            {
                minClampAngle += boundsNegYRotation; 
            }
            if(zoneOvershootDirection > 0)
            {
                maxClampAngle += boundsPosYRotation;
            }

            ClampAngle(ref minClampAngle);
            ClampAngle(ref maxClampAngle);
            newYRotation = Mathf.Clamp(newYRotation, minClampAngle, maxClampAngle);

            desiredRotation = Quaternion.Euler(_cameraInitialTransform.rotation.eulerAngles.x, _cameraInitialTransform.rotation.eulerAngles.y + newYRotation, _cameraInitialTransform.rotation.eulerAngles.z);
        }

        //Calculate Rotation Damping
        transform.rotation = Quaternion.Slerp(transform.rotation,
                                              desiredRotation,
                                              (_initialHomeOnTarget) ? rotationDamping * Time.deltaTime : 1);

        //-------- Zoom Smooth "translation" Process - Should be the processed last in order to use the previously calculated rotation, important for panning------
        float zoomOffsetMagnitudePerCent = _zoomPercentageOffset / 100;
        _zoomPositionOffset = transform.forward.normalized * zoomMaxDistance * zoomOffsetMagnitudePerCent;
        transform.position += _zoomPositionOffset;

        //-------- Pan Smooth "translation" Process - Should be the processed last in order to use the previously calculated rotation, important for panning------
        Vector2 panOffsetMagnitude = new Vector2((_panNormalizedOffset.x >= 0) ? panningMaxValue.x * _panNormalizedOffset.x : -panningMinValue.x * _panNormalizedOffset.x,
                                                 (_panNormalizedOffset.y >= 0) ? panningMaxValue.y * _panNormalizedOffset.y : -panningMinValue.y * _panNormalizedOffset.y);
        panOffsetMagnitude.x = Mathf.Clamp(panOffsetMagnitude.x, panningMinValue.x, panningMaxValue.x);
        panOffsetMagnitude.y = Mathf.Clamp(panOffsetMagnitude.y, panningMinValue.y, panningMaxValue.y);

        // Horizontal pan follows the starting right axis, and vertical pan follows world up.
        _panPositionOffset = _cameraInitialTransform.right * panOffsetMagnitude.x + new Vector3(0, panOffsetMagnitude.y, 0);

        transform.position += _panPositionOffset;

        //make sure var is only set once
        if(_initialHomeOnTarget == false)
        {
            _initialHomeOnTarget = true;
        }
    }

    /// <summary>
    /// Each frame covers the remaining distance times deltaTime, so the camera approaches the
    /// target more and more slowly. The 0.1 thresholds in ProcessGoToTransformToFollowPlayer end
    /// the approach.
    /// </summary>
    private void ProcessGoToTransform()
    {
        float translationLeft = Vector3.Distance(transform.position, _goToPosition);
        transform.position = Vector3.MoveTowards(transform.position, _goToPosition, translationLeft * Time.deltaTime);
        float rotationLeft = Quaternion.Angle(transform.rotation, _goToRotation);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, _goToRotation,  rotationLeft * Time.deltaTime);
    }

    /// <summary>
    /// This transitional mode lasts exactly one frame.
    /// </summary>
    private void ProcessFollowPlayerToGoToTransform()
    {
        ChangeMode(CameraMode.GoToTransform);
    }

    private void ProcessGoToTransformToFollowPlayer()
    {
        float translationLeft = Vector3.Distance(transform.position, _goToPosition);
        float rotationLeft = Quaternion.Angle(transform.rotation, _goToRotation);

        // The camera counts as arrived when it is within 0.1 units and 0.1 degrees of the target.
        if(translationLeft < 0.1f && rotationLeft < 0.1f)
        {
            ChangeMode(CameraMode.FollowPlayer);
        }
    }

    /// <summary>
    /// For example, 350 becomes -10.
    /// </summary>
    private void ClampAngle(ref float angle)
    {
        if (angle > 180)
            angle -= 360;
    }

    private bool AssignTargetPlayer()
    {
        if(targetPlayer == null && PlayerAPI.Instance != null)
        {
            targetPlayer = PlayerAPI.Instance.transform;
        }

        return (targetPlayer != null);
    }

    #region MATH_FUNCTIONS
    /// <summary>
    /// A point counts as inside only when its projection lies strictly between the bounds, so a
    /// point exactly on a bound is outside.
    /// </summary>
    private bool IsInZone(Vector3 leftBound, Vector3 rightBound, Vector3 targetPosition)
    {
        Vector3 leftBoundToTarget = targetPosition - leftBound;
        Vector3 leftRightBoundDir = (rightBound - leftBound).normalized;

        float zoneLength = Vector3.Distance(leftBound, rightBound);

        float dotProj = Vector3.Dot(leftRightBoundDir, leftBoundToTarget);
        if (dotProj > 0 && dotProj < zoneLength)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// This returns the target's projection onto the bounds line, relative to the camera's starting
    /// position.
    /// </summary>
    private Vector3 CalculateOffset(Vector3 leftBound, Vector3 rightBound, Vector3 targetPosition, Vector3 cameraInitialPosition)
    {
        Vector3 leftBoundToTarget = targetPosition - leftBound;
        Vector3 leftRightBoundDir = (rightBound - leftBound).normalized;

        float dotProj = Vector3.Dot(leftRightBoundDir, leftBoundToTarget);

        Vector3 offsetPosition = leftBound + leftRightBoundDir * dotProj;

        return offsetPosition - cameraInitialPosition;
    }

    private Vector3 ClampToZone(Vector3 leftBound, Vector3 rightBound, Vector3 targetPosition)
    {
        Vector3 leftBoundToTarget = targetPosition - leftBound;
        Vector3 leftRightBoundDir = (rightBound - leftBound).normalized;

        float zoneLength = Vector3.Distance(leftBound, rightBound);

        float dotProj = Vector3.Dot(leftRightBoundDir, leftBoundToTarget);
        if (dotProj <= 0)
        {
            return leftBound;
        }
        else if (dotProj >= zoneLength)
        {
            return rightBound;
        }
        return leftBound + leftRightBoundDir * dotProj;
    } 

    /// <summary>
    /// This returns -1 at or before the left bound, 1 at or past the right bound, and 0 otherwise,
    /// using the same bounds as IsInZone.
    /// </summary>
    private float ZoneOvershootDirection(Vector3 leftBound, Vector3 rightBound, Vector3 targetPosition)
    {
        Vector3 leftBoundToTarget = targetPosition - leftBound;
        Vector3 leftRightBoundDir = (rightBound - leftBound).normalized;

        float zoneLength = Vector3.Distance(leftBound, rightBound);

        float dotProj = Vector3.Dot(leftRightBoundDir, leftBoundToTarget);
        if (dotProj <= 0)
        {
            return -1;
        }
        else if (dotProj >= zoneLength)
        {
            return 1;
        }
        return 0;
    }
    #endregion

    public void SwitchToGoToTransformMode(Transform goToTransform)
    {
        //Change mode only if in follow player or in goToTransform but not quite yet there
        if (_cameraMode == CameraMode.FollowPlayer || _cameraMode == CameraMode.AtTransformToFollowPlayer)
        {
            _goToPosition = goToTransform.position;
            _goToRotation = goToTransform.rotation;
            ChangeMode(CameraMode.FollowPlayerToGoToTransform);
        }
    }

    public void SwitchToFollowPlayerMode()
    {
        if(_cameraMode == CameraMode.GoToTransform)
        {
            ChangeMode(CameraMode.AtTransformToFollowPlayer);
        }
    }

    public void ResetPanningAndZoom()
    {
        // Nothing is reset outside FollowPlayer.
        if (_cameraMode == CameraMode.FollowPlayer)
        {
            _zoomPercentageOffset = 0;
            _panNormalizedOffset = Vector2.zero;
        }
    }

    public void SavePanningAndZoom()
    {
        tempSaveZoomOffset = _zoomPercentageOffset;
        tempSavePanOffset = _panNormalizedOffset;
    }

    /// <summary>
    /// This restores the saved values without checking the mode.
    /// </summary>
    public void LoadPanningAndZoom()
    {
        _zoomPercentageOffset = tempSaveZoomOffset;
        _panNormalizedOffset = tempSavePanOffset;
    }
}
