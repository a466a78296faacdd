/// <summary>
/// Smartphone bar button: after the click sound, it hides all UI and opens the smartphone.
/// </summary>
public class SmartphoneButtonUI : HUDBarButtonUI
{
    protected override void OnButtonClick()
    {
        base.OnButtonClick();

        UIManager.Instance.HideUI();
        UIManager.Instance.SmartphoneUIInstance.ShowSmartphone(true);
    }
}
