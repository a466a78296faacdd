using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the localised credits line with CreditNames as its format arguments.
/// </summary>
[RequireComponent(typeof(Text))]
public class CreditsText : MonoBehaviour
{
    private Text _creditsText;
    public string[] CreditNames;

    private void Awake()
    {
        this.CheckComponentExists(ref _creditsText);
    }

    private void Start()
    {
        // Get notified when the language is changed.
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
        OnLanguageChanged();
    }

    private void OnDestroy()
    {
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
        LocaliseCreditsText();
    }

    private void LocaliseCreditsText()
    {
        _creditsText.text = string.Format(LocalisationManager.Instance.GetTermTranslation("CreditsText"), CreditNames);
    }
}
