/*
 * Runs a one-shot aim-and-fire sequence for a projectile held by the player. On Start it continues
 * only when the object two parents up is the player avatar, and otherwise destroys its parent.
 * Update acts once per state change: waiting spawns a crosshair, freezes movement and listens for
 * mouse-up. The mouse-up raycast sets the destination and switches to traveling. That state
 * re-enables movement, spawns a networked ProjectileItem aimed at the point and destroys the
 * holder.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;

public class ProjectileHandler : MonoBehaviour
{
    public enum ProjectileState
    {
        None,
        WaitingForDestination,
        TravelingToDestination
    }

    public ProjectileState State;

    public CrosshairDestination Crosshair;

    public ProjectileItem Projectile;

    /// <summary>
    /// Starts as None, so setting State in Start triggers the first transition.
    /// </summary>
    private ProjectileState _oldState;
    private CrosshairDestination _crosshairInstance;
    private Vector3 _destination;

    private void Start()
    {
        this.CheckReferenceSet(Crosshair);
        this.CheckReferenceSet(Projectile);

        if (transform.parent.parent.gameObject.IsPlayerAvatar())
        {
            State = ProjectileState.WaitingForDestination;
        }
        else
        {
            Destroy(transform.parent.gameObject);
        }
    }

    private void Update()
    {
        // Acts only on a change, so each state's work runs once.
        if (State != _oldState)
        {
            switch (State)
            {
                case ProjectileState.WaitingForDestination:
                    SpawnCrosshair();
                    PlayerAPI.Instance.PlayerMovement.ToggleMovement(false);
                    break;
                case ProjectileState.TravelingToDestination:
                    PlayerAPI.Instance.PlayerMovement.ToggleMovement(true);
                    SpawnProjectile();
                    break;
                default:
                    TORBENIADebug.Log("[ProjectileSystem:c] ProjectileHandler.Update state broken!");
                    break;
            }

            _oldState = State;
        }
    }

    private void OnDestroy()
    {
        // Covers destruction before the mouse-up arrives.
        InputManager.Instance.OnMouseUp -= OnMouseUp;
    }

    private void SpawnCrosshair()
    {
        if (Crosshair != null)
        {
            _crosshairInstance = Instantiate(Crosshair);
            _crosshairInstance.transform.SetParent(UIManager.Instance.transform);
            _crosshairInstance.transform.localPosition = Vector3.zero;
        }

        InputManager.Instance.OnMouseUp += OnMouseUp;
    }

    private void OnMouseUp()
    {
        InputManager.Instance.OnMouseUp -= OnMouseUp;
        State = ProjectileState.TravelingToDestination;

        var ray = Camera.main.ScreenPointToRay(InputManager.Instance.MousePosition);
        RaycastHit hit;

        // If the ray hits nothing, _destination keeps its earlier value.
        if (Physics.Raycast(ray, out hit))
        {
            _destination = hit.point;
        }

        Destroy(_crosshairInstance.gameObject);
    }

    private void SpawnProjectile()
    {
        // PhotonNetwork.Instantiate spawns by prefab name across the network, so Projectile's name
        // must match a networked prefab.
        var projectile = PhotonNetwork.Instantiate(Projectile.name, transform.position, transform.rotation, 0).GetComponent<ProjectileItem>();
        projectile.SetDestination(_destination);
        Destroy(transform.parent.gameObject);
    }
}
