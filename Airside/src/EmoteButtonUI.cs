/*
 * Emote bar button. After the base click sound, it reads the emote UI's Toggle before hiding all
 * UI, sets player movement from that value, and toggles the emote UI when the value is false.
 */
using UnityEngine;

public class EmoteButtonUI : HUDBarButtonUI
{
    protected override void OnButtonClick()
    {
        base.OnButtonClick();

        bool newMovementState = UIManager.Instance.EmoteUIInstance.Toggle;

        UIManager.Instance.HideUI();

        PlayerAPI.Instance.PlayerMovement.ToggleMovement(newMovementState, true, true);

        if (!newMovementState) 
        { 
            UIManager.Instance.EmoteUIInstance.ToggleEmoteUI(); 
        }
    }
}
