/*
 * Wraps an I2 Localization LanguageSource. Awake points the source at the Google sheet from
 * GameSettings and starts the import. When the source reports it has loaded, the language is
 * chosen in this order: the one saved in PlayerPrefs, then the device's system language, then the
 * first language in the source. Translations are read from the current language's column of each
 * term. Once player data arrives, the chat-phrase terms of the chat packs the player owns are
 * grouped into Categories and Initialized is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using TORBENIA.UnityExtensions;

/// <summary>
/// Manages all translations used in the game.
/// </summary>
public class LocalisationManager : MonoBehaviour 
{
    /// <summary>
    /// Chat terms split on '_' into prefix, pack, category and phrase, which makes four parts.
    /// </summary>
    private const int LOCALISATION_TERM_COMPONENTS = 4;
    private const int LOCALISATION_TERM_CHATPACK_INDEX = 1;
    private const int LOCALISATION_TERM_CATEGORY_INDEX = 2;
    private const string LOCALISATION_TERM_PREFIX = "PhraseChat";
    private const string LOCALISATION_CHATPACK_ITEMCLASS = "ChatPack";

    private const string LOCALISATION_LANGUAGE_PLAYER_PREF = "I2 Language";

	/// <summary>
	/// Raised only when CurrentLanguage actually changes to a language the source has.
	/// </summary>
	public event System.Action OnLanguageChanged;

    public LanguageSource languageSource;

    private string _currentLanguage;
    private static LocalisationManager _instance;
	
	#region Properties

	/// <summary>
	/// Maps a category name to the full term names of the owned chat phrases in it.
	/// </summary>
	public Dictionary<string, List<string>> Categories { get; private set; }
    /// <summary>
    /// Set only after chat categories are built from player data, not when the language finishes
    /// loading.
    /// </summary>
    public bool Initialized { get; private set; }

	public static LocalisationManager Instance
	{
		get { return _instance; }
	}

	public string CurrentLanguage
	{
		get { return _currentLanguage; }
		set 
		{
			// Assigning the current language again is a no-op and does not raise
			// OnLanguageChanged.
			if(_currentLanguage.CompareTo(value) == 0) return;

			if(HasLanguage(value))
			{
				_currentLanguage = value;
				// Persisted under this key so that LoadLanguage picks it first on the next launch.
				PlayerPrefs.SetString(LOCALISATION_LANGUAGE_PLAYER_PREF, value);
				if(OnLanguageChanged != null) OnLanguageChanged();
			}
			else
			{
				TORBENIADebug.LogWarning("Localisation Manager cannot find requested language");
			} 
		}
	}

	#endregion // Properties

	#region MonoBehaviour Methods

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake () 
	{
		_instance = this;
        Initialized = false;
		_currentLanguage = string.Empty;

		MonobehaviourHelpers.CheckReferenceSet(this, languageSource);
		Categories = new Dictionary<string, List<string>>();
		// The handler is subscribed before the import starts, so the loaded event is not missed.
		languageSource.Event_OnSourceLoaded += OnSourceLoaded;
		languageSource.Google_SpreadsheetKey = GameSettings.LOCALISATION_SHEET_KEY;
		languageSource.Google_SpreadsheetName = GameSettings.LOCALISATION_SHEET_NAME;
		languageSource.Import_Google(true);
	}

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        PlayerDataManager.Instance.OnGetUserDataObtained += OnGetUserDataObtained;
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
    {
        PlayerDataManager.Instance.OnGetUserDataObtained -= OnGetUserDataObtained;
    }

	#endregion // MonoBehaviour Methods

	#region Public Methods

	/// <summary>
	/// Gets the term translation.
	/// </summary>
	/// <returns>The term translation.</returns>
	/// <param name="term">Term.</param>
	public string GetTermTranslation(string term)
	{
		string translation;
		if(TryGetTermTranslation(term, out translation)) return translation;
		// A missing term or language gives an empty string, not the term key.
		return string.Empty;
	}

	/// <summary>
	/// Sets the language.
	/// </summary>
	/// <param name="languageName">Language name.</param>
	public void SetLanguage(string languageName)
	{
		int index = languageSource.GetLanguageIndex(languageName, true);
		if(index < 0)
		{
			TORBENIADebug.LogWarning(string.Format("Localisation Manager cannot find language '{0}', language change ignored", languageName));
			return;
		}

		LanguageData language = languageSource.mLanguages[index];
		// Assigns the source's own Name for the language rather than languageName, so
		// CurrentLanguage holds the name as the source spells it.
		CurrentLanguage = language.Name;
	}

	#endregion // Public Methods

	#region Private Methods

	/// <summary>
	/// Raises the source loaded event.
	/// </summary>
	/// <param name="languageSource">Language source.</param>
	private void OnSourceLoaded(LanguageSource languageSource)
	{
		// The parameter hides the field of the same name; this unsubscribes from the source that
		// raised the event, so later reloads do not call LoadLanguage again.
		languageSource.Event_OnSourceLoaded -= OnSourceLoaded;
		LoadLanguage();
	}

    /// <summary>
    /// Updates the chat categories.
    /// </summary>
    private void UpdateChatCategories()
	{
        // Cleared and rebuilt on each call, so packs the player no longer owns drop out.
        Categories.Clear();

        List<string> owningPacks = new List<string>();
        foreach (PlayFab.ClientModels.ItemInstance item in PlayerDataManager.Instance.ChatPackInventoryItems)
        {
            // Replace strips every "ChatPack" in the item ID, so "ChatPackGreetings" becomes the
            // pack name "Greetings".
            owningPacks.Add(item.ItemId.Replace(LOCALISATION_CHATPACK_ITEMCLASS, string.Empty));
        }

        foreach (TermData term in languageSource.mTerms)
        {
            if (!term.Term.StartsWith(LOCALISATION_TERM_PREFIX))
            {
                continue;
            }

            // "PhraseChat_Greetings_Hello_Hi" gives four parts, with pack "Greetings" at index 1
            // and category "Hello" at index 2.
            string[] comps = term.Term.Split('_');
            if (comps.Length != LOCALISATION_TERM_COMPONENTS)
            {
                TORBENIADebug.LogWarning(string.Format("Localisation term '{0}' requires the '{1}' prefix and must have 3 other elements in the following order: chat pack name, category name and chat term name.", term.Term, LOCALISATION_TERM_PREFIX));
                continue;
            }

            string pack = comps[LOCALISATION_TERM_CHATPACK_INDEX];
            string category = comps[LOCALISATION_TERM_CATEGORY_INDEX];
            if (!owningPacks.Contains(pack))
            {
                continue;
            }

            if (!Categories.ContainsKey(category))
            {
                Categories.Add(category, new List<string>());
            }

            // Terms with the same category name from different packs go into one shared list.
            Categories[category].Add(term.Term);
        }
	}

    /// <summary>
    /// Loads the language saved in player preferences, otherwise uses the system language.
    /// </summary>
    private void LoadLanguage()
	{

		string savedPlayerPrefLanguage = PlayerPrefs.GetString(LOCALISATION_LANGUAGE_PLAYER_PREF, string.Empty);
		// The SystemLanguage enum name, such as "English", must match a language name in the
		// source to be chosen.
		string systemLanguage = Application.systemLanguage.ToString();

		if (HasLanguage(savedPlayerPrefLanguage))
		{
			CurrentLanguage = savedPlayerPrefLanguage;
			return;
		}
		
		if (HasLanguage(systemLanguage))
		{
			CurrentLanguage = systemLanguage;
			return;
		}

        if (languageSource.mLanguages.Count > 0)
        {
            TORBENIADebug.LogWarning("Localisation Manager could not find saved or system language, using first language source language.");
            // The last fallback takes the source's first language.
            CurrentLanguage = languageSource.mLanguages[0].Name;
        }
        else
        {
            TORBENIADebug.LogError("Localisation Manager could not load language!");
        }
	}

	/// <summary>
	/// Determines whether this instance has language the specified language.
	/// </summary>
	/// <returns><c>true</c> if this instance has language the specified language; otherwise, <c>false</c>.</returns>
	/// <param name="language">Language.</param>
	private bool HasLanguage(string language)
	{
		return languageSource.GetLanguageIndex(language, true) >= 0;
	}

	/// <summary>
	/// Tries the get term translation.
	/// </summary>
	/// <returns><c>true</c>, if get term translation was tryed, <c>false</c> otherwise.</returns>
	/// <param name="term">Term.</param>
	/// <param name="translation">Translation.</param>
	private bool TryGetTermTranslation(string term, out string translation)
	{
		translation = string.Empty;
		if(string.IsNullOrEmpty(term)) return false;
		
		// The index is looked up again on each call so that it follows language changes.
		int languageIndex = languageSource.GetLanguageIndex(CurrentLanguage, true);
		if(languageIndex >= 0)
		{
			TermData data = languageSource.GetTermData(term, false);
			if(data != null)
			{
				// A term's Languages array is indexed by language position, so this picks the
				// current language's text.
				translation = data.Languages[languageIndex];
				return true;
			}
		}

		TORBENIADebug.Log(string.Format("Localisation Manager could not find translation for required term '{0}'", term));
		return false;
	}

    /// <summary>
    /// Raises the get user data obtained event.
    /// </summary>
    private void OnGetUserDataObtained()
    {
        // Runs on each user-data event, so the categories follow the latest chat pack inventory.
        UpdateChatCategories();
        Initialized = true;
    }
	#endregion // Private Methods
}
