/*
 * Moves a networked avatar across the NavMesh and keeps each client's copy in step. Most public
 * actions send a Photon RPC to the other clients and run the matching *Logic method directly. The
 * look-at and rotation actions instead send to all and let the RPC run locally too. Update picks a
 * walk or run speed, eases the animator speed toward it, and turns the body toward a forced
 * look-at point or rotation. OnAnimatorMove turns root-motion steps into agent velocity.
 * LateUpdate fires one-shot arrival callbacks, and a move requested while seated or
 * animation-locked is stored until DelayedMove replays it.
 */
using TORBENIA.UnityExtensions;
using System;
using UnityEngine;

public class PlayerMovement : Photon.MonoBehaviour
{
    #region Consts
    /// <summary>
    /// Used as the area mask for NavMesh.SamplePosition; the value 1 sets only bit 0, so only the
    /// first NavMesh area is accepted.
    /// </summary>
    private const int PLAYER_NAVMESH_MASK_ID = 1;
    /// <summary>
    /// Method names invoked through Photon RPC; each must match a [PunRPC] method below.
    /// </summary>
    private const string SET_TARGET_POSITION_RPC = "SetTargetPositionLogic";
    private const string SET_LOOK_AT_RPC = "SetLookAtLogic";
    private const string SET_TARGET_ROTATION_RPC = "SetTargetRotationLogic";
    private const string SET_CURRENT_POSITION_RPC = "SetCurrentPositionLogic";
    private const string TOGGLE_MOVEMENT_RPC = "ToggleMovementLogic";
    private const string STOP_MOVEMENT_LOGIC_RPC = "StopMovingLogic";
    #endregion

    #region Declarations
    public float RunSpeed;

    public float WalkSpeed;

    /// <summary>
    /// Below this distance to the destination the target speed drops from RunSpeed to WalkSpeed.
    /// </summary>
    public float WalkDistance;

    public GameObject DestinationMarkerPrefab;

    public float RotationSpeed;

    /// <summary>
    /// Raised when a forced look-at or target rotation has been reached in Update.
    /// </summary>
    public event Action OnFinishedForcedRotation;
    #endregion

    #region Variables
    private Animator _animator;
    private bool _isInGiantBuff;
    /// <summary>
    /// Speed chosen this frame; OnAnimatorMove only drives the agent while it is above zero.
    /// </summary>
    private float _targetMoveSpeed;
    private NavMeshAgent _playerNavMeshAgent;
    private DestinationMarker _destinationMarker;
    /// <summary>
    /// When false, SetTargetPosition refuses new moves; cleared by lockMovement or
    /// ToggleMovement(false).
    /// </summary>
    private bool _movementEnabled = true;

    private bool _forceLookAt;
    private Vector3 _lookAtTarget;
    private bool _forceRotation;

    private Vector3 _previousPosition;
    private float _currMoveSpeed;

    /// <summary>
    /// Fraction of the gap to the target speed closed each frame in Update; it is applied per
    /// frame, not scaled by Time.deltaTime.
    /// </summary>
    public float LerpAcceleration = .1f;

    private Quaternion _targetRotation;

    /// <summary>
    /// One-shot callbacks, fired and then nulled by LateUpdate.
    /// </summary>
    private Action _onDestinationCallback;
    private Action _onCloseToDestinationCallback;

    /// <summary>
    /// Holds a move while the player stands up; Vector3.zero means nothing is stored, which
    /// DelayedMove checks.
    /// </summary>
    private Vector3 _pendingMovePosition = Vector3.zero;
    private Action _pendingOnDestinationCallback;
    private Action _pendingOnCloseToDestinationCallback;
    private bool _pendingLockMovement;

    public bool CanMove
    {
        get
        {
            return _movementEnabled;
        }
    }

    public bool IsAtTargetPosition
    {
        get
        {
            // Arrival needs a finished path computation, zero remaining distance and the body
            // within 1 unit of the destination. After that, the agent must also have no path or
            // have stopped moving.
            if (_playerNavMeshAgent.pathPending == false && 
                Mathf.Approximately(_playerNavMeshAgent.remainingDistance, 0f) &&
                Vector3.Distance(transform.position, _playerNavMeshAgent.destination) <= 1f)
                {
                if (_playerNavMeshAgent.hasPath == false || Mathf.Approximately(_playerNavMeshAgent.velocity.sqrMagnitude, 0f))
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool IsCloseToTargetPosition
    {
        get
        {
            // A looser check with no velocity test: the path must be computed and both the
            // remaining distance and the straight-line distance must be under 0.5, so it can
            // become true while the agent still moves.
            if (_playerNavMeshAgent.pathPending == false &&
                _playerNavMeshAgent.remainingDistance < 0.5f &&
                Vector3.Distance(transform.position, _playerNavMeshAgent.destination) <= 0.5f)
            {
                return true;
            }
            return false;
        }
    }

    #endregion


    #region Unity Lifecycle
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _playerNavMeshAgent = GetComponent<NavMeshAgent>();
        this.CheckReferenceSet(DestinationMarkerPrefab);
    }

    private void Start()
    {
        // Only warns; a missing avoidance type does not stop setup.
        if (_playerNavMeshAgent.obstacleAvoidanceType == ObstacleAvoidanceType.NoObstacleAvoidance)
        {
            TORBENIADebug.LogWarningFormat("NavMeshAgent on {0} has no avoidance set.", name);
        }
    }

    public void OnEnable()
    {
        // Subscribed on enable and removed in OnDisable, so a disabled avatar ignores buff
        // changes.
        TORBENIASingleton<BuffManager>.Instance.OnEndBuff += OnEndBuff;
        TORBENIASingleton<BuffManager>.Instance.OnStartBuff += OnStartBuff;
    }

    private void Update()
    {
        // With a path, the giant buff forces walking; otherwise the avatar walks inside
        // WalkDistance and runs beyond it. Without a path the target speed is zero.
        if (_playerNavMeshAgent.hasPath)
        {
            if (_isInGiantBuff)
            {
                _targetMoveSpeed = WalkSpeed;
            }
            else if (Mathf.Abs(Vector3.Distance(transform.position, _playerNavMeshAgent.destination)) < WalkDistance)
            {
                _targetMoveSpeed = WalkSpeed;
            }
            else
            {
                _targetMoveSpeed = RunSpeed;
            }
        }
        else
        {
            _targetMoveSpeed = 0f;
        }

        // Eases toward the target: with LerpAcceleration 0.1 and RunSpeed 4, speed goes 0, 0.4,
        // 0.76, 1.08. Values at or below 0.1 snap to 0, so the animator settles on idle instead of
        // creeping toward zero.
        _currMoveSpeed = Mathf.Lerp(_currMoveSpeed, _targetMoveSpeed, LerpAcceleration);
        if (_currMoveSpeed <= 0.1f)
        {
            _currMoveSpeed = 0f;
        }
        UpdateAnimator(_currMoveSpeed);

        // need to adjust rotation
        if (_forceLookAt || _forceRotation)
        {
            // The agent's own rotation is switched off so it does not fight the manual slerp
            // below.
            if (_playerNavMeshAgent.updateRotation == true)
            {
                _playerNavMeshAgent.updateRotation = false;
            }

            // The slerp factor RotationSpeed * deltaTime is the share of the remaining angle
            // covered each frame. For example, RotationSpeed 5 at 0.02 s covers 10% per frame, so
            // the turn slows as it nears the goal.
            Quaternion desiredRotation;
            // Look-at wins when both flags are set.
            if (_forceLookAt)
            {
                desiredRotation = Quaternion.LookRotation(_lookAtTarget - transform.position);
            }
            else
            {
                desiredRotation = _targetRotation;
            }

            //Rotate towards target
            transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, RotationSpeed * Time.deltaTime);
            //If they are close to the destination...
            if (transform.rotation.AlmostEquals(desiredRotation, 1))
            {
                //Make sure we allow the navmesh to update rotations again and stop forcing it here.
                _playerNavMeshAgent.updateRotation = true;
                // Both flags clear together, so a rotation set while a look-at was active ends
                // along with it.
                _forceLookAt = false;
                _forceRotation = false;
                if (OnFinishedForcedRotation != null)
                {
                    OnFinishedForcedRotation();
                }
            }
        }
    }

    private void LateUpdate()
    {
        // Each callback is nulled right after its call, so it fires once per move request.
        if (_onDestinationCallback != null && IsAtTargetPosition)
        {
            _onDestinationCallback();
            _onDestinationCallback = null;
        }
        if (_onCloseToDestinationCallback != null && IsCloseToTargetPosition)
        {
            _onCloseToDestinationCallback();
            _onCloseToDestinationCallback = null;
        }
    }

    private void UpdateAnimator(float speed)
    {
        _animator.SetFloat(AnimationHelper.SpeedFloatHashId, speed);

    }

    void OnAnimatorMove()
    {
        // Defining OnAnimatorMove stops Unity from applying root motion itself. Instead, the
        // animation's step divided by the frame time becomes the agent's velocity: 0.08 units over
        // 0.02 s gives 4 units/s. This is skipped while the target speed is zero.
        if (_targetMoveSpeed > 0f)
        {
            _playerNavMeshAgent.velocity = _animator.deltaPosition / Time.deltaTime;

            //Rotate the player in the direction they should be moving using the nav mesh data
            var rot = Quaternion.LookRotation(_playerNavMeshAgent.desiredVelocity);
            // Turns at most angularSpeed degrees per second toward the agent's desired heading.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, _playerNavMeshAgent.angularSpeed * Time.deltaTime);
        }
    }

    public void OnDisable()
    {
        TORBENIASingleton<BuffManager>.Instance.OnEndBuff -= OnEndBuff;
        TORBENIASingleton<BuffManager>.Instance.OnStartBuff -= OnStartBuff;
    }
    #endregion

    #region Public Methods
    public void StopMoving()
    {
        // Other clients receive the stop by RPC, and the local copy stops directly.
        photonView.RPC(STOP_MOVEMENT_LOGIC_RPC, PhotonTargets.Others);
        StopMovingLogic();
    }

    public void ToggleMovement(bool toggle, bool stopMoving = true, bool clearCallback = true)
    {
        // All three flags travel with the RPC so remote copies apply the same toggle.
        photonView.RPC(TOGGLE_MOVEMENT_RPC, PhotonTargets.Others, toggle, stopMoving, clearCallback);
        ToggleMovementLogic(toggle, stopMoving, clearCallback);
    }

    /// <see cref="SetTargetPosition(Vector3, Action, bool, Action)"/>
    public bool SetTargetPosition(Vector3 newPosition, Action onDestination, Action onCloseToDestination)
    {
        // Overload that fixes lockMovement to false.
        return SetTargetPosition(newPosition, onDestination, false, onCloseToDestination);
    }

    public bool SetTargetPosition(Vector3 newPosition, Action onDestination = null, bool lockMovement = false, Action onCloseToDestination = null)
    {
        // Returns false without moving when there is no agent or movement is disabled.
        if (_playerNavMeshAgent == null || _movementEnabled == false)
        {
            return false;
        }

        NavMeshHit hit;
        // Accepts the point only if a NavMesh position lies within 1 unit of it.
        var isValid = NavMesh.SamplePosition(newPosition, out hit, 1f, PLAYER_NAVMESH_MASK_ID);
        if (isValid)
        {
            var playerAPI = PlayerAPI.Instance;
            // While seated or animation-locked, the player is told to stand and the request is
            // stored for DelayedMove instead of being sent.
            if (playerAPI.AnimationHandler.LockMovementAnimations
                || playerAPI.PlayerChairHelperInstance.IsSitting)
            {
                playerAPI.PlayerChairHelperInstance.StandUp();
                _pendingMovePosition = newPosition;
                _pendingOnDestinationCallback = onDestination;
                _pendingOnCloseToDestinationCallback = onCloseToDestination;
                _pendingLockMovement = lockMovement;
            }
            else
            {
                // Other clients get only the position; the callbacks stay on this client.
                playerAPI.PhotonViewInstance.RPC(SET_TARGET_POSITION_RPC, PhotonTargets.Others, newPosition);
                SetTargetPositionLogic(newPosition);
                _onDestinationCallback = onDestination;
                _onCloseToDestinationCallback = onCloseToDestination;
            }

            // The marker shows even when the move is only stored.
            HighlightDestination(newPosition);
        }
        else
        {
            TORBENIADebug.LogWarning(string.Format("Point {0} still not valid...", newPosition));
        }

        // Applied after both branches, so a stored or rejected request also blocks later moves
        // until movement is re-enabled.
        if (lockMovement)
        {
            _movementEnabled = false;
        }

        return isValid;
    }

    public void SetLookAt(Vector3 lookAtTarget)
    {
        // Sent to All, this client included, so SetLookAtLogic runs locally through the RPC.
        PlayerAPI.Instance.PhotonViewInstance.RPC(SET_LOOK_AT_RPC, PhotonTargets.All, lookAtTarget);
    }

    public void SetTargetRotation(Quaternion newRotation)
    {
        PlayerAPI.Instance.PhotonViewInstance.RPC(SET_TARGET_ROTATION_RPC, PhotonTargets.All, newRotation);
    }

    public void DelayedMove()
    {
        if (_pendingMovePosition != Vector3.zero)
        {
            if (_pendingLockMovement)
            {
                // The stored move set this lock itself, so it is lifted for the replay and set again by it.
                _movementEnabled = true;
            }
            // Replays the stored request with its callbacks and lock flag, then clears the stored
            // state.
            SetTargetPosition(_pendingMovePosition, _pendingOnDestinationCallback, _pendingLockMovement, _pendingOnCloseToDestinationCallback);
            _pendingMovePosition = Vector3.zero;
            _pendingLockMovement = false;
            _pendingOnDestinationCallback = null;
            _pendingOnCloseToDestinationCallback = null;
        }
    }

    /// <summary>
    /// Hands back the previous value through oldSpeed so a caller can restore it later.
    /// </summary>
    public void SetRunSpeed(float newSpeed, out float oldSpeed)
    {
        oldSpeed = RunSpeed;
        RunSpeed = newSpeed;
    }

    public void SetWalkSpeed(float newSpeed, out float oldSpeed)
    {
        oldSpeed = WalkSpeed;
        WalkSpeed = newSpeed;
    }

    #endregion

    #region Private Methods
    private void HighlightDestination(Vector3 newPosition)
    {
        // The marker is created on first use and reused after that.
        if (_destinationMarker == null)
        {
            GameObject marker = Instantiate(DestinationMarkerPrefab);
            _destinationMarker = marker.GetComponent<DestinationMarker>();
        }

        _destinationMarker.SetNewPosition(newPosition);
    }

    private void OnStartBuff(string buffName)
    {
        // Only this buff name toggles _isInGiantBuff; other buffs are ignored.
        if (buffName.Equals("Consumable_Large"))
        {
            _isInGiantBuff = true;
        }
    }

    private void OnEndBuff(string buffName)
    {
        if (buffName.Equals("Consumable_Large"))
        {
            _isInGiantBuff = false;
        }
    }

    /// <summary>
    /// Photon calls this when a player joins the room.
    /// </summary>
    private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // Sends only when IsPlayerAvatar holds. The newcomer gets the current transform first,
        // then the destination, so its copy starts in place and walks on.
        if (gameObject.IsPlayerAvatar())
        {
            // Send data to new player.
            PlayerAPI.Instance.PhotonViewInstance.RPC(SET_CURRENT_POSITION_RPC, newPlayer, transform.position, transform.rotation);
            PlayerAPI.Instance.PhotonViewInstance.RPC(SET_TARGET_POSITION_RPC, newPlayer, _playerNavMeshAgent.destination);
        }
    }

    #endregion

    #region Logic Methods

    [PunRPC]
    private void SetTargetPositionLogic(Vector3 newPosition)
    {
        _playerNavMeshAgent.SetDestination(newPosition);
    }

    [PunRPC]
    private void StopMovingLogic()
    {
        // Clearing the path makes Update pick zero speed; speed and animator are zeroed here so
        // the stop is immediate rather than eased.
        _playerNavMeshAgent.ResetPath();
        _currMoveSpeed = 0;
        UpdateAnimator(0);
    }

    [PunRPC]
    private void ToggleMovementLogic(bool toggle, bool stopMoving, bool clearCallback)
    {
        // Stops only when disabling movement, a path exists and stopMoving is set; enabling never
        // moves the agent.
        if (!toggle && _playerNavMeshAgent.hasPath && stopMoving)
        {
            StopMovingLogic();
        }

        // Clears only the active arrival callbacks; a move stored for DelayedMove is kept.
        if (clearCallback)
        {
            _onDestinationCallback = null;
            _onCloseToDestinationCallback = null;
        }

        _movementEnabled = toggle;
    }

    [PunRPC]
    private void SetCurrentPositionLogic(Vector3 newPosition, Quaternion newRotation)
    {
        // Snaps without easing; used to place the avatar for a newly joined player.
        transform.position = newPosition;
        transform.rotation = newRotation;
    }

    [PunRPC]
    public void SetLookAtLogic(Vector3 lookAtTarget)
    {
        // Update turns toward this point and clears the flag on arrival.
        _forceLookAt = true;
        _lookAtTarget = lookAtTarget;
    }

    [PunRPC]
    public void SetTargetRotationLogic(Quaternion newRotation)
    {
        _forceRotation = true;
        _targetRotation = newRotation;
    }

    #endregion
}
