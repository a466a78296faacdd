/*
 * Shows a localised "player since" line with the date formatted as yyyy-MM-dd. Update polls
 * PlayerDataManager every frame until its PlayerSince is non-null, formats the text once, then
 * stops polling. Language changes re-run the formatting with the new translation.
 */
using UnityEngine;
using UnityEngine.UI;

using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Localise))]
public class PlayerSinceElementUI : MonoBehaviour
{
    private Text _text;
    private bool _initialized;

    private System.DateTime? _playerSince;
    private void Awake()
    {
        _text = this.CheckComponentExists<Text>();
        _initialized = false;
        _playerSince = null;
    }
    private void Start()
    {
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;        
    }
    private void OnDestroy()
    {
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void Update()
    {
        if (_initialized) { return; }

        ObtainPlayerSince();
    }
    private void ObtainPlayerSince()
    {       
        _playerSince = PlayerDataManager.Instance.PlayerSince;
        if (_playerSince != null)
        {
            LocalisePlayerSince();
            _initialized = true;
        }
    }
    private void OnLanguageChanged()
    {
        LocalisePlayerSince();
    }
    private void LocalisePlayerSince()
    {
        string whenPlayerSince = LocalisationManager.Instance.GetTermTranslation("PlayerSince");
        // The translated term is used as a format string whose {0} receives the date. A language
        // change that arrives before the date is known leaves the text untouched.
        if (_playerSince != null) { _text.text = string.Format(whenPlayerSince, _playerSince.Value.ToString("yyyy-MM-dd")); }
    }
}
