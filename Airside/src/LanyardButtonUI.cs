/*
 * Toggles the lanyard screen from the HUD bar, and only enables the button once the player owns
 * inventory items.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanyardButtonUI : HUDBarButtonUI
{
	protected override void OnButtonClick()
	{
		base.OnButtonClick();

		// Read before HideUI runs, so the toggle flips the state as it was at click time.
		bool isVisible = UIManager.Instance.LanyardUIInstance.LanyardsUIIsShowing;

		UIManager.Instance.HideUI();

		ShowLanyard(!isVisible);
	}

	protected override void CheckButtonInteractivity ()
	{
		if(PlayerDataManager.Instance.AllInventoryItems != null && PlayerDataManager.Instance.AllInventoryItems.Count > 0 )
		{
			UIManager.Instance.PlayerHUDUIInstance.BottomBarPanelUI.ToggleElementInteraction(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Lanyard, true);
			base.CheckButtonInteractivity ();
		}

	}

	public void ShowLanyard(bool isShowing)
	{
		UIManager.Instance.LanyardUIInstance.ShowLanyardUI(isShowing);
	}
}
