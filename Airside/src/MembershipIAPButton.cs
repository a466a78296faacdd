/*
 * Membership variant of the IAP button. It always loads the fixed membership inventory item, and
 * its toggle chooses between one-time and recurring membership for the type label, the shown price
 * and the purchase path. One-time purchases go through the base flow. The recurring choice instead
 * opens the recurring-membership panel and passes this button to it.
 */
using TORBENIA.BelsaFen.Services;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;


public class MembershipIAPButton : IAPButton
{
    private const string ONE_TIME_MEMBERSHIP_KEY = "OneTime";
    private const string IAP_RECCURING_KEY = "IAP_Reccuring";
    private const string MEMBERSHIP_IAP_INVENTORY_ITEM = "iap_membership";

    public Text MembershipTypeText;
    public string RecurringPurchaseSkuString;
    public Toggle IsRecurringMembershipToggle;

    /// <summary>
    /// SinglePurchaseSkuString is not used for the asset path, so every membership button loads the
    /// same item.
    /// </summary>
    public override void LoadData()
    {
		string iapString = InventoryHelpers.GetIapResourcePath(MEMBERSHIP_IAP_INVENTORY_ITEM);
        LoadedIapItem = Resources.Load<IAPItem>(iapString);

        LocaliseRewardText();

        IsDataLoaded = true;
    }

    public override void LocaliseRewardText()
    {
        base.LocaliseRewardText();

		// The type label is set before the null check, so it is localised even when no item
		// loaded.
		MembershipTypeText.text = LocalisationManager.Instance.GetTermTranslation((IsRecurringMembershipToggle.isOn) ? IAP_RECCURING_KEY : ONE_TIME_MEMBERSHIP_KEY);

        if (LoadedIapItem == null)
        {
            TORBENIADebug.LogWarning(string.Format("Membership item on {0} is null.", name));
            RewardText.text = "u/a";
            return;
        }

        // used to build this inventory item from components... REALLY hard to localise....
        RewardText.text = string.Format("{0} coins \n{1} airport points \n Access to lanyard tabs, games and more.", LoadedIapItem.Coins, LoadedIapItem.AirportPoints);
    }

    public override void SetCost()
    {
        // IAPManager may not be loaded yet, so try again in case.
        if (IAPManager.Instance != null)
        {
            // With the toggle on, the recurring SKU is priced. With it off, the single-purchase
            // SKU is priced.
            string cost = IAPManager.Instance.GetPrice((IsRecurringMembershipToggle.isOn) ? RecurringPurchaseSkuString : SinglePurchaseSkuString);
            CostText.text = cost;
        }
    }

    public override void ContinuePurchase()
    {
        // The toggle's state at the moment the math gate succeeds decides which path runs.
        if (IsRecurringMembershipToggle.isOn)
        {
            UIManager.Instance.IAPUIInstance.ShowRecurringMembershipUI(true);
            UIManager.Instance.IAPUIInstance.PurchasePanelRectTransform.gameObject.SetActive(false);
            // Stores this button on the recurring panel. No purchase is started on this path.
            UIManager.Instance.IAPUIInstance.RecurringMembershipPanelUI.MembershipIapButtonInstance = this;
        }
        else
        {
            TORBENIADebug.Log("Membership continue purchase - toggle Off");
            base.ContinuePurchase();
        }
    }
}
