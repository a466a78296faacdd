/*
 * Drives the vending-machine purchase panel. Selecting an item fills in its name, its quantity as
 * "x" plus the usage count, its price and its icon, then shows the panel. The panel is hidden in
 * Awake, on ClearItem (which base.OpenStore also calls) and after every completed purchase. Each
 * purchase plays one of two machine sounds, chosen at random. The text is refreshed when the
 * language changes.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Globalization;

using PlayFab.ClientModels;

using TORBENIA.UnityExtensions;

public class VendingMachineUIManager : BaseStoreUIManager
{
	public Text PurchaseItemText;
	public Text PurchaseButtonText;
	public Image PurchaseItemImage;
	public Text PurchaseItemQuantityText;

	public RectTransform VendingMachineParentObject;
	
	private static VendingMachineUIManager _instance;
	/// <summary>
	/// Works like StoreUIManager.Instance, but logs an error when the scene search finds nothing.
	/// </summary>
	public static VendingMachineUIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType<VendingMachineUIManager>();
			}
			if (_instance == null)
			{
				TORBENIADebug.LogError("VendingMachineUIManager.instance - Instance not found.");
			}
			return _instance;
		}
		set
		{
			if (_instance == null)
			{
				_instance = value;
			}
			else if (_instance != value)
			{
				DestroyImmediate(value.gameObject);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		Instance = this;

		this.CheckReferenceSet(VendingMachineParentObject);
		// Starts hidden; only SetItemToPurchase shows the panel.
		VendingMachineParentObject.gameObject.SetActive(false);
	}

	protected override void Start()
	{
		base.Start();
		LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
	}

	public void SetItemToPurchase(StoreItemHandler itemHandlerToPurchase)
	{
		if (itemHandlerToPurchase == SelectedItem)
		{
			return;
		}

		SetPurchaseItem(itemHandlerToPurchase);
		// SetPurchaseItem must run first, because the text is read from the new SelectedItem.
		UpdatePuchasingText();

		// A missing icon only logs an error; the previous sprite stays and the panel still opens.
		if (itemHandlerToPurchase.InventoryItem != null && itemHandlerToPurchase.InventoryItem.Icon != null)
		{
			PurchaseItemImage.sprite = itemHandlerToPurchase.InventoryItem.Icon;
		}
		else
		{
			TORBENIADebug.LogError("VendingMachineUIManager.SetItemToPurchase: " + itemHandlerToPurchase.InventoryItem + " has missing sprite.");
		}

		VendingMachineParentObject.gameObject.SetActive(true);
	}

	public override void ClearItem()
	{
		base.ClearItem();

		VendingMachineParentObject.gameObject.SetActive(false);
	}

	public override void PurchaseItem(string soundToPlay = "")
	{
		if (!SelectedItem.CanPurchaseMore)
		{
			ShowMaxPurchasedWarning();
		}
		else
		{
			// A random value above 0.5 picks the first sequence; otherwise the second plays, so
			// each is chosen about half the time.
			soundToPlay = Random.Range(0f, 1f) > 0.5 ? SoundNames.AA_Generic_VendingMachine_Sequence_V1.ToString() : SoundNames.AA_Generic_VendingMachine_Sequence_V2.ToString();
			base.PurchaseItem(soundToPlay);
		}
	}

	private void OnLanguageChanged()
	{
		UpdatePuchasingText();
	}

	private void UpdatePuchasingText()
	{
		if (SelectedItem)
		{
			PurchaseItemText.text = LocalisationManager.Instance.GetTermTranslation(SelectedItem.Item.ItemId);
			// The cast throws unless the selected InventoryItem is a ConsumableItem.
			PurchaseItemQuantityText.text = "x" + ((ConsumableItem)SelectedItem.InventoryItem).UsageCount;
			// The indexer throws KeyNotFoundException when the item has no "cn" price.
			PurchaseButtonText.text = SelectedItem.Item.VirtualCurrencyPrices["cn"].ToString(CultureInfo.InvariantCulture);
		}
	}

	protected override void OnPurchaseComplete(bool success)
	{
		base.OnPurchaseComplete(success);

		// The panel closes after both success and failure, including a timeout.
		VendingMachineParentObject.gameObject.SetActive(false);

		AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.PurchaseFromVendingMachine, new Dictionary<string, object>() { { AnalyticsConstants.SpentCoins, PurchaseButtonText.text } });
	}

	private void ShowMaxPurchasedWarning()
	{
		UIManager.Instance.WarningScreensInstance.ShowWarning(
		  WarningScreensUI.WarningTitles.Store_MaxPurchasedTitle,
		  WarningScreensUI.WarningMessageKeys.Store_MaxPurchased,
		  WarningScreensUI.WarningMessageKeys.None,
		  WarningScreensUI.HIDEWARNING_OK_BUTTONINFO);
	}
}
