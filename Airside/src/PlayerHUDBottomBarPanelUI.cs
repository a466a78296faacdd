/*
 * Holds the five bottom-bar buttons, found among its children during Awake. Callers can set or
 * query each button's interactable flag by enum value. Awake also starts a repeating call that
 * writes the local time into the smartphone icon's clock text.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using TORBENIA.UnityExtensions;

public class PlayerHUDBottomBarPanelUI : MonoBehaviour
{
    public Text ClockOnSmartphoneIconText;
    public enum PlayerHUDBottomBarElement
    {
        Smartphone, 
        Chat, 
        Emotes, 
        Map, 
        Lanyard
    }

    public MapButtonUI MapButton { get; private set; }
    public ChatButtonUI ChatButton { get; private set; }
    public EmoteButtonUI EmotesButton { get; private set; }
    public LanyardButtonUI LanyardButton { get; private set; }
    public SmartphoneButtonUI SmartphoneButton { get; private set; }

    private void Awake()
    {
        SmartphoneButton = this.CheckChildComponentExists<SmartphoneButtonUI>();
        ChatButton = this.CheckChildComponentExists<ChatButtonUI>();
        EmotesButton = this.CheckChildComponentExists<EmoteButtonUI>();
        MapButton = this.CheckChildComponentExists<MapButtonUI>();
        LanyardButton = this.CheckChildComponentExists<LanyardButtonUI>();

        // InvokeRepeating finds the method by its string name, so renaming UpdateSmartphoneTime
        // stops the clock. The 0 delay fills the text immediately, and the 60 refreshes it every
        // minute after that.
        InvokeRepeating("UpdateSmartphoneTime", 0, 60);    
    }
    public void ToggleElementInteraction(PlayerHUDBottomBarElement element, bool toggle)
    {
        switch (element)
        {
            case PlayerHUDBottomBarElement.Smartphone:
                SmartphoneButton.Button.interactable = toggle;
                break;
            case PlayerHUDBottomBarElement.Chat:
                ChatButton.Button.interactable = toggle;
                break;
            case PlayerHUDBottomBarElement.Emotes:
                EmotesButton.Button.interactable = toggle;
                break;
            case PlayerHUDBottomBarElement.Lanyard:
                LanyardButton.Button.interactable = toggle;
                break;
            case PlayerHUDBottomBarElement.Map:
                MapButton.Button.interactable = toggle;
                break;
            // Reached only by a value outside the declared members, such as an integer cast to the
            // enum.
            default:
                TORBENIADebug.LogError(string.Format("PlayerHUDButtomBarPanelUI.ToggleElementInteraction - Element '{0}' not being handled", element));
                break;
        }
    }
    /// <summary>
    /// Only Chat, Lanyard and Map are answered here. Any other element, including Smartphone and
    /// Emotes, logs an error and reports false.
    /// </summary>
    public bool IsElementInteractive(PlayerHUDBottomBarElement element)
    {
        switch (element)
        {
            case PlayerHUDBottomBarElement.Chat:
                return ChatButton.Button.interactable;
            case PlayerHUDBottomBarElement.Lanyard:
                return LanyardButton.Button.interactable;
            case PlayerHUDBottomBarElement.Map:
                return MapButton.Button.interactable;
            default:
                TORBENIADebug.LogError(string.Format("PlayerHUDButtomBarPanelUI.IsElementInteractive - Element '{0}' not being handled", element));
                return false;
        }
    }

	private void UpdateSmartphoneTime()
    {
		// "h:mm" gives a 12-hour time with no leading zero or AM/PM marker, so 14:05 shows as
		// 2:05.
		string timeToShow = DateTime.Now.ToString("h:mm");

		ClockOnSmartphoneIconText.text = timeToShow;
	}
}
