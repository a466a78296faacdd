/*
 * Store screen with coin, airport points and membership tabs. Each tab toggle hides all three
 * panels and re-shows its own only when switched on, so one toggle change leaves at most one panel
 * visible. ShowUI opens or closes the whole screen, always resetting the purchase-flow and
 * recurring-membership panels first. ShowPurchaseFlow, PurchaseFlowError and
 * PurchaseFlowNotVerified switch the wait and not-verified texts during a purchase started by
 * IAPButton.
 */
using UnityEngine;
using UnityEngine.UI;


public class IAPUI : MonoBehaviour
{
    public CoinsUI CoinsPanel;
    public RectTransform MainPanelBg;
    public MembershipUI MembershipPanel;
    public AirportPointsUI AirportPointsPanel;
    public CurrencyElementUI CoinsFieldElementUI, AirportPointsElementUI;
    public Toggle APsTabToggle, CoinsTabToggle, MembershipTabToggle;
    public Text PleaseWaitText;
    public Text NotVerifiedText;
    public RectTransform PurchaseFlowPanel;
    public RectTransform PurchasePanelRectTransform;
    public RecurringMembershipPanelUI RecurringMembershipPanelUI;


    void OnEnable()
    {
        CoinsTabToggle.onValueChanged.AddListener(ClickedCoinsToggle);
        APsTabToggle.onValueChanged.AddListener(ClickedAirportPointsToggle);
        MembershipTabToggle.onValueChanged.AddListener(ClickedMembershipToggle);
    }

    void OnDisable()
    {
        CoinsTabToggle.onValueChanged.RemoveListener(ClickedCoinsToggle);
        APsTabToggle.onValueChanged.RemoveListener(ClickedAirportPointsToggle);
        MembershipTabToggle.onValueChanged.RemoveListener(ClickedMembershipToggle);
    }

    private void HideTabs()
    {
        CoinsPanel.gameObject.SetActive(false);
        MembershipPanel.gameObject.SetActive(false);
        AirportPointsPanel.gameObject.SetActive(false);
    }

    private void ClickedCoinsToggle(bool state)
    {
        // Hiding first means a toggle that is switched off leaves every tab panel hidden.
        HideTabs();
        if (state)
        {
            CoinsPanel.gameObject.SetActive(true);
        }
    }

    private void ClickedMembershipToggle(bool state)
    {
        HideTabs();
        if (state)
        {
            MembershipPanel.gameObject.SetActive(true);
        }
    }

    private void ClickedAirportPointsToggle(bool state)
    {
        HideTabs();
        if (state)
        {
            AirportPointsPanel.gameObject.SetActive(true);
        }
    }


    public void ShowUI(bool toggle)
    {
        ShowPurchaseFlow(false);
        ShowRecurringMembershipUI(false);
        PurchaseFlowPanel.gameObject.SetActive(false);

        if (toggle)
        {
            // Other UI is hidden before the store background and purchase panel are shown.
            UIManager.Instance.HideUI();
            MainPanelBg.gameObject.SetActive(true);
            TemporaryAvatarViewManager.Instance.Retarget();
            // Opening always reactivates the purchase panel, which MembershipIAPButton hides when
            // it switches to the recurring flow.
            PurchasePanelRectTransform.gameObject.SetActive(true);
        }
        else
        {
            // Closing hides only the background. The purchase panel keeps whatever state it had.
            MainPanelBg.gameObject.SetActive(false);
        }
    }

    public void ShowPurchaseFlow(bool toggle)
    {
        PleaseWaitText.gameObject.SetActive(toggle);
        // The not-verified text is cleared whenever the flow is shown or hidden. Only
        // PurchaseFlowNotVerified turns it on.
        NotVerifiedText.gameObject.SetActive(false);
        PurchaseFlowPanel.gameObject.SetActive(toggle);
    }

    public void ShowRecurringMembershipUI(bool state)
    {
        RecurringMembershipPanelUI.gameObject.SetActive(state);
    }

    public void PurchaseFlowError()
    {
        // Hides only the wait text. PurchaseFlowPanel stays active until ShowPurchaseFlow(false)
        // or ShowUI runs.
        PleaseWaitText.gameObject.SetActive(false);
    }

    public void PurchaseFlowNotVerified()
    {
        NotVerifiedText.gameObject.SetActive(true);
        PleaseWaitText.gameObject.SetActive(false);
    }
}
