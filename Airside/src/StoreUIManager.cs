/*
 * Drives the store screen. Selecting an item updates the price, name, icon, buy button and a
 * preview avatar. The preview is built from a copy of the player's customisation ids with the
 * selected item in its slot. The item that was worn in that slot is remembered, so the next
 * selection can put it back in the preview. When a purchase completes, the item id is stored. The
 * next inventory change equips that item and saves the customisation data.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Globalization;


using TORBENIA.Airside.CommonCode;

using PlayFab.ClientModels;

public class StoreUIManager : BaseStoreUIManager
{
	public Text PriceText;
	public Button BuyButton;
	public Image ItemImage;
	public Text ItemNameText;

	private const string SELECT_AN_ITEM_FIRST_KEY = "SELECT_AN_ITEM_FIRST_KEY";

	public StoreAvatarViewUI StoreAvatarViewUI;

	// Equip items after purchase
	private string _itemToEquip;
	private string _previousEquippedItemId;
	private string _previousEquippedItemType;

	private static StoreUIManager _instance;
	/// <summary>
	/// The getter falls back to a scene search. The first value assigned is kept, and a different
	/// instance assigned later has its GameObject destroyed at once.
	/// </summary>
	public static StoreUIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType<StoreUIManager>();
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
	}

	protected override void Start()
	{
		base.Start();
		LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
		BuyButton.interactable = false;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
	}

	public override void OpenStore(StoreManager store)
	{
		base.OpenStore(store);

		// Runs after base.OpenStore, which has already cleared the selection and reset the preview
		// model.
		StoreAvatarViewUI.Retarget();
	}

	public override void ClearItem()
	{
		base.ClearItem();

		// ClearItem also runs while opening, closing and on inventory changes, so the player
		// objects may not exist yet.
		if (PlayerAPI.Instance != null && PlayerAPI.Instance.PlayerOHD != null)
		{
			PlayerAPI.Instance.PlayerOHD.SetStoreBubbleState(false, string.Empty);
		}
	}

	public void SetItemToPurchase(StoreItemHandler itemHandlerToPurchase)
	{
		// Selecting the same handler again does nothing, so the bubble and the animation do not
		// replay.
		if (itemHandlerToPurchase == SelectedItem)
		{
			return;
		}

		PlayerAPI.Instance.PlayerOHD.SetStoreBubbleState(true, itemHandlerToPurchase.Item.ItemId);

		SetPurchaseItem(itemHandlerToPurchase);
		StoreAvatarViewUI.PlayAnimation(AnimationHelper.AnimationType.Whatever);
	}

	public override void PurchaseItem(string soundToPlay = "")
	{
		if (!SelectedItem.CanPurchaseMore)
		{
			ShowAlreadyPurchasedWarning();
		}
		else
		{
			// An empty sound name makes the base class skip the purchase sound.
			base.PurchaseItem(string.Empty);
		}
	}

	private void UpdatePriceText()
	{
		if (SelectedItem == null)
		{
			PriceText.text = "0";
		}
		else
		{
			uint priceCoins;
			SelectedItem.Item.VirtualCurrencyPrices.TryGetValue(CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.Coins), out priceCoins);
			PriceText.text = priceCoins.ToString(CultureInfo.InvariantCulture);
		}
	}

	private void OnLanguageChanged()
	{
		UpdatePriceText();
	}

	protected override void OnInventoryChange()
	{
		base.OnInventoryChange();

		// The item remembered by OnPurchaseComplete is equipped here and then forgotten.
		if (_itemToEquip != string.Empty)
		{
			ItemInstance itemInstance;
			PlayerDataManager.Instance.EquipItem(_itemToEquip, out itemInstance, true, true);
			PlayerDataManager.Instance.SaveUserCustomizationData(false, false, false, false);
			_itemToEquip = string.Empty;
			// Clearing the type stops the next SetPurchaseItem from putting the old item back into
			// the preview.
			_previousEquippedItemType = string.Empty;

			SetPurchaseItem(SelectedItem);
		}
	}

	protected override void SetPurchaseItem(StoreItemHandler itemHandlerToPurchase)
	{
		StoreItemHandler previousItem = SelectedItem;
		base.SetPurchaseItem(itemHandlerToPurchase);

		// The price is set first, so the owned branch below can replace it with the "Store_Owned"
		// text.
		UpdatePriceText();

		// Update preview characters
		CharacterVisualData visualData = new CharacterVisualData()
		{
			CustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>(PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds),
			HairColorItemId = PlayerDataManager.Instance.CharacterVisualDataInstance.HairColorItemId,
			SkinColorItemId = PlayerDataManager.Instance.CharacterVisualDataInstance.SkinColorItemId
		};

		// Remove current item from preview character.
		if (previousItem != null)
		{
			// Removes the previously selected item from the preview's copied ids; the player's own
			// dictionary is left untouched because it was copied.
			visualData.CustomisationItemIds[previousItem.InventoryItem.itemClass] = string.Empty;
		}

		// Restore the previously equipped item to the player.
		if (!string.IsNullOrEmpty(_previousEquippedItemType))
		{
			InventoryHelpers.InventoryItemClass customisationType;
			InventoryHelpers.TryParse(_previousEquippedItemType, out customisationType);
			// Example: the player wears A in slot S and previews B, so A and S are stored.
			// Choosing an item for slot T then empties S and writes A back into it.
			visualData.CustomisationItemIds[customisationType] = _previousEquippedItemId;
		}

		// Equips the selected item to the player then update the UI.
		if (SelectedItem == null)
		{
			ItemImage.enabled = false;
			// With nothing selected, the buy button is hidden and the name shows the
			// select-an-item prompt.
			BuyButton.interactable = false;
			BuyButton.gameObject.SetActive(false);
			ItemNameText.text = LocalisationManager.Instance.GetTermTranslation(SELECT_AN_ITEM_FIRST_KEY);
		}
		else
		{
			ItemImage.enabled = true;

			if (SelectedItem.CanPurchaseMore)
			{
				BuyButton.gameObject.SetActive(true);
				BuyButton.interactable = true;
			}
			else
			{
				BuyButton.gameObject.SetActive(true);
				BuyButton.interactable = false;
				PriceText.text = LocalisationManager.Instance.GetTermTranslation("Store_Owned");
			}

			ItemImage.sprite = SelectedItem.InventoryItem.Icon;
			TORBENIADebug.Log("Selected item: " + SelectedItem.Item.ItemId + ".");
			TORBENIADebug.Log("LocalisationManager Selected item: " + LocalisationManager.Instance.GetTermTranslation(SelectedItem.Item.ItemId) + ".");
			ItemNameText.text = LocalisationManager.Instance.GetTermTranslation(SelectedItem.Item.ItemId);

			_previousEquippedItemId = string.Empty;

			// Store the current item of the same type.
			if (visualData.CustomisationItemIds.ContainsKey(SelectedItem.InventoryItem.itemClass))
			{
				// Keeps the id worn in the selected item's slot, or an empty string if that slot
				// has no entry.
				_previousEquippedItemId = visualData.CustomisationItemIds[SelectedItem.InventoryItem.itemClass];
			}

			_previousEquippedItemType = SelectedItem.InventoryItem.itemClass.ToString();
			visualData.CustomisationItemIds[SelectedItem.InventoryItem.itemClass] = SelectedItem.InventoryItem.itemId;
		}

		StoreAvatarViewUI.UpdateAvatarModel(visualData);
	}

	protected override void OnPurchaseComplete(bool success)
	{
		// @NOTE: Will be used to determine which item to equip if the user is the first wearer of the item.
		_itemToEquip = SelectedItem.Item.ItemId;

		// The item id is stored before the base call, and it is stored on failure as well.
		base.OnPurchaseComplete(success);

		// Sends the price text as the spent-coins value whether or not the purchase succeeded.
		AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.PurchaseFromStore, new Dictionary<string, object>() { { AnalyticsConstants.SpentCoins, PriceText.text } });
	}

	private void ShowAlreadyPurchasedWarning()
	{
		UIManager.Instance.WarningScreensInstance.ShowWarning(
		  WarningScreensUI.WarningTitles.Store_AlreadyPurchasedTitle,
		  WarningScreensUI.WarningMessageKeys.Store_AlreadyPurchased,
		  WarningScreensUI.WarningMessageKeys.None,
		  WarningScreensUI.HIDEWARNING_OK_BUTTONINFO);
	}
}
