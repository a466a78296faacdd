/*
 * A phrase button in the chat menu. Its Term is a localisation key held by a child Localise. A
 * click closes the chat panel, plays the selection sound and broadcasts the phrase through the
 * player.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Button))]
public class ChatMenuItemUI : MonoBehaviour
{
    private Localise _localise;
    private Button _buttonComponent;

    void Awake()
    {
        _localise = GetComponentInChildren<Localise>();
        if (_localise == null)
        {
            throw new Exception("Chat Menu Item requires a child object with a Localise component");
        }

        _buttonComponent = this.CheckComponentExists<Button>();
    }

    void OnEnable()
    {
        _buttonComponent.onClick.AddListener(OnClick);
    }

    void Update()
    {
        this.transform.localScale = Vector3.one;
    }

    void OnDisable()
    {
        _buttonComponent.onClick.RemoveListener(OnClick);
    }

    private void OnClick()
    {
        UIManager.Instance.ChatUIInstance.ShowChatUI(false);
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        // The key is translated only when the message is sent, so the broadcast carries the
        // translated text rather than the key.
        PlayerAPI.Instance.PlayerOHD.BroadcastChatMessage(LocalisationManager.Instance.GetTermTranslation(Term));
    }

    public String Term
    {
        get { return _localise.LocalisationTerm; }
        set 
        { 
            _localise.LocalisationTerm = value; 
        }
    }
}
