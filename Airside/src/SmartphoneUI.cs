/*
 * Runs the in-game smartphone panel: four tab toggles (lobby, friends, options, social games), a
 * close button and a friend-lanyard subpanel. Opening freezes player movement, plays the device
 * animation and equips a phone prop, remembering any item the prop displaced. Closing plays the
 * stop animation and either re-equips that item or removes the prop. Each tab callback shows its
 * own section and, when switched on, hides the feature-unavailable notice. Friends is the
 * exception: for unapproved accounts it shows the notice instead.
 */
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SmartphoneUI : MonoBehaviour
{
    private const string SMARTPHONE_PROP_ITEM = "Avatar_Props_Phone";

    public Button CloseButton;
    public Toggle LobbyToggle;
    public Toggle FriendsToggle;
    public Toggle OptionsToggle;
    public Toggle SocialGamesToggle;
    public ShardMenuUI ShardMenuUIInstance;
    public RectTransform LobbyRectTransform;
    public RectTransform FriendsRectTransform;
    public RectTransform SocialGamesRectTransform;
    public ToggleGroup SmartphoneOptionsToggleGroup;
    public RectTransform SmartPhoneParentRectTransform;
    public FriendLanyardPanelUI FriendLanyardPanelUIInstance;
    public FeatureUnavailableInSmartphone FeatureUnavailableInSmartphoneInstance;

    private OptionsUI _optionsUIInstance;
    /// <summary>
    /// Item displaced when the phone prop was equipped, received through EquipItem's out parameter.
    /// The close branch re-equips it when non-null and removes the prop otherwise.
    /// </summary>
    private ItemInstance _unequippedItemInstance;

    public bool IsShown { get; private set; }

    public void Awake()
    {
        _optionsUIInstance = GetComponent<OptionsUI>();
    }

    public void OnEnable()
    {
        CloseButton.onClick.AddListener(OnClickCloseButton);
        LobbyToggle.onValueChanged.AddListener(LobbyToggleCallback);
        FriendsToggle.onValueChanged.AddListener(FriendsToggleCallback);
        OptionsToggle.onValueChanged.AddListener(OptionsToggleCallback);
        SocialGamesToggle.onValueChanged.AddListener(SocialGamesToggleCallback);
        // Enabling also closes the friend-lanyard subpanel, so it never reappears from an earlier
        // session.
        HideUI();
    }

    public void OnDisable()
    {
        CloseButton.onClick.RemoveListener(OnClickCloseButton);
        LobbyToggle.onValueChanged.RemoveListener(LobbyToggleCallback);
        FriendsToggle.onValueChanged.RemoveListener(FriendsToggleCallback);
        OptionsToggle.onValueChanged.RemoveListener(OptionsToggleCallback);
        SocialGamesToggle.onValueChanged.RemoveListener(SocialGamesToggleCallback);
    }

    /// <summary>
    /// Public entry point. It records the requested state and stands the player up when opening,
    /// then passes the state to Show, which ignores a state the panel is already in.
    /// </summary>
    public void ShowSmartphone(bool state)
    {
        IsShown = state;
        if (IsShown && PlayerAPI.Instance != null)
        {
            PlayerAPI.Instance.PlayerChairHelperInstance.StandUp();
        }
        Show(IsShown);
    }

    public void ShowFriendLanyard(bool state)
    {
        FriendLanyardPanelUIInstance.gameObject.SetActive(state);
    }

    public void SetLinkButtonInteractivity(bool isInteractable)
    {
        // Both account-link buttons always share one interactable state.
        _optionsUIInstance.LinkGooglePlayAccountButton.interactable = isInteractable;
        _optionsUIInstance.LinkGameCentreAccountButton.interactable = isInteractable;
    }

    private void HideUI()
    {
        ShowFriendLanyard(false);
    }

    private void LobbyToggleCallback(bool state)
    {
        LobbyRectTransform.gameObject.SetActive(state);
        ShardMenuUIInstance.Show(state);
        if (state)
        {
            ShowFeatureUnavailable(false);
        }
    }

    private void FriendsToggleCallback(bool state)
    {
        // Any change to the Friends tab, on or off, first closes an open friend lanyard.
        ShowFriendLanyard(false);
        if (state)
        {
            // Unapproved accounts get the feature-unavailable notice in place of the friends list.
            if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == TORBENIA.Airside.CommonCode.ApprovalStatus.Approved)
            {                
                FriendsRectTransform.gameObject.SetActive(state);
            }
            else
            {
                ShowFeatureUnavailable(true);
            }
        }
        else
        {
            FriendsRectTransform.gameObject.SetActive(false);
        }
    }

    private void OptionsToggleCallback(bool state)
    {
        _optionsUIInstance.ShowOptions(state);
        if (state)
        {
            ShowFeatureUnavailable(false);
        }
    }

    private void SocialGamesToggleCallback(bool state)
    {
        SocialGamesRectTransform.gameObject.SetActive(state);
        if (state)
        {
            ShowFeatureUnavailable(false);
        }
    }

    private void OnClickCloseButton()
    {
        Show(false);
        UIManager.Instance.PlayerHUDUIInstance.ShowPlayerHUDUI(true);
    }

    private void Show(bool state)
    {
        // Returning early when the parent already matches stops repeated calls from re-equipping
        // the phone or replaying the animations.
        if (state == SmartPhoneParentRectTransform.gameObject.activeSelf)
        {
            return;
        }

        if (PlayerAPI.Instance != null)
        {
            // Movement is the inverse of the panel state: off while the phone is open, back on
            // when it closes.
            PlayerAPI.Instance.PlayerMovement.ToggleMovement(!state, true, true);
        }



        SmartPhoneParentRectTransform.gameObject.SetActive(state);

        if (state)
        {
            ShowFriendLanyard(false); //always close friend Lanyard first to update to latest state
            //Equip Phone
            if (PlayerAPI.Instance != null && PlayerDataManager.Instance != null)
            {
                PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.UseDevice);
                // The out argument stores whatever item the phone replaced, so the close branch
                // can put it back.
                PlayerDataManager.Instance.EquipItem(SMARTPHONE_PROP_ITEM, out _unequippedItemInstance);
            }

            // With no tab on, Friends becomes the default. Setting isOn raises its value-changed
            // listener, and the callback is then also called directly.
            if (!SmartphoneOptionsToggleGroup.AnyTogglesOn())
            {
                FriendsToggle.isOn = true;
                FriendsToggleCallback(FriendsToggle.isOn);
            }
            else
            {
                // Otherwise every callback is replayed with its toggle's current state, so the
                // sections match the tabs and Friends rechecks approval.
                LobbyToggleCallback(LobbyToggle.isOn);
                FriendsToggleCallback(FriendsToggle.isOn);
                OptionsToggleCallback(OptionsToggle.isOn);
                SocialGamesToggleCallback(SocialGamesToggle.isOn);
            }
        }
        else
        {
            if (PlayerAPI.Instance != null && PlayerDataManager.Instance != null)
            {
                PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.StopDevice);
                if (_unequippedItemInstance != null)
                {
                    TORBENIADebug.Log(string.Format("Smartphone - had a previous item - equippin {0}.", _unequippedItemInstance.ItemId));
                    // The same field is passed as out, so it is overwritten by whatever this swap
                    // displaced, then cleared on the next line.
                    PlayerDataManager.Instance.EquipItem(_unequippedItemInstance.ItemId, out _unequippedItemInstance);
                    _unequippedItemInstance = null;
                }
                else
                {
                    PlayerDataManager.Instance.UnequipItem(SMARTPHONE_PROP_ITEM);
                    TORBENIADebug.Log(string.Format("unequipping smartphone prop"));
                }               
            }
        }
    }

    private void ShowFeatureUnavailable(bool state)
    {
        Debug.LogWarning(string.Format("ShowFeatureUnavailable - {0}.", state));
        FeatureUnavailableInSmartphoneInstance.gameObject.SetActive(state);
        if (state)
        {
            // The cast truncates toward zero: 2.9 days gives 2 and 0.5 gives 0. Only exactly 1
            // takes the singular term, so 0 uses the plural term with 0 as its parameter.
            int daysToParentApprove = (int)PlayerDataManager.Instance.PlayerApprovalTimeLeft.TotalDays;
            if (daysToParentApprove == 1)
            {
                FeatureUnavailableInSmartphoneInstance.DaysLeftToApproveText.LocalisationTerm = "FeatureRequiresParentApprovalDayLeft";
            }
            else
            {
                FeatureUnavailableInSmartphoneInstance.DaysLeftToApproveText.Params = new object[] { daysToParentApprove };
                FeatureUnavailableInSmartphoneInstance.DaysLeftToApproveText.LocalisationTerm = "FeatureRequiresParentApprovalDaysLeft";
            }
        }
    }
}
/// <summary>
/// Serializable so that arrays or lists of item-id and sprite pairs can be edited in the Inspector.
/// </summary>
[System.Serializable]
public class SpriteData
{
    public string ItemId;
    public Sprite Sprite;
}
