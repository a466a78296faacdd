/// <summary>
/// Map bar button. A click hides all UI and opens the map only if it was not already showing, so a
/// second click just closes it. Interactivity polling ends once CommManager is connected, and the
/// Map element is made interactive at that point.
/// </summary>
public class MapButtonUI : HUDBarButtonUI
{
    protected override void OnButtonClick()
    {
        base.OnButtonClick();

        bool wasShowingMap = UIManager.Instance.MapUIInstance.MapUIIsShowing;

        UIManager.Instance.HideUI();

        if (!wasShowingMap)
        {
            UIManager.Instance.MapUIInstance.ToggleMapView();
        }
    }

    protected override void CheckButtonInteractivity()
    {        
        if (CommManager.Instance.IsConnected)
        {
            if (UIManager.Instance.PlayerHUDUIInstance.BottomBarPanelUI.IsElementInteractive(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Map) == false) 
            {
                UIManager.Instance.PlayerHUDUIInstance.BottomBarPanelUI.ToggleElementInteraction(PlayerHUDBottomBarPanelUI.PlayerHUDBottomBarElement.Map, true);
            }
            base.CheckButtonInteractivity();
        }
    }
}
