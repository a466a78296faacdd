/*
 * Shows one localised error line. SetText stores the key and optional format values and renders
 * them at once. A language-change subscription, made in Start and removed in OnDestroy, renders
 * the stored key again in the new language.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorMessagePanelUI : MonoBehaviour
{
    public Text Text;

    private string[] _values;
    private string _localizationKey = string.Empty;

    public bool Toggle
    {
        get { return gameObject.GetActive(); }
        set
        {
            gameObject.SetActive(value);
        }
    }

    private void Start()
    {
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    public void SetText(string localisationKey, string[] values = null)
    {
        _localizationKey = localisationKey;
        _values = values;
        LocaliseErrorMessage();
    }

    private void OnLanguageChanged()
    {
        // Before SetText has stored a non-empty key there is nothing to translate, so a language
        // change is ignored.
        if (_localizationKey != string.Empty)
        {
            LocaliseErrorMessage();
        }
    }

    private void LocaliseErrorMessage()
    {
        string translation = LocalisationManager.Instance.GetTermTranslation(_localizationKey);

        TORBENIADebug.LogFormat("[EmoteEMP-UI] {0}", translation);

        if (_values == null)
        {
            Text.text = translation;
        }
        else
        {
            // The values fill the translation's {0}, {1} placeholders in order, so the translated
            // template decides where each value appears.
            Text.text = string.Format(translation, _values);
        }
    }
}
