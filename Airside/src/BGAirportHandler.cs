/*
 * Enables both airport box colliders in the left-to-right game mode and disables them in
 * right-to-left, reacting to BGGameManager's mode-change event. Other mode values leave the
 * colliders as they are.
 */
using UnityEngine;

public class BGAirportHandler : MonoBehaviour {

    [SerializeField]
    private BoxCollider _airportCollider, _airportBoxCollider;

    //------------------------------------------------------------------------------------//

    private void Start()
    {
        // BGGameManager.Instance must already be set when this Start runs.
        BGGameManager.Instance.OnGameModeChange += OnGameModeChange;
    }

    //------------------------------------------------------------------------------------//

    private void OnGameModeChange(BGGameMode mode)
    {
        switch (mode)
        {
            case BGGameMode.LeftToRight:
                _airportCollider.enabled = true;
                _airportBoxCollider.enabled = true;
                break;
            case BGGameMode.RightToLeft:
                _airportCollider.enabled = false;
                _airportBoxCollider.enabled = false;
                break;
        }
    }
}
