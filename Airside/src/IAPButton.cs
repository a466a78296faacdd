/*
 * Base behaviour for a store purchase button. On enable it loads the IAPItem asset for its SKU
 * from Resources, lets a subclass fill the reward label, shows the store price, and hooks the
 * click and language-change events. A click opens MathGateUIInstance, whose success callback
 * starts the purchase through IAPManager with the purchase-flow panel showing. OnPurchaseComplete
 * then shows a success or failure warning whose OK closes the store and calls
 * RefreshPhotonAndChat. Subclasses override LocaliseRewardText, and may override LoadData, SetCost
 * and ContinuePurchase.
 */
using DarkTonic.MasterAudio;
using TORBENIA.BelsaFen.Services;
using TORBENIA.UnityExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// The required Button guarantees that GetComponent in Awake finds one.
/// </summary>
[RequireComponent(typeof(Button))]
public class IAPButton : MonoBehaviour
{
    private Button _iapButton;
    /// <summary>
    /// Set by LoadData. Together with the null check on LoadedIapItem, it decides whether OnEnable
    /// loads again.
    /// </summary>
    protected bool IsDataLoaded;
    public IAPItem LoadedIapItem { get; set; }

    public Text CostText;
    public Text RewardText;
    public string SinglePurchaseSkuString;

    public void Awake()
    {
        _iapButton = GetComponent<Button>();
        this.CheckReferenceSet(CostText);
        this.CheckReferenceSet(_iapButton);
        this.CheckReferenceSet(RewardText);

   }

    public void OnEnable()
    {
        // Lower-cased on every enable, so the resource path lookup and the price lookup below
        // always get the lower-case SKU.
        SinglePurchaseSkuString = SinglePurchaseSkuString.ToLower();

        // A missing asset leaves LoadedIapItem null, so loading is retried each time the button is
        // enabled.
        if (IsDataLoaded == false || LoadedIapItem == null)
        {
            LoadData();
        }

        _iapButton.onClick.AddListener(ClickedPurchaseButton);
        // OnDisable removes both handlers, so the button only reacts to clicks and language
        // changes while enabled.
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
        // The price is read again on each enable. If IAPManager.Instance is still null, the cost
        // text is left unchanged.
        SetCost();
    }

    public virtual void LoadData()
    {
        string iapString = InventoryHelpers.GetIapResourcePath(SinglePurchaseSkuString);
        // Resources.Load returns null when no asset exists at the path. The subclasses'
        // LocaliseRewardText then shows "u/a".
        LoadedIapItem = Resources.Load<IAPItem>(iapString);

        LocaliseRewardText();

        // Set even when the load returned null. The null check in OnEnable still forces a reload
        // in that case.
        IsDataLoaded = true;
    }

    public void OnDisable()
    {
        _iapButton.onClick.RemoveListener(ClickedPurchaseButton);
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    void OnLanguageChanged()
    {
        LocaliseRewardText();
    }

    /// <summary>
    /// Empty hook. Subclasses call it first and then write RewardText, both after loading and on
    /// every language change.
    /// </summary>
    public virtual void LocaliseRewardText()
    {
    }

    public virtual void SetCost()
    {
        if (IAPManager.Instance != null)
        {
            string cost = IAPManager.Instance.GetPrice(SinglePurchaseSkuString);
            CostText.text = cost;
        }

    }

    public void ClickedPurchaseButton()
    {
        // No purchase starts here. ContinuePurchase runs only when the gate reports success, and
        // OnSuccess is replaced on each click, so the latest clicked button is the one that
        // continues.
        UIManager.Instance.MathGateUIInstance.ShowUI(true);
        UIManager.Instance.MathGateUIInstance.OnSuccess = ContinuePurchase;
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
    }

    public virtual void ContinuePurchase()
    {
        IAPManager.Instance.Purchase(SinglePurchaseSkuString, OnPurchaseComplete);
        UIManager.Instance.IAPUIInstance.ShowPurchaseFlow(true);
    }

    /// <summary>
    /// Same purchase and completion path as ContinuePurchase, but for a SKU the caller passes, and
    /// without the math gate.
    /// </summary>
    public void ResumeRecurringPurchase(string sku)
    {
        IAPManager.Instance.Purchase(sku, OnPurchaseComplete);
        UIManager.Instance.IAPUIInstance.ShowPurchaseFlow(true);
    }


    void OnPurchaseComplete(bool state)
    {
        // The first message carries the outcome and the second asks the player to press OK to
        // reconnect. The shared OK button closes the warning and the store, clears
        // IAPPurchaseAttempt and calls RefreshPhotonAndChat.
        WarningScreensUI.WarningScreenMessageInfo warningScreenInfo = new WarningScreensUI.WarningScreenMessageInfo();
        WarningScreensUI.WarningScreenMessageInfo warningScreenInfo2 = new WarningScreensUI.WarningScreenMessageInfo
        {
            Key = WarningScreensUI.WarningMessageKeys.PressOkToReconnect
        };
        WarningScreensUI.WarningScreenButtonInfo warningButtonInfo = new WarningScreensUI.WarningScreenButtonInfo
        {
            Key = WarningScreensUI.WarningButtonKeys.Ok,
            OnClick = () =>
            {
                UIManager.Instance.WarningScreensInstance.HideWarning();
                UIManager.Instance.IAPUIInstance.ShowUI(false);
                PlayerDataManager.Instance.IAPPurchaseAttempt = false;
				ShardManager.Instance.RefreshPhotonAndChat();
            }
        };

        if (state)
        {
            TORBENIADebug.Log("[Purchase:g] PurchaseUIBase.OnPurchaseSuccess - On Purchase Success");
            UIManager.Instance.IAPUIInstance.ShowPurchaseFlow(false);
			warningScreenInfo.Key = WarningScreensUI.WarningMessageKeys.IAPPurchaseSuccessfulText;
            // The success message is formatted with the reward label's current text, for example
            // the coin count a subclass wrote there.
            warningScreenInfo.Params = new object[] { RewardText.text };
            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.IAPPurchaseSuccessful, warningScreenInfo, warningScreenInfo2, warningButtonInfo);
            // send analytics
            AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.FinishedPurchase, new Dictionary<string, object>()
	        {
	            {AnalyticsConstants.SuccessAndroidPurchase, true}
	        });
        }
        else
        {
            TORBENIADebug.Log("[IAP:c] PurchaseUIBase.OnPurchaseComplete Something went wrong.");
            // On failure only the wait text is hidden. The purchase-flow panel stays up until OK
            // calls ShowUI(false).
            UIManager.Instance.IAPUIInstance.PurchaseFlowError();
            warningScreenInfo.Key = WarningScreensUI.WarningMessageKeys.IAPPurchaseFailedText;
            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.IAPPurchaseFailed, warningScreenInfo, warningScreenInfo2, warningButtonInfo);
        }
    }
}
