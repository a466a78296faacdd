/*
 * Language selection button. While enabled, it listens to the Button on its own object. A click
 * plays the selection sound and asks LocalisationManager to switch to the language set in the
 * Inspector. ShowHighlighter turns the image marking this language as chosen on or off.
 */
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Button))]
public class ChangeLanguageButton : MonoBehaviour
{
    public string language;
    public Image showSelectedImage;

    private Button _buttonComponent;
    private void Awake()
    {
        _buttonComponent = this.CheckComponentExists<Button>();
    }
    private void OnEnable()
    {
        _buttonComponent.onClick.AddListener(OnClick);
    }
    private void OnDisable()
    {
        _buttonComponent.onClick.RemoveListener(OnClick);
    }
    private void OnClick()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        // An empty language only logs a warning; the sound has already played by this point.
        if (string.IsNullOrEmpty(language))
        {
            TORBENIADebug.LogWarning(string.Format("ChangeLanguageButton.OnClick() - No language set on {0}", name));
        }
        LocalisationManager.Instance.SetLanguage(language);
    }

    public void ShowHighlighter(bool state)
    {
        showSelectedImage.enabled = state;
    }
}
