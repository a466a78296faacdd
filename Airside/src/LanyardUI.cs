/*
 * Coordinates the lanyard screen. Opening it stands the player up, locks movement and starts the
 * curtain, then after a wait shows the background and panel and hides the HUD. It also tracks the
 * selected configuration tab and broadcasts each selection through OnNewTabSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;
using System;
using System.Collections.Generic;

public class LanyardUI : MonoBehaviour 
{
	public LanyardPanelUI LanyardPanelUI;

	public Button TabForMembersImage;

	public GridLayoutGroup TabPanelGridLayoutGroup;

	public FullScreenBackgroundUI FullScreenBackground;

	public Action<LanyardConfigurationTabName> OnNewTabSelected;

	private Dictionary<LanyardConfigurationTabName, LanyardConfigTabUIElement> _configurationTabs;

	private LanyardConfigTabUIElement _currentConfigurationTab;

	private void Awake()
	{
		this.CheckReferenceSet(LanyardPanelUI);

		this.CheckReferenceSet(FullScreenBackground);

		this.CheckReferenceSet(TabPanelGridLayoutGroup);

		CacheConfigurationTabs();
	}

	#region API
	public void ShowLanyardUI(bool toggle)
	{
		// Asking for the current state does nothing, so the player and coroutine are not set up
		// twice.
		if (LanyardsUIIsShowing == toggle)
		{
			return;
		}

		if(PlayerAPI.Instance != null)
		{
			if(toggle)
			{
				PlayerAPI.Instance.PlayerChairHelperInstance.StandUp();
			}
			// Movement is locked while the screen is open and released when it closes.
			PlayerAPI.Instance.PlayerMovement.ToggleMovement(!toggle, true, true);
			PlayerAPI.Instance.AnimationHandler.RemoteEquipCurtain(toggle);
		}

		StartCoroutine(WaitAndOpenLanyard(toggle));
	}

    public void ToggleLanyardUI()
    {
        ShowLanyardUI(!LanyardsUIIsShowing);
    }

    #endregion

    #region Accessors
    public bool LanyardsUIIsShowing
	{
		get
		{
			// Visibility comes from the background's toggle, which changes only after the
			// coroutine's wait, so during an opening wait this still reads false.
			return FullScreenBackground.Toggle;
		}
	}

	public LanyardConfigurationTabName CurrentTab
	{
		get
		{
			return _currentConfigurationTab.TabName;
		}
		set
		{
			// Throws if no child tab has this name. OnNewTabSelected fires even when the same tab
			// is chosen again.
			_currentConfigurationTab = _configurationTabs[value];

			if (OnNewTabSelected != null)
			{
				OnNewTabSelected(value);
			}
		}
	}
	#endregion

	#region Private Methods
	private System.Collections.IEnumerator WaitAndOpenLanyard(bool state)
	{
		// Wait for camera to animate
		float waitTime = state ? CustomisationCurtain.TimeToAnimate : 0;

		yield return new WaitForSeconds(waitTime);

		// Set state
		SetLanyardState(state);
	}

	private void SetLanyardState(bool state)
	{
		FullScreenBackground.Toggle = state;
		LanyardPanelUI.Toggle = state;

		if(PlayerAPI.Instance != null)
		{
			UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(!state);
		}

		if (state)
		{
			SetTabLayout();
		}
	}

	private void SetTabLayout()
	{

		TabForMembersImage.gameObject.SetActive(!PlayerDataManager.Instance.IsMember);
		// Non-members see the tab panel at 0.15 alpha, with TabForMembersImage shown over it.
		TabPanelGridLayoutGroup.GetComponent<CanvasGroup>().alpha = PlayerDataManager.Instance.IsMember ? 1f : 0.15f;
		// Cell size
		float size = Mathf.FloorToInt(TabPanelGridLayoutGroup.GetComponent<RectTransform>().rect.width / 6);
		TabPanelGridLayoutGroup.cellSize = new Vector2(size, size);

		// Spacing and padding (edge spacing)
		int padding = Mathf.FloorToInt(size / 6);
		TabPanelGridLayoutGroup.padding.left = padding;
		TabPanelGridLayoutGroup.padding.right = padding;
		TabPanelGridLayoutGroup.spacing = new Vector2(padding, 5f);
	}

	private void CacheConfigurationTabs()
	{
		_configurationTabs = new Dictionary<LanyardConfigurationTabName, LanyardConfigTabUIElement>();

		LanyardConfigTabUIElement[] allConfigurationTabs = GetComponentsInChildren<LanyardConfigTabUIElement>();

		for (int index = 0; index < allConfigurationTabs.Length; index++)
		{
			// Dictionary.Add throws if two child tabs share a TabName.
			_configurationTabs.Add(allConfigurationTabs[index].TabName, allConfigurationTabs[index]);
		}
	}

	#endregion
}
