/*
 * Drives the screen shown after login: it shows who is logged in, the parent email and approval
 * state, a waving avatar preview and a timed goodie bag that can be claimed. ShowLoggedInUI(true)
 * activates the object and calls RefreshData, which resets every sub-panel from PlayerDataManager,
 * starts the wave loop and asks whether a goodie bag is due. The parent email row has an edit
 * mode: ChangeNameButtonPressed enters it, CancelButtonPressed or FinishEditingParentEmail leaves
 * it. Claiming a goodie bag goes GrantGoodieBag, then OnGoodieBagGranted or OnGoodieBagFailed.
 * Play and avatar buttons both lead to ConnectToInitialShard, which hides this screen again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DarkTonic.MasterAudio;
using TORBENIA.Airside.CommonCode;
using TORBENIA.UnityExtensions;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;
using UnityEngine.UI;

public class LoggedInUI : MonoBehaviour
{
    public Button DoneButton;
    public Button PlayButton;
    public Text LoggedInText;
    public Text GoodieBagText;
    public Button AvatarButton;
    public Button CancelButton;
    public Text ParentEmailText;
    public Localise VersionText;
    public Button GoodieBagButton;
    public Button ChangeEmailButton;
    public Image ParentEmailOkImage;
    public Animator GoodyBagAnimator;
    public Sprite OpenGoodyBagImage;
    public Sprite OpenGoodyBagImageAps;
    public Sprite OpenGoodyBagImageCoins;
    public Sprite OpenGoodyBagImageConsumables;
    public Sprite ClosedGoodyBagImage;
    public Localise AccountApprovedText;
    public CanvasGroup BackgroundCanvasGroup;
    public InputField NewEmailInputField;
    public Localise ParentEmailErrorMessageLabel;
    public LoggedInAvatarViewUI LoggedInAvatarView;
    public Text ParentVerificationPendingText;

    private const string STOP_GOODY_BAG_ANIM = "StopAnim";
    private const string START_GOODY_BAG_ANIM = "StartAnim";

    /// <summary>
    /// Handle of the looping wave started in RefreshData, kept so that hiding the screen can stop
    /// it.
    /// </summary>
    private Coroutine _waveCoroutine;

    /// <summary>
    /// Shows or hides the screen; a call matching the current active state does nothing, so
    /// RefreshData and a new wave loop only run on a real transition to shown.
    /// </summary>
    public void ShowLoggedInUI(bool toggle)
    {
        // return if gameobject is already active/inactive
        if (LoggedInUIIsShowing == toggle)
        {
            return;
        }

        gameObject.SetActive(toggle);

        if (toggle)
        {
            BackgroundCanvasGroup.gameObject.SetActive(toggle);

            // Rebuilds every label and panel, so the screen never shows stale edit mode or goodie
            // bag state from its last visit.
            RefreshData();
        }
        else
        {
            // Only set once RefreshData has run, so hiding a screen that was never shown skips
            // this.
            if (_waveCoroutine != null)
            {
                StopCoroutine(_waveCoroutine);
            }
        }
    }

    public bool LoggedInUIIsShowing
    {
        get { return gameObject.GetActive(); }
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

    /// <summary>
    /// Switches the parent email row into edit mode: the input field replaces the read-only text,
    /// is prefilled with the current email and focused, and only Done and Cancel stay visible.
    /// </summary>
    public void ChangeNameButtonPressed()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        CancelButton.gameObject.SetActive(true);
        DoneButton.gameObject.SetActive(true);
        ParentEmailText.gameObject.SetActive(false);
        NewEmailInputField.gameObject.SetActive(true);

        NewEmailInputField.text = PlayerDataManager.Instance.ParentEmail;
        NewEmailInputField.ActivateInputField();

        ParentVerificationPendingText.gameObject.SetActive(false);
        ChangeEmailButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves edit mode without saving, restoring the same row layout that FinishEditingParentEmail
    /// restores after a save.
    /// </summary>
    public void CancelButtonPressed()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        // make change button visible
        ChangeEmailButton.gameObject.SetActive(true);
        NewEmailInputField.gameObject.SetActive(false);
        ParentEmailText.gameObject.SetActive(true);
        DoneButton.gameObject.SetActive(false);
        ParentVerificationPendingText.gameObject.SetActive(true);

        CancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Locks all three edit controls while the update request runs so it cannot be sent twice or
    /// edited mid-flight.
    /// </summary>
    public void DoneButtonPressed()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        DoneButton.interactable = false;
        CancelButton.interactable = false;
        NewEmailInputField.interactable = false;
        
        // The same handler is passed for success and failure, so edit mode closes and the controls
        // unlock whatever the outcome; the shown text is then reread from PlayerDataManager.
        PlayerDataManager.Instance.UpdateParentEmail(NewEmailInputField.text, 
            FinishEditingParentEmail, FinishEditingParentEmail);
    }

    /// <summary>
    /// Validates the typed email on each call; Done is enabled only for a valid address, and the
    /// tick image and error term switch with it.
    /// </summary>
    public void UpdatedParentEmailField(string parentEmail)
    {
        // Lowercased before matching; the pattern is also case-insensitive, so this only changes
        // the string passed in.
        string parentEmailAddress = parentEmail.ToLower();

        if (!IsValidEmailAddress(parentEmailAddress))
        {
            DoneButton.interactable = false;
            ParentEmailOkImage.gameObject.SetActive(false);
            ParentEmailErrorMessageLabel.LocalisationTerm = "ParentEmailInvalid";
        }
        else
        {
            DoneButton.interactable = true;
            ParentEmailOkImage.gameObject.SetActive(true);
            ParentEmailErrorMessageLabel.LocalisationTerm = null;
        }
    }

    private enum ShowMathGateReason
    {
        PrivacyPractices,
        ParentView,
    }

    /// <summary>
    /// Starts joining the first shard, then hides the logged-in screen held by UIManager, which
    /// also stops the wave loop.
    /// </summary>
    public void ConnectToInitialShard()
    {
        ShardManager.Instance.ConnectToInitialShard();

        UIManager.Instance.LoggedInUIInstance.ShowLoggedInUI(false);

        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
    }

    /// <summary>
    /// Puts the bag into a pending state: the open sprite is shown and the button disabled so the
    /// grant cannot be requested twice; the result or failure callback replaces the waiting text.
    /// </summary>
    public void GrantGoodieBag()
    {
        TORBENIADebug.Log("LoggedInUI.GrantGoodieBag");

        GoodieBagText.enabled = true;
        GoodieBagButton.interactable = false;
        GoodieBagButton.image.sprite = OpenGoodyBagImage;
        GoodieBagText.text = String.Format("Please wait...");
        
        PlayerDataManager.Instance.GrantGoodieBag(OnGoodieBagGranted, OnGoodieBagFailed);

        // Sent as soon as the request goes out, before either callback runs.
        AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.ClaimedGoodyBag, null);
    }

    /// <summary>
    /// Each scene reference is passed to CheckReferenceSet; the goodie bag then starts hidden and
    /// non-interactive until RefreshGoodieBag learns whether a bag is due.
    /// </summary>
    private void Awake()
    {
        this.CheckReferenceSet(PlayButton);
        this.CheckReferenceSet(AvatarButton);
        this.CheckReferenceSet(BackgroundCanvasGroup);
        this.CheckReferenceSet(LoggedInText);
        this.CheckReferenceSet(AccountApprovedText);
        this.CheckReferenceSet(ParentEmailText);
        this.CheckReferenceSet(VersionText);
        this.CheckReferenceSet(ChangeEmailButton);
        this.CheckReferenceSet(DoneButton);
        this.CheckReferenceSet(CancelButton);
        this.CheckReferenceSet(NewEmailInputField);
        this.CheckReferenceSet(ParentEmailErrorMessageLabel);
        this.CheckReferenceSet(ParentEmailOkImage);
        this.CheckReferenceSet(LoggedInAvatarView);
        this.CheckReferenceSet(ParentVerificationPendingText);
        this.CheckReferenceSet(GoodieBagButton);
        this.CheckReferenceSet(GoodieBagText);

        GoodieBagText.enabled = false;
        GoodyBagAnimator.enabled = true;
        GoodieBagButton.interactable = false;
    }

    /// <summary>
    /// Paired with the unsubscribe in OnDestroy, so the labels follow language changes for the
    /// lifetime of this object, even while it is hidden.
    /// </summary>
    private void Start()
    {
        LocalisationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable, so repeated show and hide cycles never
    /// stack duplicate click handlers.
    /// </summary>
    private void OnEnable()
    {
        PlayButton.onClick.AddListener(ConnectToInitialShard);
        AvatarButton.onClick.AddListener(ConnectToInitialShard);
    }

    private IEnumerator ForcedLogin()
    {
        // This allows login processes to complete at some points, then we just force the login, without needing to wait for catching up etc
        // Just in case we get stuck for any reason in future
        yield return new WaitForSeconds(5.0f);
        ConnectToInitialShard();
    }

    private void OnDisable()
    {
        PlayButton.onClick.RemoveListener(ConnectToInitialShard);
        AvatarButton.onClick.RemoveListener(ConnectToInitialShard);
    }

    private void OnDestroy()
    {
        LocalisationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }
    
    /// <summary>
    /// Plays the wave immediately and then every five seconds; it never ends by itself and only
    /// stops through StopCoroutine or deactivation.
    /// </summary>
    private IEnumerator PlayAvatarViewAnimation()
    {
        while (true)
        {
            LoggedInAvatarView.PlayAnimation(AnimationHelper.AnimationType.Wave);
            yield return new WaitForSeconds(5.0f);
        }
    }

    private void RefreshData()
    {
        LocaliseLoggedInAsText();
        LocaliseParentEmailText();

        // Any status other than Unapproved counts as approved; approved accounts see only the
        // approval text, others see the email, the change button and the pending note.
        bool isApproved = PlayerDataManager.Instance.AccountStatusData.ApprovalStatus !=
                          ApprovalStatus.Unapproved;

        AccountApprovedText.gameObject.SetActive(isApproved);
        ParentEmailText.gameObject.SetActive(!isApproved);
        ChangeEmailButton.gameObject.SetActive(!isApproved);
        ParentVerificationPendingText.gameObject.SetActive(!isApproved);

        DoneButton.gameObject.SetActive(false);
        CancelButton.gameObject.SetActive(false);
        NewEmailInputField.gameObject.SetActive(false);
        ParentEmailErrorMessageLabel.gameObject.SetActive(false);
        ParentEmailOkImage.gameObject.SetActive(false);

        LoggedInAvatarView.UpdateAvatarModel(PlayerDataManager.Instance.CharacterVisualDataInstance);
        LoggedInAvatarView.Retarget();
        _waveCoroutine = StartCoroutine(PlayAvatarViewAnimation());

        // RefreshGoodieBag runs as a callback once PlayerDataManager has the goodie bag timing.
        PlayerDataManager.Instance.NeedsGoodieBag(RefreshGoodieBag);

        TORBENIASingleton<LocalNotificationManager>.Instance.InitLocalNotifications();
    }

    /// <summary>
    /// GoodieBagDurationLeft is read as whole hours until the next bag; zero or below means one can
    /// be claimed now.
    /// </summary>
    private void RefreshGoodieBag()
    {
        if (PlayerDataManager.Instance.GoodieBagDurationLeft <= 0) // Goodie bag grant available
        {
            GoodieBagText.enabled = true;
            GoodyBagAnimator.SetTrigger(START_GOODY_BAG_ANIM);
            GoodyBagAnimator.applyRootMotion = !GoodyBagAnimator.applyRootMotion;
            GoodieBagButton.interactable = true;
            GoodieBagButton.image.sprite = ClosedGoodyBagImage;
            GoodieBagText.text = String.Format("Click to claim gift!");
        }
        else // Goodie bag has been granted already
        {
            GoodieBagText.enabled = true;
            GoodyBagAnimator.SetTrigger(STOP_GOODY_BAG_ANIM);
            GoodieBagButton.interactable = false;
            GoodieBagButton.image.sprite = ClosedGoodyBagImage;
            string periodText;
            // One hour left is shown as less than an hour; otherwise the count is followed by the
            // translated hours term, so 5 gives "Gift available in 5 hours".
            if (PlayerDataManager.Instance.GoodieBagDurationLeft == 1)
            {
                periodText = "less than an hour";
            }
            else
            {
                periodText = String.Format("{0} {1}",
                    PlayerDataManager.Instance.GoodieBagDurationLeft,
                    LocalisationManager.Instance.GetTermTranslation("hours"));
            }
            GoodieBagText.text = String.Format("Gift available in {0}", periodText);
        }
    }

    /// <summary>
    /// The translated LoggedInAs term is used as a format string with the display name as its {0}
    /// argument.
    /// </summary>
    private void LocaliseLoggedInAsText()
    {
        string loggedInAsText = LocalisationManager.Instance.GetTermTranslation("LoggedInAs");
        LoggedInText.text = string.Format(loggedInAsText, PlayerDataManager.Instance.DisplayName);
    }

    private void LocaliseParentEmailText()
    {
        ParentEmailText.text = PlayerDataManager.Instance.ParentEmail;
    }

    private void OnLanguageChanged()
    {
        LocaliseLoggedInAsText();
        LocaliseParentEmailText();
    }

    /// <summary>
    /// Accepts either a quoted or a dotted local part before the @, and either a bracketed dotted
    /// IP address or a dotted domain name after it; the match must cover the whole string.
    /// </summary>
    private bool IsValidEmailAddress(string parentEmailAddress)
    {
        Match match = Regex.Match(parentEmailAddress,
            @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return match.Success;
    }

    /// <summary>
    /// Leaves edit mode after an update attempt, unlocking the controls locked in DoneButtonPressed
    /// and showing the email as PlayerDataManager now holds it.
    /// </summary>
    private void FinishEditingParentEmail()
    {
        LocaliseParentEmailText();

        ParentEmailText.gameObject.SetActive(true);
        ChangeEmailButton.gameObject.SetActive(true);

        DoneButton.interactable = true;
        DoneButton.gameObject.SetActive(false);

        CancelButton.interactable = true;
        CancelButton.gameObject.SetActive(false);

        NewEmailInputField.interactable = true;
        NewEmailInputField.gameObject.SetActive(false);

        ParentVerificationPendingText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Results is read as a JSON list of strings: entry 0 names a consumable term or a currency,
    /// entry 1 is the amount.
    /// </summary>
    private void OnGoodieBagGranted(RunCloudScriptResult result)
    {
        TORBENIADebug.LogFormat("LoggedInUi.OnGoodieBagGranted - Logs {0}", result.ActionLog);
        TORBENIADebug.LogFormat("LoggedInUi.OnGoodieBagGranted - Result {0}", result.Results);

        var granted = JsonConvert.DeserializeObject<List<string>>(result.Results.ToString());
        GoodyBagAnimator.SetTrigger(STOP_GOODY_BAG_ANIM);

        // Any other length leaves the waiting text and open sprite set by GrantGoodieBag in place;
        // only the animation is stopped.
        if (granted.Count != 2)
        {
            return;
        }

        GoodieBagText.enabled = true;

        if (granted[0].Contains("Consumable"))
        {
            var consumableName = LocalisationManager.Instance.GetTermTranslation(granted[0]);
            // Any non-null second entry gives the text "2x" followed by the translated item name.
            GoodieBagText.text = String.Format(granted[1] != null ? "2x {0}" : "{0}", consumableName);
            GoodieBagButton.image.sprite = OpenGoodyBagImageConsumables;
        }
        else
        {
            CurrencyConstants.Currency currency;
            CurrencyConstants.StringToCurrency(granted[0], out currency);
            // Shows the amount followed by the currency's enum name; currencies other than
            // AirportPoints and Coins keep the plain open sprite.
            GoodieBagText.text = String.Format("{0} {1}", granted[1], currency);

            if (currency == CurrencyConstants.Currency.AirportPoints)
            {
                GoodieBagButton.image.sprite = OpenGoodyBagImageAps;
            }
            else if (currency == CurrencyConstants.Currency.Coins)
            {
                GoodieBagButton.image.sprite = OpenGoodyBagImageCoins;
            }
        }

        // Reloads the inventory so the newly granted item or currency appears elsewhere.
        PlayerDataManager.Instance.GetUserInventory();
    }

    /// <summary>
    /// After logging, RefreshGoodieBag restores the closed bag and, if a bag is still due, makes
    /// the button clickable again so the player can retry.
    /// </summary>
    private void OnGoodieBagFailed(PlayFabError error)
    {
        TORBENIADebug.LogFormat("LoggedInUi.OnGoodieBagFailed - {0}", error.ToDetailedString());
        RefreshGoodieBag();
    }
}
