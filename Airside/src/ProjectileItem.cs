/*
 * Flies a networked projectile in a straight line to a target point. SetDestination sends the
 * point to all clients by RPC, and each one faces it and starts moving at Speed units per second.
 * On arrival it hides its first child and sends an arrival event to its PlayMaker FSM. Cleanup
 * lets only the owner destroy it over the network.
 */
using UnityEngine;

public class ProjectileItem: MonoBehaviour
{
    private const string FSM_ON_ARRIVAL_CALL = "OnArrivalAtDestination";
    private const string SET_DESTINATION_RPC_CALL = "SetDestinationLogic";

    public float Speed = 10f;

    public Vector3 _destination;
    private bool _isBeingDestroyed;
    private bool _isActive;
    private PhotonView _photonView;
    private PlayMakerFSM _fsm;

    private void Awake()
    {
        if (_photonView == null)
        {
            _photonView = GetComponent<PhotonView>();
        }

        if (_fsm == null)
        {
            _fsm = GetComponent<PlayMakerFSM>();
        }
    }

    public void Cleanup()
    {
        // Only the owner may destroy over the network, and the flag blocks a second call.
        if (_photonView.isMine && !_isBeingDestroyed)
        {
            _isBeingDestroyed = true;
            PhotonNetwork.Destroy(gameObject);
        }
    }

    public void Setup()
    {
        _isActive = true;
        transform.rotation = Quaternion.LookRotation(_destination - transform.position);
    }

    public void SetDestination(Vector3 position)
    {
        if (_photonView == null)
        {
            // Fetched here too in case this runs before Awake.
            _photonView = GetComponent<PhotonView>();
        }

        _photonView.RPC(SET_DESTINATION_RPC_CALL, PhotonTargets.All, position);
    }

    [PunRPC]
    private void SetDestinationLogic(Vector3 position)
    {
        _destination = position;
        Setup();
    }

    private void Update()
    {
        if (_isActive)
        {
            // Moves at most Speed * deltaTime per frame without overshooting: 10 at 0.02 s is 0.2
            // units.
            transform.position = Vector3.MoveTowards(transform.position, _destination,Time.deltaTime * Speed);
            if (transform.position.AlmostEquals(_destination, 0.1f))
            {
                var child = transform.GetChild(0);
                if (child != null)
                {
                    child.gameObject.SetActive(false);
                }

                // Sent on each frame the projectile is within 0.1 of the target, since _isActive
                // stays set.
                _fsm.SendEvent(FSM_ON_ARRIVAL_CALL);
            }
        }
    }
}
