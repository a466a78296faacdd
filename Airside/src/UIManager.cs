/*
 * Awake stores the static instance, keeps the object across scene loads and caches the child UI
 * components. Start then hides every panel and listens for connection changes. HideUI closes each
 * panel and raises OnHideUI, so the store managers can close too. When the channels connect, the
 * HUD appears in room scenes and the loading screen goes away.
 */
using UnityEngine;


using TORBENIA.UnityExtensions;

/**
 * The UIManager is responsible for all the UI in the game other than
 * stores, who have their own UI management. This class is in charge of 
 * ensuring that only the correct UI objects are displayed at the correct 
 * time.
 */
public class UIManager : MonoBehaviour
{
	private bool _shardMenuVisibilityState;

	private static UIManager _instance;
	/// <summary>
	/// Set only in Awake, so this is null before then; a later Awake replaces it without a check.
	/// </summary>
	public static UIManager Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Raised at the end of HideUI, after every panel is hidden; the store managers close their
	/// store when it fires.
	/// </summary>
	public event System.Action OnHideUI;

	public MapUI MapUIInstance { get; private set; }
	public ChatUI ChatUIInstance { get; private set; }
	public PlayerHUDUI PlayerHUDUIInstance { get; private set; }
	public WarningScreensUI WarningScreensInstance { get; private set; }
	public LoadingScreenUI LoadingScreenUIInstance { get; private set; }
	public LanyardUI LanyardUIInstance { get; private set; }
	public EmoteUI EmoteUIInstance { get; private set; }
	public IAPUI IAPUIInstance { get; private set; }
	public MathGateUI MathGateUIInstance { get; private set; }
	public ChangeNameUI ChangeNameUIInstance { get; private set; }
	public LoggedInUI LoggedInUIInstance { get; private set; }
	public SmartphoneUI SmartphoneUIInstance { get; private set; }

	private void Awake()
	{
		_instance = this;
		// This lets the cached panel references stay valid across scene loads.
		DontDestroyOnLoad(gameObject);

		// Every panel is fetched through CheckChildComponentExists; HideUI and InitUI then use
		// these references without null checks.
		MapUIInstance = this.CheckChildComponentExists<MapUI>();
		ChatUIInstance = this.CheckChildComponentExists<ChatUI>();
		PlayerHUDUIInstance = this.CheckChildComponentExists<PlayerHUDUI>();
		LoadingScreenUIInstance = this.CheckChildComponentExists<LoadingScreenUI>();
		WarningScreensInstance = this.CheckChildComponentExists<WarningScreensUI>();
		LanyardUIInstance = this.CheckChildComponentExists<LanyardUI>();
		EmoteUIInstance = this.CheckChildComponentExists<EmoteUI>();
		IAPUIInstance = this.CheckChildComponentExists<IAPUI>();
		MathGateUIInstance = this.CheckChildComponentExists<MathGateUI>();
		ChangeNameUIInstance = this.CheckChildComponentExists<ChangeNameUI>();
		LoggedInUIInstance = this.CheckChildComponentExists<LoggedInUI>();
		SmartphoneUIInstance = this.CheckChildComponentExists<SmartphoneUI>();
	}

	private void Start()
	{
		// InitUI uses the panels cached in Awake, which Unity runs before any Start.
		InitUI();

		ApplicationManager.Instance.OnConnectionStateChanged += OnConnectionStateChanged;
	}

	private void OnDestroy()
	{
		ApplicationManager.Instance.OnConnectionStateChanged -= OnConnectionStateChanged;
	}

	public void HideUI()
	{
		MapUIInstance.ShowMapUI(false);
		ChatUIInstance.ShowChatUI(false);
		LanyardUIInstance.ShowLanyardUI(false);
		EmoteUIInstance.ShowEmoteUI(false);
		IAPUIInstance.ShowUI(false);
		MathGateUIInstance.ShowUI(false, null);
		ChangeNameUIInstance.ShowChangeNameUI(false);
		LoggedInUIInstance.ShowLoggedInUI(false);
		SmartphoneUIInstance.ShowSmartphone(false);

		// The null check skips raising the event when no listeners are attached.
		if(OnHideUI != null)
		{
			OnHideUI();
		}
	}

	public void RefreshCoinAndPoints()
	{
		// Coins and points appear on both the IAP screen and the top bar, so both are refreshed.
		IAPUIInstance.CoinsFieldElementUI.UpdateValue();
		IAPUIInstance.AirportPointsElementUI.UpdateValue();

		PlayerHUDUIInstance.TopBarPanelUI.CoinsFieldElementUI.UpdateValue();
		PlayerHUDUIInstance.TopBarPanelUI.AirportPointsElementUI.UpdateValue();
	}

	private void InitUI()
	{
		PlayerHUDUIInstance.ShowPlayerHUDUI(false);
		// Hides the HUD, the loading screen and any warning before HideUI closes the rest.
		LoadingScreenUIInstance.ShowLoadingScreen(false, 6f);
		WarningScreensInstance.HideWarning();

		HideUI();
	}

	private void OnConnectionStateChanged(GameConstants.ConnectionState connectionState)
	{
		// Every other connection state is ignored here.
		if(connectionState == GameConstants.ConnectionState.ConnectedToChannels)
		{
			// Since this is the last step for this connection sequence, it sounds reasonable to also
			// show the UI, hide the loading screen:
			if(SceneConstants.IsRoomScene(ShardManager.Instance.DestinationScene))
			{
				// The HUD appears only when the destination scene is a room scene; the loading
				// screen is hidden in either case.
				PlayerHUDUIInstance.ShowPlayerHUDUI(true);
			}

			if (LoadingScreenUIInstance.IsShowing)
			{
				LoadingScreenUIInstance.ShowLoadingScreen(false, 6f);
			}
		}
	}
}
