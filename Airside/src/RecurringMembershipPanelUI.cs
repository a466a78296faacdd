/*
 * Consent panel in the recurring membership purchase flow. Confirm can be pressed only while all
 * three toggles (terms of use, airport rules and privacy practices) are on, which is checked at
 * Start and whenever any toggle changes. Cancel hides the IAP and math-gate UIs. Confirm switches
 * the IAP UI from this panel back to the purchase flow and resumes the recurring purchase on
 * MembershipIapButtonInstance, which must be assigned before then. The Show methods open
 * information warnings closed by a shared Ok button.
 */
using TORBENIA.Airside.CommonCode;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class RecurringMembershipPanelUI : MonoBehaviour
{
    public Button CancelButton;
    public Button ConfirmButton;
    public Toggle TermsOfUseToggle;
    public Button TermsOfUseButton;
    public Button AirportRulesButton;
    public Toggle AirportRulesToggle;
    public Toggle PrivacyPracticesToggle;
    public Button PrivacyPracticesButton;

    /// <summary>
    /// Static and shared by all three information popups; Ok only hides the warning on screen.
    /// </summary>
    private static readonly WarningScreensUI.WarningScreenButtonInfo OkButtoninfo = new WarningScreensUI.WarningScreenButtonInfo()
    {
        Key = WarningScreensUI.WarningButtonKeys.Ok,
        OnClick = () =>
        {
            UIManager.Instance.WarningScreensInstance.HideWarning();
        }
    };

    /// <summary>
    /// Assigned from outside; ContinuePurchaseFlow calls it, so it must be set before Confirm is
    /// clicked.
    /// </summary>
    public MembershipIAPButton MembershipIapButtonInstance { get; set; }

    private void Start()
    {
        // OnEnable runs before Start, so the listeners are already attached when these reference
        // checks run.
        this.CheckReferenceSet(CancelButton);
        this.CheckReferenceSet(ConfirmButton);
        this.CheckReferenceSet(TermsOfUseToggle);
        this.CheckReferenceSet(TermsOfUseButton);
        this.CheckReferenceSet(AirportRulesButton);
        this.CheckReferenceSet(AirportRulesToggle);
        this.CheckReferenceSet(PrivacyPracticesToggle);
        this.CheckReferenceSet(PrivacyPracticesButton);
        // Sets the starting state; the argument is ignored because the method reads all three
        // toggles itself.
        RefreshConfirmButton(false);
    }

    /// <summary>
    /// Each listener added here is removed in OnDisable, so enabling the panel again does not
    /// register it twice.
    /// </summary>
    private void OnEnable()
    {
        CancelButton.onClick.AddListener(CancelPurchaseFlow);
        ConfirmButton.onClick.AddListener(ContinuePurchaseFlow);
        TermsOfUseToggle.onValueChanged.AddListener(RefreshConfirmButton);
        AirportRulesToggle.onValueChanged.AddListener(RefreshConfirmButton);
        PrivacyPracticesToggle.onValueChanged.AddListener(RefreshConfirmButton);
    }

    private void OnDisable()
    {
        CancelButton.onClick.RemoveListener(CancelPurchaseFlow);
        ConfirmButton.onClick.RemoveListener(ContinuePurchaseFlow);
        TermsOfUseToggle.onValueChanged.RemoveListener(RefreshConfirmButton);
        AirportRulesToggle.onValueChanged.RemoveListener(RefreshConfirmButton);
        PrivacyPracticesToggle.onValueChanged.RemoveListener(RefreshConfirmButton);
    }

    public void ShowTos()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.TermsOfUse,
            WarningScreensUI.WarningMessageKeys.TermsOfUseInstructions,
            WarningScreensUI.WarningMessageKeys.None,
            OkButtoninfo);
    }

    public void ShowRules()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.AirsideRules,
            WarningScreensUI.WarningMessageKeys.AirsideRulesInstructions,
            WarningScreensUI.WarningMessageKeys.None,
            OkButtoninfo);
    }

    public void ShowPrivacyPolicy()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(
            WarningScreensUI.WarningTitles.PrivacyPractices,
            WarningScreensUI.WarningMessageKeys.PrivacyPracticesInstructions,
            WarningScreensUI.WarningMessageKeys.None,
            OkButtoninfo);
    }

    /// <summary>
    /// The value passed by onValueChanged is unused and only the three isOn flags decide; two on
    /// and one off leaves Confirm disabled.
    /// </summary>
    private void RefreshConfirmButton(bool state)
    {
        if (TermsOfUseToggle.isOn && AirportRulesToggle.isOn && PrivacyPracticesToggle.isOn)
        {
            ConfirmButton.interactable = true;
        }
        else
        {
            ConfirmButton.interactable = false;
        }
    }

    private void CancelPurchaseFlow()
    {
        // Cancelling hides both the IAP UI and the math gate UI.
        UIManager.Instance.IAPUIInstance.ShowUI(false);
        UIManager.Instance.MathGateUIInstance.ShowUI(false);
    }

    private void ContinuePurchaseFlow()
    {
        // continue to buy flow
        UIManager.Instance.IAPUIInstance.ShowPurchaseFlow(true);
        UIManager.Instance.IAPUIInstance.ShowRecurringMembershipUI(false);
        // Runs after the UI swap, passing the button instance its own RecurringPurchaseSkuString.
        MembershipIapButtonInstance.ResumeRecurringPurchase(MembershipIapButtonInstance.RecurringPurchaseSkuString);
    }
}
