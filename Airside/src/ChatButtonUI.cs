/*
 * Toggles chat from the HUD bottom-bar button: each click calls the UI manager's HideUI, then
 * opens chat only if it was closed beforehand, so a click while chat shows leaves it closed.
 */
using UnityEngine;

public class ChatButtonUI : HUDBarButtonUI
{
    protected override void OnButtonClick()
    {
        base.OnButtonClick();

        // Read before HideUI so the toggle decision uses the state at click time.
        var oldState = UIManager.Instance.ChatUIInstance.ChatUIIsShowing;

        UIManager.Instance.HideUI();

        if(!oldState)
            UIManager.Instance.ChatUIInstance.ToggleChatUI();
    }

    protected override void CheckButtonInteractivity()
    {
        // Until localisation is initialised with at least one category, the element is left
        // untouched and the base check is skipped.
        if (!LocalisationManager.Instance.Initialized || LocalisationManager.Instance.Categories.Count <= 0)
        {
            return;
        }
        
        var uielement = PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Chat;

        if (!UIManager.Instance.PlayerHUDUIInstance.BottomBarPanelUI.IsElementInteractive(uielement))
        {
            UIManager.Instance.PlayerHUDUIInstance.BottomBarPanelUI.ToggleElementInteraction(uielement, true);
        }

        //Update button interactivity.
        base.CheckButtonInteractivity();
    }
}
