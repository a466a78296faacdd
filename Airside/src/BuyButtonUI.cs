/*
 * Opens the in-app purchase UI from the HUD buy button, but only for accounts whose approval
 * status is Approved; any other status gets the feature-unavailable warning instead.
 */
using TORBENIA.Airside.CommonCode;
using UnityEngine;

public class BuyButtonUI : HUDBarButtonUI
{
    protected override void OnButtonClick()
    {
        base.OnButtonClick();

        // Players without Approved status get a warning instead of the shop.
        if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus != ApprovalStatus.Approved)
        {
            ShowFeatureUnavailableWarning();
            return;
        }

        UIManager.Instance.IAPUIInstance.ShowUI(true);
    }

    protected override void CheckButtonInteractivity()
    {
		// The Buy element is marked interactive every time, before the base class updates the
		// button.
		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ToggleElementInteraction(PlayerHUDTopBarPanelUI.PlayerHUDTopBarElement.Buy, true);
		//Update button interactivity.
		base.CheckButtonInteractivity();
    }
}
