using UnityEngine;

/// <summary>
/// Mirror of BGAirportHandler: these colliders are active only in RightToLeft mode.
/// </summary>
public class BGSwiftyHandler : MonoBehaviour {

    [SerializeField]
    private BoxCollider _swiftyCollider, _swiftyBoxCollider;

    //------------------------------------------------------------------------------------//

    private void Start()
    {
        BGGameManager.Instance.OnGameModeChange += OnGameModeChange;
    }

    //------------------------------------------------------------------------------------//

    private void OnGameModeChange(BGGameMode mode)
    {
        switch (mode)
        {
            case BGGameMode.LeftToRight:
                _swiftyCollider.enabled = false;
                _swiftyBoxCollider.enabled = false;
                break;
            case BGGameMode.RightToLeft:
                _swiftyCollider.enabled = true;
                _swiftyBoxCollider.enabled = true;
                break;
        }
    }
}
