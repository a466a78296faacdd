/*
 * Top HUD bar. Awake finds the Buy button and spare-part display among its children, and the
 * CurrencyElementUI on the coins and airport-points fields. The class offers switches for the Buy
 * button's interactivity, the face avatar view and the spare-part display.
 */
using UnityEngine;
using UnityEngine.UI;

using TORBENIA.UnityExtensions;

public class PlayerHUDTopBarPanelUI : MonoBehaviour
{
    public Image FaceAvatarViewUI;
    public CanvasGroup CoinsField;
    public CanvasGroup AirportPointsField;
    public enum PlayerHUDTopBarElement
    {
        Buy        
    }

    public BuyButtonUI BuyButton { get; private set; }
    public SparePartUI SparePartUI { get; private set; }

    public CurrencyElementUI CoinsFieldElementUI { get; private set; }
    public CurrencyElementUI AirportPointsElementUI { get; private set; }

    private void Awake()
    {
        // Both fields must be assigned in the Inspector, because GetComponent is called on them a
        // few lines below.
        this.CheckReferenceSet(CoinsField);
        this.CheckReferenceSet(AirportPointsField);
        BuyButton = this.CheckChildComponentExists<BuyButtonUI>(); 
        this.SparePartUI = this.CheckChildComponentExists<SparePartUI>(); 
        CoinsFieldElementUI = CoinsField.GetComponent<CurrencyElementUI>();
        AirportPointsElementUI = AirportPointsField.GetComponent<CurrencyElementUI>();
    }

    public void ToggleElementInteraction(PlayerHUDTopBarElement element, bool toggle)
    {
        switch (element)
        {
            case PlayerHUDTopBarElement.Buy:
                BuyButton.Button.interactable = toggle;
                break;
            // Buy is the enum's only member, so this branch runs only for values outside it.
            default:
                TORBENIADebug.LogWarning(string.Format("PlayerHUDTopBarPanelUI.ToggleElementInteraction - Element '{0}' not being handled", element));
                break;
        }
    }

    /// <summary>
    /// Activates or deactivates the whole object holding the face avatar image, not just the image
    /// component.
    /// </summary>
    public void ShowAvatarView(bool state)
    {
        FaceAvatarViewUI.gameObject.SetActive(state);
    }
    public void ShowSparePartUI(bool state)
    {
        SparePartUI.gameObject.SetActive(state);
    }
}
