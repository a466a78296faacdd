/*
 * Drives the options panel: three volume sliders saved in PlayerPrefs and applied to the audio
 * mixer, a local-notification toggle, language highlighting, the parent email line, an
 * auto-scrolling credits panel, account-link buttons for guests, and buttons that open the math
 * gate for policy pages. RefreshData runs at Start and on every ShowOptions(true). It seeds
 * missing volume prefs to the slider maximums, then reapplies the stored values through the
 * sliders. Language changes re-localise the email line and re-highlight the language buttons
 * through a subscription that OnDestroy removes.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using TORBENIA.Airside.CommonCode;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class OptionsUI : MonoBehaviour
{
    private const string PLAYERPREFS_SFX = "SFXVolume";
    private const string PLAYERPREFS_MUSIC = "MusicVolume";
    private const string PLAYERPREFS_VOICEOVER = "VOVolume";
    
    public Slider MusicSlider;
    public Text ParentEmailText;
    public Slider VoiceOverSlider;
    public GameObject CreditsPanel;
    /// <summary>
    /// Amount of the normalised scroll range the credits move down per frame.
    /// </summary>
    public float CreditsAutoScrollSpeed = 0.005f;
    public Slider SoundEffectSlider;
    public Toggle NotificationToggle;
    public ScrollRect CreditsScrollRect;
    public Button LinkGameCentreAccountButton;
    public Button LinkGooglePlayAccountButton;
	public RectTransform OptionsRectTransform;

    /// <summary>
    /// Found on the same GameObject in Awake.
    /// </summary>
    public LinkAccount LinkAccountInstance { get; private set; }

	private ChangeLanguageButton[] _languageButtons;

	private void Awake()
	{
		this.CheckReferenceSet(MusicSlider);
        this.CheckReferenceSet(SoundEffectSlider);
	    this.CheckReferenceSet(VoiceOverSlider);
	    this.CheckReferenceSet(ParentEmailText);
        this.CheckReferenceSet(CreditsPanel);
        
        LinkAccountInstance = this.CheckComponentExists<LinkAccount>();
    }

    // Use this for initialization
    void Start ()
    {
		// Get notified when the language is changed.
		LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
		RefreshData();
	}

    private void Update()
    {
        // Auto-scroll runs only while the credits are open and no finger touches the screen, so
        // dragging pauses it.
        if (CreditsPanel.gameObject.activeSelf && Input.touchCount == 0)
        {
            // Lerp with t = 1 returns its second value, so each frame the position drops by
            // CreditsAutoScrollSpeed, clamped at 0 (bottom); for example 0.5 becomes 0.495 at the
            // default speed.
            CreditsScrollRect.verticalNormalizedPosition = Mathf.Lerp(CreditsScrollRect.verticalNormalizedPosition, 
                Mathf.Clamp01(CreditsScrollRect.verticalNormalizedPosition - this.CreditsAutoScrollSpeed), 1.0f);
        }
    }

    private void OnDestroy()
	{
		LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
	}

	public void ShowOptions(bool state)
	{
        OptionsRectTransform.gameObject.SetActive(state);

        if (state)
		{
			RefreshData();

			// Reapplies the manager's own value so the toggle matches the stored setting each time
			// the panel opens.
			ToggleNotifications(TORBENIASingleton<LocalNotificationManager>.Instance.LocalNotificationsEnabled);
            CreditsPanel.SetActive (false);

            // The Game Center button shows only for guests on the iPhone player, and the Google
            // Play button only for guests on Android; otherwise each is hidden and
            // non-interactive.
            var showLinkAccountButton = ApplicationManager.Instance.IsLoggedInAsGuest && Application.platform == RuntimePlatform.IPhonePlayer;
            LinkGameCentreAccountButton.gameObject.SetActive(showLinkAccountButton);
            LinkGameCentreAccountButton.interactable = showLinkAccountButton;

            showLinkAccountButton = ApplicationManager.Instance.IsLoggedInAsGuest && Application.platform == RuntimePlatform.Android;
            LinkGooglePlayAccountButton.gameObject.SetActive(showLinkAccountButton);
            LinkGooglePlayAccountButton.interactable = showLinkAccountButton;

            TORBENIADebug.Log(string.Format("OptionsUI.ShowOptionsUI() - Guest? {0}. Platform: {1}.", 
                ApplicationManager.Instance.IsLoggedInAsGuest, Application.platform));
		}
	}

    public void ToggleNotifications(bool state)
    {
        NotificationToggle.isOn = state;
        TORBENIASingleton<LocalNotificationManager>.Instance.LocalNotificationsEnabled = state;
    }

    public void ShowPrivacyPracticesMathGate()
    {
		MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.PrivacyPolicies);
    }

    public void ShowParentViewMathGate()
    {
		MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.ParentView);
    }

    public void ShowCoppaMathGate()
    {
		MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.Coppa);
    }

    public void ShowTermsOfUseMathGate()
    {
		MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.TermsOfUse);
    }

    #region VOLUME CALLBACKS

    public void UpdateMusicValues()
	{
		// At or below the slider minimum the mixer receives -80 instead of the slider value;
		// otherwise the raw slider value is sent, so the slider range has to be in the mixer
		// parameter's units.
		AudioManager.Instance.AudioMixerInstance.SetFloat("musicVolume", MusicSlider.value <= MusicSlider.minValue ? -80 : MusicSlider.value);
		// The raw slider value is saved, not the -80 sent to the mixer.
		PlayerPrefs.SetFloat(PLAYERPREFS_MUSIC, MusicSlider.value);
	}

	
	public void UpdateSFXValues()
	{
        AudioManager.Instance.AudioMixerInstance.SetFloat("sfxVolume", SoundEffectSlider.value <= SoundEffectSlider.minValue ? -80 : SoundEffectSlider.value);
        PlayerPrefs.SetFloat(PLAYERPREFS_SFX, SoundEffectSlider.value);
    }

	
	public void UpdateVoiceOverValues()
	{
		AudioManager.Instance.AudioMixerInstance.SetFloat("voVolume", VoiceOverSlider.value <= VoiceOverSlider.minValue ? -80 : VoiceOverSlider.value);
        PlayerPrefs.SetFloat(PLAYERPREFS_VOICEOVER, VoiceOverSlider.value);
    }

    public void ShowCredits()
    {
        CreditsPanel.SetActive(true);
        CreditsScrollRect.verticalNormalizedPosition = 1;
    }

    public void LinkToGameCenterAccount()
    {
    }

    public void LinkToGooglePlayAccount()
    {
        TORBENIADebug.Log("Options.LinkToGooglePlayAccount - Linking to GPG account...");
        LinkAccountInstance.LinkGoogleAccount();
		// Disabled so linking is not started twice; the next ShowOptions(true) makes it
		// interactive again for Android guests.
		LinkGooglePlayAccountButton.interactable = false;
    }
    #endregion


    #region VALUE BUTTON CALLBACKS

    public void MuteMusic()
	{
		// Muting moves the slider to its minimum, which UpdateMusicValues maps to -80 and saves as
		// the minimum.
		UpdateMusicVolume(MusicSlider.minValue);
	}


    public void MuteSoundEffects()
	{
		UpdateSoundEffectsVolume(SoundEffectSlider.minValue);
	}


	public void MuteVoiceOver()
	{
		UpdateVoiceOverVolume(VoiceOverSlider.minValue);
	}
	#endregion

	private void OnLanguageChanged()
	{
		LocaliseParentEmailText();
		HighlightCurrentLanguage();
	}
	private void LocaliseParentEmailText()
	{
		// The ParentsEmail translation is used as a format string with the parent email as
		// argument {0}.
		ParentEmailText.text = string.Format(LocalisationManager.Instance.GetTermTranslation("ParentsEmail"), PlayerDataManager.Instance.ParentEmail);
	}

	private void HighlightCurrentLanguage()
	{
		// Re-queried on each call, including inactive children, so buttons added later are
		// highlighted too.
		_languageButtons = this.GetComponentsInChildren<ChangeLanguageButton>(true);
		var currentLanguage = LocalisationManager.Instance.CurrentLanguage;
		foreach (var langButton in _languageButtons)
		{
			langButton.ShowHighlighter(langButton.language == currentLanguage);
		}
	}
    private void RefreshData()
    {
        //Check's for preference key | If not present then the sound volume will be set to maximum.
        if (!PlayerPrefs.HasKey(PLAYERPREFS_MUSIC))
        {
            PlayerPrefs.SetFloat(PLAYERPREFS_MUSIC, MusicSlider.maxValue);
            PlayerPrefs.SetFloat(PLAYERPREFS_SFX, SoundEffectSlider.maxValue);
            PlayerPrefs.SetFloat(PLAYERPREFS_VOICEOVER, VoiceOverSlider.maxValue);
        }

        LocaliseParentEmailText();
        HighlightCurrentLanguage();

		// Each value goes through the slider and then Update*Values, which applies it to the mixer
		// and writes it back to PlayerPrefs.
		UpdateMusicVolume(PlayerPrefs.GetFloat(PLAYERPREFS_MUSIC));
        UpdateSoundEffectsVolume(PlayerPrefs.GetFloat(PLAYERPREFS_SFX));
        UpdateVoiceOverVolume(PlayerPrefs.GetFloat(PLAYERPREFS_VOICEOVER));
    }

    private void UpdateMusicVolume(float value)
    {
        // Update*Values is called directly, so the mixer and prefs update whether or not the
        // slider raises a change event.
        MusicSlider.value = value;
        UpdateMusicValues();
    }

    private void UpdateSoundEffectsVolume(float value)
    {
        SoundEffectSlider.value = value;
        UpdateSFXValues();
    }

    private void UpdateVoiceOverVolume(float value)
    {
		VoiceOverSlider.value = value;
		UpdateVoiceOverValues();
    }
}
