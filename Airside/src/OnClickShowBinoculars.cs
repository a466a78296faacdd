/*
 * Showing the binoculars first walks the player to a random point from PositionPicker. On arrival
 * it opens the binocular view, hides the HUD and changes movement. Hiding reverses all of this at
 * once.
 */
using UnityEngine;

public class OnClickShowBinoculars : MonoBehaviour {

	public BinocularManager Binoculars;
    public PositionPicker PositionPicker;

    public void SetVisibility(bool visibilty)
	{
		if(visibilty)
		{
            if(this.PositionPicker != null)
            {
                // The view opens in OnArrivalAtDestination, which is handed to SetTargetPosition,
                // not here.
                PlayerAPI.Instance.PlayerMovement.SetTargetPosition(this.PositionPicker.GetRandomPosition(), OnArrivalAtDestination);
            }
            else
            {
                TORBENIADebug.LogFormat("Position picker in {0} is null", base.name);
            }
        }
		else
		{
			Binoculars.SetVisible(false);
            UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(true);
            PlayerAPI.Instance.PlayerMovement.ToggleMovement(true, true, true);
		}
	
	}

    private void OnArrivalAtDestination()
    {
        Binoculars.SetVisible(true);
        UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(false);
        PlayerAPI.Instance.PlayerMovement.ToggleMovement(false, true, true);
    }
	
}
