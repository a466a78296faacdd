/*
 * Controls the combined emote and consumable menu. Opening it stands the player up, shows both
 * panels (building them on first use) and resets both scroll views to the start; closing hides all
 * three objects. Next and previous move both panels together by the smaller of their two steps,
 * starting from the emote panel's position and clamped to 0–1. ShowErrorUI and
 * ShowErrorCantDoThatRightNow show warnings for failed item clicks, each with one OK button that
 * hides the warning.
 */
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class EmoteUI : MonoBehaviour
{
    public Button NextButton;
    public Button PreviousButton;
    public EmotePanelUI EmotePanelUI;
    public ScrollRect EmoteScrollRect;
    public ScrollRect ConsumableScrollRect;
    public ConsumablePanelUI ConsumablePanelUI;
    public GameObject EmoteAndConsumablePanelUI;

    /// <summary>
    /// Shared OK button for every warning from this menu; clicking it hides the current warning.
    /// </summary>
    private static readonly WarningScreensUI.WarningScreenButtonInfo OkButtoninfo = new WarningScreensUI.WarningScreenButtonInfo
    {
        Key = WarningScreensUI.WarningButtonKeys.Ok,
        OnClick = () =>
        {
            UIManager.Instance.WarningScreensInstance.HideWarning();
        }
    };

    private float ScrollStep
    {
        get
        {
            // The smaller step is used so the panel with more hidden items moves one button per
            // click: steps of 0.25 and 0.5 give 0.25.
            return Mathf.Min(EmotePanelUI.ScrollStep, ConsumablePanelUI.ScrollStep);
        }
    }

    private void Awake()
    {
        this.CheckReferenceSet(EmotePanelUI);
        this.CheckReferenceSet(ConsumablePanelUI);
    }

    public void IncrementStep()
    {
        // Only the emote panel's position is read, because Step always gives both panels the same
        // value.
        float newPosition = EmotePanelUI.ScrollRect.horizontalNormalizedPosition + ScrollStep;
        if (newPosition > 1f)
        {
            // Clamped, because the normalized position cannot go past the right edge of 1.
            newPosition = 1f;
        }

        Step(newPosition);
    }

    public void DecrementStep()
    {
        float newPosition = EmotePanelUI.ScrollRect.horizontalNormalizedPosition - ScrollStep;
        if (newPosition < 0f)
        {
            newPosition = 0f;
        }

        Step(newPosition);
    }

    public void ToggleEmoteUI()
    {
        Toggle = !Toggle;
    }

    public void ShowEmoteUI(bool turnOn)
    {
        Toggle = turnOn;
    }

    public bool Toggle
    {
        get { return EmoteAndConsumablePanelUI.GetActive(); }
        set
        {
            if (value)
            {
                // Without a PlayerAPI instance the menu opens without the stand-up step.
                if (PlayerAPI.Instance != null)
                {
                    //if we are sitting, get up first, then turn on ui
                    PlayerAPI.Instance.PlayerChairHelperInstance.StandUp();
                }

            
				// The consumable panel refreshes its inventory list inside its own Toggle, before
				// the outer container becomes active.
				EmotePanelUI.Toggle = true;
                ConsumablePanelUI.Toggle = true;
				EmoteAndConsumablePanelUI.SetActive(true);
				// Each time the menu opens, both rows start at the left edge.
				Step(0f);
			}
			else
			{
				EmotePanelUI.Toggle = false;
                ConsumablePanelUI.Toggle = false;
                EmoteAndConsumablePanelUI.SetActive(false);
			}
        }
    }

    public void ShowErrorUI(string itemId)
    {
        //did we find a catalog id, if so we don't have the emote or consumable unlocked yet, otherwise
        //it means the resource was disabled or the name was wrong.
        var catalogItem = VersionManager.Instance.CachedCatalogData.Find(p => p.ItemId == itemId);

        // An id with no catalog entry is treated as an emote. The warning's parameters are the
        // localised emote id, costume set name and store name.
        if (catalogItem == null)
        {
            //emotes
            var resourcePath = EmoteHelper.GetResourcePath(itemId);
            var emote = Resources.Load<EmoteItem>(resourcePath);
            var messageInfo = new WarningScreensUI.WarningScreenMessageInfo()
            {
                Key = WarningScreensUI.WarningMessageKeys.LockedEmote,
                Params = new object[] { LocalisationManager.Instance.GetTermTranslation(emote.itemId), LocalisationManager.Instance.GetTermTranslation(emote.CostumeSetName), LocalisationManager.Instance.GetTermTranslation(emote.StoreName) }
            };
            // The second message key is None, so the warning carries only the locked-emote line.
            var buttonsInfo = new WarningScreensUI.WarningScreenMessageInfo
            {
                Key = WarningScreensUI.WarningMessageKeys.None
            };

            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.EmoteFailed, messageInfo, buttonsInfo, OkButtoninfo);
        }
        else
        {
            //consumables
            var resourcePath = ConsumableHelper.GetResourcePath(itemId);
            // A consumable warning takes a single parameter, the localised item id.
            var consumable = Resources.Load<ConsumableItem>(resourcePath);
            var messageInfo = new WarningScreensUI.WarningScreenMessageInfo()
            {
                Key = WarningScreensUI.WarningMessageKeys.LockedConsumable,
                Params = new object[] { LocalisationManager.Instance.GetTermTranslation(consumable.itemId) }
            };
            var buttonsInfo = new WarningScreensUI.WarningScreenMessageInfo
            {
                Key = WarningScreensUI.WarningMessageKeys.None
            };

            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConsumableFailed, messageInfo, buttonsInfo, OkButtoninfo);
        }
    }

    public void ShowErrorCantDoThatRightNow()
    {
        // This warning has no item-specific parameters, so every refused spawn shows the same
        // message.
        UIManager.Instance.WarningScreensInstance.ShowWarning
        (
            WarningScreensUI.WarningTitles.EmoteFailed,
            WarningScreensUI.WarningMessageKeys.CantDoThatRightNow,
            WarningScreensUI.WarningMessageKeys.None,
            OkButtoninfo
        );
    }

    private void Step(float newPosition)
    {
        // Both panels get the same normalized position so their rows stay aligned.
        EmotePanelUI.SetScrollPosition(newPosition);
        ConsumablePanelUI.SetScrollPosition(newPosition);
    }
}
