/*
 * Runs the login screen: it picks which guest, Google Play and Game Center buttons appear, keeps
 * the auto-login choice in PlayerPrefs across launches, and fades the screen in after a short
 * delay. Awake restores the saved auto-login and guest flags before Start reads them to decide the
 * button layout. Other code reports login progress through SetConnectionText, which shows a
 * localisation term taken from the chosen LoginConnectionText value after an optional delay.
 */
using System.Collections;
using System.ComponentModel;
using TORBENIA.GeneralExtensions;
using UnityEngine;
using UnityEngine.UI;

public class LoginUI : MonoBehaviour
{
    /// <summary>
    /// Each value's Description attribute holds the localisation term that UpdateConnectionText
    /// shows; None maps to an empty term.
    /// </summary>
    public enum LoginConnectionText
    {
        [Description("")]
        None,
        [Description("LoginConnectionTextPressLoginToStartPlaying")]
        PressLoginToStartPlaying,
        [Description("LoginConnectionTextConnectingToGameDataService")]
        ConnectingToGameDataService,
        [Description("LoginConnectionTextCheckingGameData")]
        CheckingGameData,
        [Description("LoginConnectionTextConnectingToGameService")]
        ConnectingToGameService,
        [Description("LoginConnectionTextCreatingANewCharacter")]
        CreatingANewCharacter,
        [Description("LoginConnectionTextGettingUserData")]
        GettingUserData,
        [Description("LoginConnectionTextObtainingFriends")]
        ObtainingFriends,
        [Description("LoginConnectionTextConnectingToGooglePlay")]
        ConnectingToGooglePlay,
        [Description("LoginConnectionTextDisconnectedFromGooglePlay")]
        DisconnectedFromGooglePlay,
        [Description("LoginConnectionTextConnectingToGameCenter")]
        ConnectingToGameCenter,
    }

    public Localise ConnectionStateText;
    public Button GameCenterLoginButton;
    public Button GooglePlusLoginButton;
    public Button GuestLoginButton;
    public Button GuestRegisterButton;
    public Toggle AutoLoginToggleButton;
    public GameObject ConnectWithPlayFabUi;
    public CanvasGroup CanvasGroupToFade;
    
    private const float TIME_TO_FADE_IN = 2f; // seconds
    private const float DELAY_BEFORE_STARTING_FADE_IN = 3f; // seconds
    private bool _autoLogin;
    private float _elapsedTimeToFade;

    /// <summary>
    /// Setting the flag also saves it to PlayerPrefs as the text of the bool, which Awake converts
    /// back with Convert.ToBoolean on the next launch.
    /// </summary>
    public bool AutoLogin
    {
        get { return _autoLogin; }
        set
        {
            _autoLogin = value;
            PlayerPrefs.SetString("AUTO_LOGIN_FLAG", value.ToString());
        }
    }

    private void Awake()
    {
        // Auto-login flag
        if (PlayerPrefs.HasKey("AUTO_LOGIN_FLAG"))
        {
            // Sets both the field and the toggle; the toggle's change listener is only added in
            // OnEnable, which runs after Awake.
            AutoLoginToggleButton.isOn = (AutoLogin = System.Convert.ToBoolean(PlayerPrefs.GetString("AUTO_LOGIN_FLAG")));
            TORBENIADebug.Log(string.Format("LoginUI - Found auto login flag in memory at state: {0}", AutoLogin));
        }

        // Is logged with guest is flag in playerprefs (retained between reloads)
        if (PlayerPrefs.HasKey("IsLoggedWithGuestAccount"))
        {
            bool isLoggedInAsGuest = System.Convert.ToBoolean(PlayerPrefs.GetString("IsLoggedWithGuestAccount"));
            ApplicationManager.Instance.IsLoggedInAsGuest = isLoggedInAsGuest;
        }
    }

    /// <summary>
    /// A saved guest session shows only continue-as-guest; a new player without auto-login gets
    /// register-as-guest; auto-login without a guest session hides both guest buttons.
    /// </summary>
    private void Start()
    {
        bool isLoggedInAsGuest = ApplicationManager.Instance.IsLoggedInAsGuest;

        if (!isLoggedInAsGuest 
            && !AutoLogin)
        {
            TORBENIADebug.Log("LoginUI.Start() - Show register as guest button");
            ShowRegisterAsGuestButton(true);
        }
        else if (isLoggedInAsGuest)
        {
            TORBENIADebug.Log("LoginUI.Start() - Show continue Login as guest button");
            ShowContinueAsGuestButton(true);
            ShowRegisterAsGuestButton(false);
        }
        else
        {
            TORBENIADebug.Log("LoginUI.Start() - Hide guest buttons");
            ShowContinueAsGuestButton(false);
            ShowRegisterAsGuestButton(false);
        }

        // Hides every connection button first, then re-shows the toggle and only the platform
        // button that fits the device, and none for guests.
        ShowConnectionButtons(false);
        ShowAutoLoginToggleButton(true);

        ShowGooglePlusButton(Application.platform == RuntimePlatform.Android && !isLoggedInAsGuest);
        ShowGameCenterButton(Application.platform == RuntimePlatform.IPhonePlayer && !isLoggedInAsGuest);
    }

    private void OnEnable()
    {
        AutoLoginToggleButton.onValueChanged.AddListener(AutoLoginValueChanged);
    }

    /// <summary>
    /// The canvas alpha stays untouched for three seconds and then rises linearly over two; at 4
    /// seconds it is (4 - 3) / 2 = 0.5, and after 5 seconds updates stop.
    /// </summary>
    private void Update()
    {
        if (_elapsedTimeToFade > DELAY_BEFORE_STARTING_FADE_IN + TIME_TO_FADE_IN)
        {
            return;
        }

        _elapsedTimeToFade += Time.deltaTime;

        // wait a few seconds before starting
        if (_elapsedTimeToFade < DELAY_BEFORE_STARTING_FADE_IN)
        {
            return;
        }

        float percentageComplete = (_elapsedTimeToFade - DELAY_BEFORE_STARTING_FADE_IN) / TIME_TO_FADE_IN;

        CanvasGroupToFade.alpha = percentageComplete;
    }

    private void OnDisable()
    {
        AutoLoginToggleButton.onValueChanged.RemoveListener(AutoLoginValueChanged);
    }

    /// <summary>
    /// Each call starts its own coroutine, so when calls overlap, the one whose delay ends last
    /// sets the final text.
    /// </summary>
    public void SetConnectionText(LoginConnectionText text, float delay = 0)
    {
        StartCoroutine(UpdateConnectionText(text, delay));
    }

    public void ShowConnectionButtons(bool state)
    {
        ShowGameCenterButton(state);
        ShowGooglePlusButton(state);
        ShowAutoLoginToggleButton(state);
    }

    public void ShowContinueAsGuestButton(bool state)
    {
        GuestLoginButton.gameObject.SetActive(state);
    }

    public void ShowRegisterAsGuestButton(bool state)
    {
        GuestRegisterButton.gameObject.SetActive(state);
    }

    private void ShowAutoLoginToggleButton(bool state)
    {
        AutoLoginToggleButton.gameObject.SetActive(state);
    }

    public void EnableGooglePlusButtonInteraction(bool state)
    {
        GooglePlusLoginButton.interactable = state;
    }

    public void EnableGameCentreButtonInteraction(bool state)
    {
        GameCenterLoginButton.interactable = state;
    }

    private void ShowGameCenterButton(bool state)
    {
        GameCenterLoginButton.gameObject.SetActive(state);
    }

    private void ShowGooglePlusButton(bool state)
    {
        GooglePlusLoginButton.gameObject.SetActive(state);
    }

    //Used when delaying the connection text change
    private IEnumerator UpdateConnectionText(LoginConnectionText text, float delay)
    {
        yield return new WaitForSeconds(delay);
        ConnectionStateText.LocalisationTerm = text.Description();
    }
    
    /// <summary>
    /// Reads isOn from the toggle instead of the passed value and saves it through AutoLogin.
    /// </summary>
    private void AutoLoginValueChanged(bool toggleState)
    {
        AutoLogin = AutoLoginToggleButton.isOn;
    }
}
