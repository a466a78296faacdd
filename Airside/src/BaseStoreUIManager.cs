/*
 * Runs the shared store UI flow. Opening a store hides the avatar layers from the main camera and
 * hides the HUD avatar and spare-part views, and closing the store shows them again. A purchase
 * first compares the item's coin price with the player's coins. If the player has enough, it shows
 * a please-wait warning, sends the request, and starts a timeout that Update advances. The success
 * callback, the failure callback and the timeout all end in OnPurchaseComplete. An inventory
 * change refreshes the store's spawn points and clears the selection. Subclasses override the
 * virtual hooks and call the base versions first.
 */
using UnityEngine;


using PlayFab.ClientModels;

using DarkTonic.MasterAudio;

using TORBENIA.Airside.CommonCode;

public class BaseStoreUIManager : MonoBehaviour
{
	protected const string STORE_COINS_TERM = "Store_Coins";
	protected const string STORE_COST_TERM = "Store_Cost";

	public GameObject StorePanel;

	/// <summary>
	/// Seconds since the purchase request was sent; it grows only while _timerIsRunning is true,
	/// and OnPurchaseComplete resets both fields.
	/// </summary>
	private float _timer;
	private bool _timerIsRunning;
	public float Timeout = 10f;

	public StoreManager SelectedStore { get; set; }
	public StoreItemHandler SelectedItem { get; set; }
	
	/// <summary>
	/// Empty, but subclasses call base.Awake, so setup added here reaches every store.
	/// </summary>
	protected virtual void Awake()
	{
	}

	protected virtual void Start()
	{
		// These subscriptions are paired with the removals in OnDestroy; UIManager.HideUI
		// therefore also closes any open store.
		PlayerDataManager.Instance.OnInventoryChanged += OnInventoryChange;
		StorePanel.SetActive(false);
		UIManager.Instance.OnHideUI += CloseCurrentStore;

		// make sure the 3D display avatar won't be displayed in the main camera.
		Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer(LayerName.StoreOHDUI.ToString()));
	}

	protected virtual void Update()
	{
		if (_timerIsRunning)
		{
			_timer += Time.deltaTime;

			// With the default Timeout of 10, the first frame after ten seconds without a response
			// counts as a failure and shows the timeout warning.
			if (_timer > Timeout)
			{
				OnPurchaseComplete(false);
			}
		}
	}
	
	protected virtual void OnDestroy()
	{
		PlayerDataManager.Instance.OnInventoryChanged -= OnInventoryChange;
		UIManager.Instance.OnHideUI -= CloseCurrentStore;
	}

	public virtual void CloseCurrentStore()
	{
		if(SelectedStore != null)
		{
			ClearItem();
			SelectedStore.CloseUI();
		}

		// The timeout warning uses the Store_PleaseWait title, so this check also removes it.
		if (UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.Store_NotEnoughCoinsTitle) || UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.Store_PleaseWait))
		{
			UIManager.Instance.WarningScreensInstance.HideWarning();
		}

		StorePanel.SetActive(false);

		// Shows again the three layers that OpenStore hid; StoreOHDUI stays culled, as set in
		// Start.
		Camera.main.cullingMask |= 1 << LayerMask.NameToLayer(LayerName.Avatar.ToString());
		Camera.main.cullingMask |= 1 << LayerMask.NameToLayer(LayerName.PlayerOHDUI.ToString());
		Camera.main.cullingMask |= 1 << LayerMask.NameToLayer(LayerName.ProxyAvatar.ToString());

		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ShowAvatarView(true);
		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ShowSparePartUI(true);
	}

	public virtual void OpenStore(StoreManager store)
	{
		SelectedStore = store;
		StorePanel.SetActive(true);

		// Clears a single bit; for example, a layer index of 8 removes 256 from the mask.
		Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer(LayerName.Avatar.ToString()));
		Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer(LayerName.ProxyAvatar.ToString()));
		Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer(LayerName.PlayerOHDUI.ToString()));

		// Every time we open a new store, we'll make sure the current item is cleared.
		ClearItem();

		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ShowAvatarView(false);
		UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.ShowSparePartUI(false);
	}

	public virtual void PurchaseItem(string soundToPlay = "")
	{
		uint priceCoins;
		// When no coin price is listed, TryGetValue leaves priceCoins at 0, so the item passes the
		// coin check.
		SelectedItem.Item.VirtualCurrencyPrices.TryGetValue(CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.Coins), out priceCoins);

		if (PlayerDataManager.Instance.Coins >= priceCoins)
		{
			// Show it first then purchase, in case a player has an item of price 0 coins.
			ShowPleaseWaitWarning();
			// The price is sent as an int, and the store id goes with the request.
			PlayerDataManager.Instance.PurchaseItem(SelectedItem.Item.ItemId, CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.Coins), (int)priceCoins, OnPurchaseSuccess, OnPurchaseFail, SelectedStore.StoreId);
			TORBENIADebug.Log("[PuchaseFlow:c] BaseStoreUIManager.PurchaseItem");
			
			// Start Timeout
			_timer = 0;
			_timerIsRunning = true;

			if(!string.IsNullOrEmpty(soundToPlay))
			{
				MasterAudio.PlaySound3DAndForget(soundToPlay, transform);
			}
		}
		else
		{
			// Its Buy button opens the IAP store only for approved accounts; other accounts get
			// the feature-unavailable warning.
			ShowNotEnoughCoinsWarning();
		}
	}

	public virtual void ClearItem()
	{
		SetPurchaseItem(null);
	}

	protected virtual void OnPurchaseComplete(bool success)
	{
		TORBENIADebug.Log("[PuchaseFlow:c] BaseStoreUIManager.OnPurchaseComplete");

		// Cancel timeout
		_timer = 0;
		_timerIsRunning = false;

		// On success the please-wait warning stays up here; OnInventoryChange is what hides it.
		if (!success)
		{
			ShowTimeoutWarning();
		}
	}

	protected virtual void SetPurchaseItem(StoreItemHandler itemHandlerToPurchase)
	{
		SelectedItem = itemHandlerToPurchase;
	}

	protected virtual void OnInventoryChange()
	{
		if (SelectedStore != null)
		{
			// Each spawn point refreshes its own state before the selection is cleared.
			for (int i = 0; i < SelectedStore.SpawnPoints.Count; i++)
			{
				SelectedStore.SpawnPoints[i].UpdateState();
			}
			ClearItem();
		}

		if (UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.Store_PleaseWait))
		{
			UIManager.Instance.WarningScreensInstance.HideWarning();
		}
	}

	private void OnPurchaseFail(PlayFab.PlayFabError error)
	{
		TORBENIADebug.Log("[PuchaseFlow:c] BaseStoreUIManager.OnPurchaseFail");
		OnPurchaseComplete(false);
	}

	private void OnPurchaseSuccess(PurchaseItemResult result)
	{
		TORBENIADebug.Log("[PuchaseFlow:c] BaseStoreUIManager.OnPurchaseSuccess");
		OnPurchaseComplete(true);
	}

	private void OpenIAPStore()
	{
		CloseCurrentStore();
		UIManager.Instance.IAPUIInstance.ShowUI(true);
	}

	private void ShowNotEnoughCoinsWarning()
	{
		WarningScreensUI.WarningScreenButtonInfo buttonInfo = new WarningScreensUI.WarningScreenButtonInfo()
		{
			Key = WarningScreensUI.WarningButtonKeys.Buy,
			OnClick = delegate () {
				if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Approved)
				{
					OpenIAPStore();
				}
				else
				{
					FeatureUnavailableWarningScreen.ShowFeatureUnavailableWarning();
				}
			}
		};

		UIManager.Instance.WarningScreensInstance.ShowWarning(
		  WarningScreensUI.WarningTitles.Store_NotEnoughCoinsTitle,
		  WarningScreensUI.WarningMessageKeys.Store_NotEnoughCoins,
		  WarningScreensUI.WarningMessageKeys.None,
		  WarningScreensUI.HIDEWARNING_OK_BUTTONINFO,
		  buttonInfo);
	}

	private void ShowPleaseWaitWarning()
	{
		UIManager.Instance.WarningScreensInstance.ShowWarning(
		  WarningScreensUI.WarningTitles.Store_PleaseWait,
		  WarningScreensUI.WarningMessageKeys.Store_PurchasingItem, WarningScreensUI.WarningMessageKeys.None);
	}

	private void ShowTimeoutWarning()
	{
		UIManager.Instance.WarningScreensInstance.ShowWarning(
		  WarningScreensUI.WarningTitles.Store_PleaseWait,
		  WarningScreensUI.WarningMessageKeys.Store_PurchaseTimeout,
		  WarningScreensUI.WarningMessageKeys.None,
		  WarningScreensUI.HIDEWARNING_OK_BUTTONINFO);
	}
}
