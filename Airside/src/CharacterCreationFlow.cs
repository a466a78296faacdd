/*
 * Drives a step-by-step avatar creation screen. The player picks a gender, then a skin tone, then
 * a hairstyle and hair colour, then a username, a parent email and three agreement toggles, and
 * then confirms. Every assignment to the private step property re-runs UpdateCharacterCreationUI,
 * which shows and hides panels, sets the header text key and decides whether the next button is
 * usable. UI handlers write each choice into the shared CharacterVisualData on PlayerDataManager
 * and onto the boy or girl mesh combiner, and they remember the picked toggles per gender so that
 * going back restores them. Entering Complete sends the name and email to
 * PlayerDataManager.ConfirmUser and animates a waiting label until one of the two callbacks ends
 * it.
 */
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCreationFlow : MonoBehaviour
{
    /// <summary>
    /// Result of the last parent email check. The field starts at Invalid, the first member, so an
    /// email field that was never edited keeps the next button disabled on the name step.
    /// </summary>
    private enum ParentEmailState
    {
        Invalid,
        Ok,
    }

    /// <summary>
    /// Result of the last username check. The field starts at TooShort, so the Ok tick stays hidden
    /// until a name passes every check.
    /// </summary>
    private enum UserNameState
    {
        TooShort,
        TooLong,
        Inappropriate,
        NotAvailable,
        Ok,
    }

    /// <summary>
    /// Steps in the order the next and previous handlers walk them. The backing field starts at
    /// zero, so ChooseGender is the first step shown.
    /// </summary>
    private enum CharacterCreationFlows
    {
        ChooseGender,
        ChooseSkinColor,
        ChooseHairStyle,
        ChooseName,
        Welcome,
        Complete,
    }
    
    /// <summary>
    /// Localisation keys for the header label, one per step up to Welcome; the Complete step sets
    /// the label to an empty term.
    /// </summary>
    private const string CHOOSE_HAIRTYPE_KEY = "ChooseHairTypeKey";
    private const string CHOOSE_SEX_STRING_KEY = "ChooseSexStringKey";
    private const string CHOOSE_SKINCOLOR_STRING_KEY = "ChooseSkinColorKey";
    private const string PICK_A_NAME_STRING_KEY = "PickANameKey";
    private const string WELCOME_STRING_KEY = "WelcomeToAirsideTitle";
    public Image GenderSelectionArrow;
    public Image SelectedBoyFrameImage;
    public Image SelectedGirlFrameImage;
    public RectTransform BoyRectTransform;
    public RectTransform GirlRectTransform;
    public RawImage RawImageRenderingHairSelectionCharacter;
    public RotateCharacterOnPlayerCard CharacterInHairSelection;
    public RenderTexture BoyCharacterRenderTexture;
    public RenderTexture GirlCharacterRenderTexture;

    public Image SkinColorSelectionSliderImage;
    public Image userNameOkImage;
    public Image parentEmailOkImage;
    public Button nextScreenButton;
    public Button previousScreenButton;
    public Transform hairStyleParentGo;
    public CanvasGroup skinColorCanvasGroup;
    public CanvasGroup hairChoiceCanvasGroup;
    public CanvasGroup pickANameCanvasGroup;
    public RectTransform ParentApprovalRectTransform;

    public CanvasGroup welcomeCanvasGroup;
    public Button CloseWelcomeScreenButton;

    public Button WelcomeScreenStartPlayButton;
    
    public Localise characterFlowMessageLabel;

    public Localise usernameErrorMessageLabel;
    public Localise parentEmailErrorMessageLabel;

    public SkinnedMeshCombiner boySkinnedMeshCombiner;
    public SkinnedMeshCombiner girlSkinnedMeshCombiner;

    public BodyItem DefaultMaleHairItem;
    public BodyItem DefaultFemaleHairItem;

    public BodyColorItem defaultSkinColorItem;
    public BodyColorItem defaultHairColorItem;

    public CharacterCreationHairTypeSelection[] hairTypeSelections;

    public Toggle termsOfUseToggle;
    public Toggle privacyPracticesToggle;
    public Toggle airsideRulesToggle;

    public Text generatingCharacterMessageLabel;

    /// <summary>
    /// Last username that passed every check, kept in its original casing. Input that fails a check
    /// leaves it unchanged.
    /// </summary>
    private string _currentUsername;
    /// <summary>
    /// Last email that passed the regex, stored in lowercase.
    /// </summary>
    private string _currentParentEmail;

    /// <summary>
    /// Keeps the waiting-label coroutine looping; the confirm callbacks clear it.
    /// </summary>
    private bool _isGeneratingCharacter;

    private UserNameState _userNameState;
    /// <summary>
    /// Skin toggle the player last picked for each gender. Null means no pick yet, which keeps next
    /// disabled on the skin step and makes SelectCorrectSkinTone fall back to the default toggle.
    /// </summary>
    private Toggle _selectedMaleSkinToggle;
    private Toggle _selectedFemaleSkinToggle;
    private ParentEmailState _parentEmailState;
    /// <summary>
    /// Hair colour toggle last picked for each gender; null makes SelectCorrectHairColorToggle use
    /// the default toggle.
    /// </summary>
    private Toggle _selectedMaleHairToggle;
    private Toggle _selectedFemaleHairToggle;
    /// <summary>
    /// Current hairstyle per gender. Awake seeds these from the default items, and they are handed
    /// to every hair type selection so it can mark the active style.
    /// </summary>
    private BodyItem _currentMaleHairSelection;
    private BodyItem _currentFemaleHairSelection;
    private CharacterCreationFlows _currentCharacterCreationStep;
    /// <summary>
    /// Set in Awake, so it stays null until an instance wakes, and a later instance replaces an
    /// earlier one.
    /// </summary>
    private static CharacterCreationFlow _instance;
    public static CharacterCreationFlow Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        // The singleton and the hair defaults are set first, before the reference checks and the
        // UI refresh below use the instance.
        _instance = this;
        _currentMaleHairSelection = DefaultMaleHairItem;
        _currentFemaleHairSelection = DefaultFemaleHairItem;

        this.CheckReferenceSet(BoyRectTransform);
        this.CheckReferenceSet(GirlRectTransform);
        this.CheckReferenceSet(userNameOkImage);
        this.CheckReferenceSet(parentEmailOkImage);
        this.CheckReferenceSet(nextScreenButton);
        this.CheckReferenceSet(previousScreenButton);
        this.CheckReferenceSet(hairStyleParentGo);
        this.CheckReferenceSet(skinColorCanvasGroup);
        this.CheckReferenceSet(hairChoiceCanvasGroup);
        this.CheckReferenceSet(pickANameCanvasGroup);
        this.CheckReferenceSet(welcomeCanvasGroup);
        this.CheckReferenceSet(characterFlowMessageLabel);
        this.CheckReferenceSet(usernameErrorMessageLabel);
        this.CheckReferenceSet(parentEmailErrorMessageLabel);
        this.CheckReferenceSet(boySkinnedMeshCombiner);
        this.CheckReferenceSet(girlSkinnedMeshCombiner);
        this.CheckReferenceSet(defaultSkinColorItem);
        this.CheckReferenceSet(defaultHairColorItem);
        this.CheckArrayReferenceSet(hairTypeSelections);
        this.CheckReferenceSet(termsOfUseToggle);
        this.CheckReferenceSet(privacyPracticesToggle);
        this.CheckReferenceSet(airsideRulesToggle);
        this.CheckReferenceSet(SkinColorSelectionSliderImage);
        this.CheckReferenceSet(generatingCharacterMessageLabel);
        this.CheckReferenceSet(ParentApprovalRectTransform);

        // The slider marker stays hidden until a gender click starts its animation.
        SkinColorSelectionSliderImage.enabled = false;

        _isGeneratingCharacter = false;
        // A fresh visual data object replaces any earlier one, so each run of the flow starts from
        // scratch. This must happen before ApplyDefaults and the step refresh, which both read or
        // write it.
        PlayerDataManager.Instance.CharacterVisualDataInstance = new CharacterVisualData();

        // The backing field is still zero here, so this draws the ChooseGender layout.
        UpdateCharacterCreationUI();
        // Both combiners get the defaults, and both write into the one shared data object, so the
        // stored colour ids end up as the default ids.
        ApplyDefaults();
        AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.StartedCharacterCreation, null);
    }

    /// <summary>
    /// Gives both models the default hair and skin colours, so either model looks finished when it
    /// is first shown.
    /// </summary>
    private void ApplyDefaults()
    {
        UpdateHairColor(boySkinnedMeshCombiner, defaultHairColorItem);
        UpdateHairColor(girlSkinnedMeshCombiner, defaultHairColorItem);

        UpdateSkinColor(boySkinnedMeshCombiner, defaultSkinColorItem);
        UpdateSkinColor(girlSkinnedMeshCombiner, defaultSkinColorItem);
    }

    private CharacterCreationFlows CurrentCharacterCreationStep
    {
        get { return _currentCharacterCreationStep; }
        // The setter has no equality check. Every assignment redraws the UI, even with the same
        // value, and each assignment of Complete issues another ConfirmUser call.
        set
        {
            _currentCharacterCreationStep = value;
            UpdateCharacterCreationUI();
        }
    }



    /// <summary>
    /// Applies the layout for the current step. Each case sets panel visibility, button state and
    /// the header key. ChooseHairStyle does not touch the next button, so it keeps whatever state
    /// the step before left.
    /// </summary>
    private void UpdateCharacterCreationUI()
    {
        TORBENIADebug.Log("Current flow: " + CurrentCharacterCreationStep);

        switch (_currentCharacterCreationStep)
        {
            case CharacterCreationFlows.ChooseGender:
                ShowCorrectRenderTexture(true);
                // On the gender step the skin panel is visible but dimmed to half alpha and locked
                // until a gender is clicked.
                skinColorCanvasGroup.alpha = 0.5f;
                skinColorCanvasGroup.interactable = false;
                SelectedBoyFrameImage.enabled = false;
                SelectedGirlFrameImage.enabled = false;
                skinColorCanvasGroup.gameObject.SetActive(true);
                skinColorCanvasGroup.interactable = false;
                previousScreenButton.gameObject.SetActive(false);
                hairChoiceCanvasGroup.gameObject.SetActive(false);
                pickANameCanvasGroup.gameObject.SetActive(false);
                welcomeCanvasGroup.gameObject.SetActive(false);
                SetNextButtonInteractivity(false);
                characterFlowMessageLabel.LocalisationTerm = CHOOSE_SEX_STRING_KEY;
                ParentApprovalRectTransform.gameObject.SetActive(false);
                break;
            case CharacterCreationFlows.ChooseSkinColor:

                skinColorCanvasGroup.alpha = 1.0f;
                skinColorCanvasGroup.interactable = true;
                ShowCorrectRenderTexture(true);

                // Next is enabled only if the current gender already has a remembered skin toggle.
                // On the first visit after a gender click it stays disabled until ClickedSkinColor
                // runs.
                if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male && _selectedMaleSkinToggle == null)
                {
                    SetNextButtonInteractivity(false);
                }
                else if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Female && _selectedFemaleSkinToggle == null)
                {
                    SetNextButtonInteractivity(false);
                }
                else
                {
                    SetNextButtonInteractivity(true);
                }

                skinColorCanvasGroup.interactable = true;
                skinColorCanvasGroup.gameObject.SetActive(true);
                previousScreenButton.gameObject.SetActive(false);
                hairChoiceCanvasGroup.gameObject.SetActive(false);
                pickANameCanvasGroup.gameObject.SetActive(false);
                welcomeCanvasGroup.gameObject.SetActive(false);
                ParentApprovalRectTransform.gameObject.SetActive(false);
                characterFlowMessageLabel.LocalisationTerm = CHOOSE_SKINCOLOR_STRING_KEY;
                break;
            case CharacterCreationFlows.ChooseHairStyle:
                // From the hair step on, a single rotating render of the chosen model replaces the
                // two side-by-side models.
                ShowCorrectRenderTexture(false);
                welcomeCanvasGroup.gameObject.SetActive(false);
                skinColorCanvasGroup.gameObject.SetActive(false);
                pickANameCanvasGroup.gameObject.SetActive(false);
                ParentApprovalRectTransform.gameObject.SetActive(false);
                hairChoiceCanvasGroup.gameObject.SetActive(true);
                // The hairstyle lists are refreshed for the current gender before its colour
                // toggle is restored.
                UpdateHairTypes();
                SelectCorrectHairColorToggle();
                previousScreenButton.gameObject.SetActive(true);
                characterFlowMessageLabel.LocalisationTerm = CHOOSE_HAIRTYPE_KEY;
                break;
            case CharacterCreationFlows.ChooseName:
                ShowCorrectRenderTexture(false);
                SetNextButtonInteractivity(false);
                skinColorCanvasGroup.gameObject.SetActive(false);
                hairChoiceCanvasGroup.gameObject.SetActive(false);
                welcomeCanvasGroup.gameObject.SetActive(false);
                pickANameCanvasGroup.gameObject.SetActive(true);
                ParentApprovalRectTransform.gameObject.SetActive(true);
                // The ticks reflect the stored validation states, so coming back to this step
                // keeps earlier results visible.
                userNameOkImage.enabled = _userNameState == UserNameState.Ok;
                parentEmailOkImage.enabled = _parentEmailState == ParentEmailState.Ok;
                characterFlowMessageLabel.LocalisationTerm = PICK_A_NAME_STRING_KEY;
                // Runs after the false set above and re-enables next only when all five name-step
                // conditions hold.
                CheckIfNextButtonCanBeEnabled();
                break;
            case CharacterCreationFlows.Welcome:
                SetNextButtonInteractivity(true);
                // The welcome screen hides every character view, including the rotating one.
                BoyRectTransform.gameObject.SetActive(false);
                GirlRectTransform.gameObject.SetActive(false);
                pickANameCanvasGroup.gameObject.SetActive(false);
                CharacterInHairSelection.gameObject.SetActive(false);
                generatingCharacterMessageLabel.gameObject.SetActive( false );
                welcomeCanvasGroup.gameObject.SetActive(true);
                CloseWelcomeScreenButton.interactable = true;
                previousScreenButton.gameObject.SetActive(true);
                WelcomeScreenStartPlayButton.interactable = true;
                ParentApprovalRectTransform.gameObject.SetActive(true);

                characterFlowMessageLabel.LocalisationTerm = WELCOME_STRING_KEY;

                break;
            case CharacterCreationFlows.Complete:
                // All navigation is locked so that no further clicks arrive while the confirm
                // request is pending.
                SetNextButtonInteractivity( false );
                previousScreenButton.interactable = false;
                CloseWelcomeScreenButton.interactable = false;
                WelcomeScreenStartPlayButton.interactable = false;
                // StartCoroutine runs the coroutine up to its first yield at once, so the flag is
                // already true before ConfirmUser. A callback that clears it, even straight away,
                // then ends the loop.
                StartCoroutine( ShowGeneratingCharacterText() );
                ParentApprovalRectTransform.gameObject.SetActive(false);
                PlayerDataManager.Instance.ConfirmUser(_currentUsername, _currentParentEmail, OnConfirmUserSuccess, OnConfirmUserFailure);
                characterFlowMessageLabel.LocalisationTerm = string.Empty;
                AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.FinishedCharacterCreation, null);

                break;
        }
    }

	/// <summary>
	/// Sets the next button's interactable flag and fades its child Text to alpha 1 or 0.5, keeping
	/// the RGB. Without a Text child, only the flag changes.
	/// </summary>
	private void SetNextButtonInteractivity( bool isInteractive )
	{
		nextScreenButton.interactable = isInteractive;
		
		// update the text colour accordingly - hackish but speeds development
		Text nextButtonText = nextScreenButton.GetComponentInChildren<Text>();
		if ( nextButtonText != null ) {
			Color c = nextButtonText.color;
			nextButtonText.color = ( isInteractive ) ? new Color( c.r, c.g, c.b, 1.0f ) : new Color( c.r, c.g, c.b, 0.5f ) ;
		}
	}

    /// <summary>
    /// True shows the boy and girl views side by side. False shows one rotating render of the
    /// chosen gender.
    /// </summary>
    private void ShowCorrectRenderTexture(bool showBothCharacters)
    {
        if (showBothCharacters)
        {
            BoyRectTransform.gameObject.SetActive(true);
            GirlRectTransform.gameObject.SetActive(true);

            CharacterInHairSelection.gameObject.SetActive(false);
        }

        else
        {
            // These are two separate checks. A gender that is neither Male nor Female leaves the
            // rotation target and texture as they were before.
            if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male)
            {
                CharacterInHairSelection.targetToRotate = boySkinnedMeshCombiner.gameObject;
                RawImageRenderingHairSelectionCharacter.texture = BoyCharacterRenderTexture;
            }
            if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Female)
            {
                CharacterInHairSelection.targetToRotate = girlSkinnedMeshCombiner.gameObject;
                RawImageRenderingHairSelectionCharacter.texture = GirlCharacterRenderTexture;
            }


            BoyRectTransform.gameObject.SetActive(false);
            GirlRectTransform.gameObject.SetActive(false);
            CharacterInHairSelection.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Advances exactly one step. ChooseGender is left only through ClickBoy or ClickGirl, so it is
    /// not handled here. A click in ChooseGender or Complete only logs an error.
    /// </summary>
    public void ClickedNextScreenButton()
    {
		MasterAudio.PlaySound( SoundNames.AA_UI_General_Selection.ToString() );

        if (CurrentCharacterCreationStep == CharacterCreationFlows.ChooseSkinColor)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.ChooseHairStyle;
            return;
        }

        if (CurrentCharacterCreationStep == CharacterCreationFlows.ChooseHairStyle)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.ChooseName;
            return;
        }

        if (CurrentCharacterCreationStep == CharacterCreationFlows.ChooseName)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.Welcome;
            return;
        }

        if (CurrentCharacterCreationStep == CharacterCreationFlows.Welcome)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.Complete;
            return;
        }

        TORBENIADebug.LogError("Clicking next button when in " + CurrentCharacterCreationStep + " is not handled.");
    }

    /// <summary>
    /// Goes back one step. The skin step has no previous button, so backing out of it, like any
    /// unlisted step, only logs an error.
    /// </summary>
    public void ClickedPreviousScreenButton()
    {
		MasterAudio.PlaySound( SoundNames.AA_UI_General_Selection.ToString() );

        if (CurrentCharacterCreationStep == CharacterCreationFlows.ChooseHairStyle)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.ChooseSkinColor;
            // Runs after the step change so the remembered skin toggle for this gender is switched
            // back on in the redrawn skin panel.
            SelectCorrectSkinTone();
            return;
        }

        if (CurrentCharacterCreationStep == CharacterCreationFlows.ChooseName)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.ChooseHairStyle;
            return;
        }

        if (CurrentCharacterCreationStep == CharacterCreationFlows.Welcome)
        {
            CurrentCharacterCreationStep = CharacterCreationFlows.ChooseName;
            return;
        }

        TORBENIADebug.LogError("Clicking back button when in " + CurrentCharacterCreationStep + " is not handled.");
    }

    /// <summary>
    /// Turns on the current gender's remembered skin toggle, or the default item's toggle if none
    /// was picked. It does nothing when the gender is neither value.
    /// </summary>
    private void SelectCorrectSkinTone()
    {
        if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male)
        {
            if (_selectedMaleSkinToggle != null)
            {
                _selectedMaleSkinToggle.isOn = true;
            }
            else
            {
                defaultSkinColorItem.GetComponentInChildren<Toggle>().isOn = true;
            }
        }
        else if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Female)
        {
            if(_selectedFemaleSkinToggle != null)
            {
                _selectedFemaleSkinToggle.isOn = true;
            }
            else
            {
                defaultSkinColorItem.GetComponentInChildren<Toggle>().isOn = true;
            }
        }
    }

    /// <summary>
    /// Same pattern as SelectCorrectSkinTone, but for the hair colour toggles.
    /// </summary>
    private void SelectCorrectHairColorToggle()
    {
        if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male)
        {
            if (_selectedMaleHairToggle != null)
            {
                _selectedMaleHairToggle.isOn = true;
            }
            else
            {
                defaultHairColorItem.GetComponentInChildren<Toggle>().isOn = true;
            }
        }
        else if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Female)
        {
            if (_selectedFemaleHairToggle != null)
            {
                _selectedFemaleHairToggle.isOn = true;
            }
            else
            {
                defaultHairColorItem.GetComponentInChildren<Toggle>().isOn = true;
            }
        }
    }

    /// <summary>
    /// Next is enabled only when the name and email are both Ok and all three agreement toggles are
    /// on; otherwise it is disabled.
    /// </summary>
    private void CheckIfNextButtonCanBeEnabled()
    {
        if (_userNameState == UserNameState.Ok && _parentEmailState == ParentEmailState.Ok && termsOfUseToggle.isOn && privacyPracticesToggle.isOn && airsideRulesToggle.isOn)
        {
            SetNextButtonInteractivity(true);
        }
        else
        {
            SetNextButtonInteractivity(false);
        }
    }

    /// <summary>
    /// Selects the girl model. It works only on the gender and skin steps, so the gender cannot
    /// change once the hair step is reached.
    /// </summary>
    public void ClickGirl()
    {
        if (CurrentCharacterCreationStep != CharacterCreationFlows.ChooseGender && CurrentCharacterCreationStep != CharacterCreationFlows.ChooseSkinColor)
        {
            return;
        }

        SelectedBoyFrameImage.enabled = false;
        SelectedGirlFrameImage.enabled = true;
        BoyRectTransform.gameObject.SetActive(false);
        GirlRectTransform.gameObject.SetActive(true);

        // The gender is stored first because SelectCorrectSkinTone and the step refresh below both
        // read it.
        PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender = CharacterVisualData.CharacterGender.Female;
        SelectCorrectSkinTone();
        // Moving to the skin step redraws the UI, which enables next only if a girl skin toggle is
        // already remembered.
        CurrentCharacterCreationStep = CharacterCreationFlows.ChooseSkinColor;
        // Records the girl model's current items as the character's customisation.
        SaveClothingInfo(girlSkinnedMeshCombiner);
		MasterAudio.PlaySound( SoundNames.AA_AVATAR_GENDER_SELECT_FEMALE.ToString() );

        // Slides the marker toward the girl frame.
        StartCoroutine(AnimateSkinSliderImage(false));
    }

    /// <summary>
    /// Mirror of ClickGirl for the boy model and frame.
    /// </summary>
    public void ClickBoy()
    {
        if (CurrentCharacterCreationStep != CharacterCreationFlows.ChooseGender && CurrentCharacterCreationStep != CharacterCreationFlows.ChooseSkinColor)
        {
            return;
        }

        SelectedBoyFrameImage.enabled = true;
        SelectedGirlFrameImage.enabled = false;
        BoyRectTransform.gameObject.SetActive(true);
        GirlRectTransform.gameObject.SetActive(false);

        PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender = CharacterVisualData.CharacterGender.Male;
        SelectCorrectSkinTone();
        CurrentCharacterCreationStep = CharacterCreationFlows.ChooseSkinColor;
        SaveClothingInfo(boySkinnedMeshCombiner);
		MasterAudio.PlaySound( SoundNames.AA_AVATAR_GENDER_SELECT_MALE.ToString() );

        StartCoroutine(AnimateSkinSliderImage(true));
    }

    /// <summary>
    /// Moves the marker from its start to the chosen frame's x over 0.35 s, keeping y and z.
    /// Example: at 0.175 s elapsed, delta is 0.5 and the marker is halfway. The last pass can give
    /// a delta above 1, but Vector3.Lerp clamps it, so the marker lands on the frame.
    /// </summary>
    private IEnumerator AnimateSkinSliderImage(bool isBoy)
    {
        var startTime = DateTime.Now;
        SkinColorSelectionSliderImage.enabled = true;
        var initPosition = SkinColorSelectionSliderImage.transform.position;
        var elapsedTime = 0.0;
        while (elapsedTime < 0.35f)
        {
            // Elapsed time comes from the system clock, not from Unity's Time values.
            elapsedTime = (DateTime.Now - startTime).TotalSeconds;

            var delta = (float)(elapsedTime / 0.35f);

            SkinColorSelectionSliderImage.transform.position = Vector3.Lerp(initPosition, isBoy
                                                                ? new Vector3(SelectedBoyFrameImage.transform.position.x, initPosition.y, initPosition.z)
                                                                : new Vector3(SelectedGirlFrameImage.transform.position.x, initPosition.y, initPosition.z), delta);

            yield return new WaitForSeconds(0.01f);
        }
    }

    /// <summary>
    /// Applies the tone to the current gender's model and remembers its toggle for later restoring.
    /// For a gender that is neither value, only the sound plays and next is enabled.
    /// </summary>
    public void ClickedSkinColor(BodyColorItem bodyColorItem)
    {
		MasterAudio.PlaySound( SoundNames.AA_AVATAR_SKIN_HAIR_Colour_Select.ToString() );
		SetNextButtonInteractivity(true);

        switch (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender)
        {
            case CharacterVisualData.CharacterGender.Male:
                UpdateSkinColor(boySkinnedMeshCombiner, bodyColorItem);
                _selectedMaleSkinToggle = bodyColorItem.GetComponentInChildren<Toggle>();
                break;
            case CharacterVisualData.CharacterGender.Female:
                UpdateSkinColor(girlSkinnedMeshCombiner, bodyColorItem);
                _selectedFemaleSkinToggle = bodyColorItem.GetComponentInChildren<Toggle>();
                break;
        }
    }

    /// <summary>
    /// Hair colour counterpart of ClickedSkinColor, filling the per-gender hair toggle memory.
    /// </summary>
    public void ClickedHairColor(BodyColorItem bodyColorItem)
    {
		MasterAudio.PlaySound( SoundNames.AA_AVATAR_SKIN_HAIR_Colour_Select.ToString() );
        SetNextButtonInteractivity(true);

        switch (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender)
        {
            case CharacterVisualData.CharacterGender.Male:
                UpdateHairColor(boySkinnedMeshCombiner, bodyColorItem);
                _selectedMaleHairToggle = bodyColorItem.GetComponentInChildren<Toggle>();
                break;
            case CharacterVisualData.CharacterGender.Female:
                UpdateHairColor(girlSkinnedMeshCombiner, bodyColorItem);
                _selectedFemaleHairToggle = bodyColorItem.GetComponentInChildren<Toggle>();
                break;
        }
    }

    /// <summary>
    /// Swaps the hairstyle on the current gender's model and records it as that gender's selection
    /// for UpdateHairTypes.
    /// </summary>
    public void ClickedHairType(BodyItem bodyType)
    {
		MasterAudio.PlaySound( SoundNames.AA_AVATAR_HAIRSTYLE_SELECT.ToString() );
        SetNextButtonInteractivity(true);

        if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male)
        {
            _currentMaleHairSelection = bodyType;
            boySkinnedMeshCombiner.ReplaceSingleBodyItem(bodyType);
            // The item list is saved again so the stored customisation ids include the new hair.
            SaveClothingInfo(boySkinnedMeshCombiner);
        }
        if (PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Female)
        {
            _currentFemaleHairSelection = bodyType;
            girlSkinnedMeshCombiner.ReplaceSingleBodyItem(bodyType);
            SaveClothingInfo(girlSkinnedMeshCombiner);
        }
    }

    /// <summary>
    /// The id is written to the one shared data object, so whichever gender was coloured last
    /// decides the stored hair colour id.
    /// </summary>
    private void UpdateHairColor(SkinnedMeshCombiner skinnedMeshCombiner, BodyColorItem bodyColorItem)
    {
        skinnedMeshCombiner.UpdateHairColor(bodyColorItem.bodyColor);
        PlayerDataManager.Instance.CharacterVisualDataInstance.HairColorItemId = bodyColorItem.itemId;
    }

    /// <summary>
    /// As with hair colour, the last call for either gender decides the stored skin colour id.
    /// </summary>
    private void UpdateSkinColor(SkinnedMeshCombiner skinnedMeshCombiner, BodyColorItem bodyColorItem)
    {
        skinnedMeshCombiner.UpdateSkinTone(bodyColorItem.bodyColor);
        PlayerDataManager.Instance.CharacterVisualDataInstance.SkinColorItemId = bodyColorItem.itemId;
    }

    /// <summary>
    /// Checks run in order and the first failure wins: length, then bad words, then taken names,
    /// all on the lowercase form. Example: a name of 5 characters is TooShort and one of 21 is
    /// TooLong, while 6 to 20 characters go on to the word and name checks.
    /// </summary>
    public void UpdatedUserNameField(string userName)
    {
        var lowerCaseName = userName.ToLower();

        if (lowerCaseName.Length < 6)
        {
            _userNameState = UserNameState.TooShort;
        }
        else if (lowerCaseName.Length > 20)
        {
            _userNameState = UserNameState.TooLong;
        }
        else if (Crosstales.BadWord.BadWordManager.Contains(lowerCaseName))
        {
            _userNameState = UserNameState.Inappropriate;
        }
        else if (PlayerDataManager.Instance.UsedUpNames.Contains(lowerCaseName))
        {
            _userNameState = UserNameState.NotAvailable;
        }
        else
        {
            _userNameState = UserNameState.Ok;
            // The original casing is kept for confirmation, while the checks above used the
            // lowercase form.
            _currentUsername = userName;
        }

        UpdateUserNameUI();
    }

    /// <summary>
    /// Hides the tick and disables next first, then sets the error text, then lets the shared check
    /// re-enable next if every condition now holds.
    /// </summary>
    private void UpdateUserNameUI()
    {
        userNameOkImage.enabled = false;

        SetNextButtonInteractivity(false);

        switch (_userNameState)
        {
            case UserNameState.TooShort:
                usernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameTooShort.ToString();
                break;
            case UserNameState.TooLong:
                usernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameTooLong.ToString();
                break;
            case UserNameState.Inappropriate:
                usernameErrorMessageLabel.LocalisationTerm =ChangeNameError.UsernameInappropriate.ToString();
                break;
            case UserNameState.NotAvailable:
                usernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameUnavailable.ToString();
                break;
            case UserNameState.Ok:
                userNameOkImage.enabled = true;
                usernameErrorMessageLabel.LocalisationTerm = null;
                break;
        }

        CheckIfNextButtonCanBeEnabled();
    }

    /// <summary>
    /// Cycles zero to three dots every 0.5 s after the translated text, then back to none, for as
    /// long as the flag is set. The flag is checked only after each wait, so the label can linger
    /// up to 0.5 s after a callback.
    /// </summary>
    private IEnumerator ShowGeneratingCharacterText()
    {
        generatingCharacterMessageLabel.text = string.Empty;
        generatingCharacterMessageLabel.gameObject.SetActive( true );
        _isGeneratingCharacter = true;
        int dotsCount = 0;

        while ( _isGeneratingCharacter )
        {
            // The translation is fetched on every pass, so the text follows the current language.
            string localisedGeneratingCharacterString = LocalisationManager.Instance.GetTermTranslation( "GeneratingCharacter" );
            string dotsString = new string( '.', dotsCount );
            generatingCharacterMessageLabel.text = string.Format( "{0} {1}", localisedGeneratingCharacterString, dotsString ) ;
            yield return new WaitForSeconds(0.5f);
            dotsCount++;
            if ( dotsCount > 3 )
            {
                dotsCount = 0;
            }
        }

        generatingCharacterMessageLabel.gameObject.SetActive( false );
    }

    /// <summary>
    /// A failing address sets Invalid but keeps the last valid email in _currentParentEmail.
    /// </summary>
    public void UpdatedParentEmailField(string parentEmail)
    {
        var lowerCaseEmail = parentEmail.ToLower();
        
        if (!IsValidEmailAddress(lowerCaseEmail))
        {
            _parentEmailState = ParentEmailState.Invalid;
        }
        else
        {
            _parentEmailState = ParentEmailState.Ok;
            _currentParentEmail = lowerCaseEmail;
        }

        UpdateParentEmailUI();
    }

    /// <summary>
    /// Matches the whole string, case-insensitively: a quoted or plain local part before the @,
    /// then either a bracketed group of dotted numbers or a dotted host name. A new Regex is built
    /// on each call.
    /// </summary>
    private bool IsValidEmailAddress(string parentEmailAddress)
    {
        var emailRegex = new Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", (RegexOptions.Singleline | RegexOptions.IgnoreCase));
        Match match = emailRegex.Match(parentEmailAddress);
        return match.Success;
    }

    /// <summary>
    /// Same order as UpdateUserNameUI: reset the tick and next button, show the matching error,
    /// then re-check all conditions.
    /// </summary>
    private void UpdateParentEmailUI()
    {
        parentEmailOkImage.enabled = false;

        SetNextButtonInteractivity(false);

        switch (_parentEmailState)
        {
            case ParentEmailState.Invalid:
                parentEmailErrorMessageLabel.LocalisationTerm = "ParentEmailInvalid";
                break;
            case ParentEmailState.Ok:
                parentEmailOkImage.enabled = true;
                parentEmailErrorMessageLabel.LocalisationTerm = null;
                break;
        }

        CheckIfNextButtonCanBeEnabled();
    }

    /// <summary>
    /// Plays a sound and re-runs the next-button check, which reads the three agreement toggles.
    /// </summary>
    public void CheckToggle()
    {
		MasterAudio.PlaySound( SoundNames.AA_Vehicles_Thought_Bubble.ToString() );
        CheckIfNextButtonCanBeEnabled();
    }

    /// <summary>
    /// Each of these three methods opens the math gate with its own reason; nothing else here
    /// depends on the outcome.
    /// </summary>
    public void ShowTermsOfUseMathGate()
    {
		MasterAudio.PlaySound( SoundNames.AA_UI_General_Selection.ToString() );
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.TermsOfUse);
    }

    public void ShowPrivacyPracticesMathGate()
    {
		MasterAudio.PlaySound( SoundNames.AA_UI_General_Selection.ToString() );
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.PrivacyPolicies);
    }

    public void ShowAirsideRulesMathGate()
    {
		MasterAudio.PlaySound( SoundNames.AA_UI_General_Selection.ToString() );
        UIManager.Instance.MathGateUIInstance.ShowMathGate(MathGateUI.ShowMathGateReason.Eula);
    }


    /// <summary>
    /// Rebuilds the customisation map from scratch, keyed by item class. It reads the parent
    /// BodyItem of each skinned renderer and the parent PropItem of each plain renderer.
    /// Dictionary.Add throws if two items share a class, which stops the rebuild partway.
    /// </summary>
    private void SaveClothingInfo(SkinnedMeshCombiner skinnedMeshCombiner)
    {
        PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>();

        foreach (var skinnedMeshItem in skinnedMeshCombiner.skinnedMeshRenderers.Values)
        {
            var item = skinnedMeshItem.GetComponentInParent<BodyItem>();
            PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds.Add(item.itemClass, item.itemId);
        }

        foreach (var meshItem in skinnedMeshCombiner.meshRenderers.Values)
        {
            var item = meshItem.GetComponentInParent<PropItem>();
            PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds.Add(item.itemClass, item.itemId);
        }

        TORBENIADebug.Log("Current character info: " + PlayerDataManager.Instance.CharacterVisualDataInstance + ".");
    }

    /// <summary>
    /// Asks the cloud script to clear the shared group data under the names key; the callbacks
    /// below only log the outcome.
    /// </summary>
    private void ClearAllDataInNamesList()
    {
        List<object> parameter = new List<object>();
        parameter.Add("allUserNamesSharedKey");
        PlayerDataManager.Instance.RunCloudScript(TORBENIA.Airside.CommonCode.CloudScriptRequestType.ClearSharedGroupData, parameter, CreateSharedGroupDataSuccessCallback, CreateSharedGroupDataErrorCallback);
    }

    private void CreateSharedGroupDataErrorCallback(PlayFab.PlayFabError error)
    {
        TORBENIADebug.LogError("Failed creating all user names db shared group data. - " + error.ErrorMessage);
    }

    private void CreateSharedGroupDataSuccessCallback(PlayFab.ClientModels.RunCloudScriptResult result)
    {
        TORBENIADebug.Log("Created all user names db shared group data success. - " + result.ActionLog);
    }

    /// <summary>
    /// Passes the gender and both current hairstyle picks to every hair type selection so each can
    /// show the matching options.
    /// </summary>
    private void UpdateHairTypes()
    {
        foreach (var hairType in hairTypeSelections)
        {
            hairType.UpdateHairTypes(PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender, _currentMaleHairSelection, _currentFemaleHairSelection);
        }
    }

    /// <summary>
    /// Clearing the flag ends the waiting label. The creation UI is then hidden and the logged-in
    /// UI is shown.
    /// </summary>
    private void OnConfirmUserSuccess()
    {
        _isGeneratingCharacter = false;
        hairStyleParentGo.gameObject.SetActive(false);
        nextScreenButton.gameObject.SetActive(false);
        previousScreenButton.gameObject.SetActive(false);
        pickANameCanvasGroup.gameObject.SetActive(false);
        welcomeCanvasGroup.gameObject.SetActive(false);
        UIManager.Instance.LoggedInUIInstance.ShowLoggedInUI(true);
    }

    /// <summary>
    /// The navigation buttons stay locked from the Complete step, so the warning with its quit
    /// button is the only way on.
    /// </summary>
    private void OnConfirmUserFailure()
    {
        _isGeneratingCharacter = false;
        TORBENIADebug.LogError("CharacterCreationFlow.OnConfirmUserFailure - failed to confirm user!");
        UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.UserNotConfirmed, WarningScreensUI.WarningMessageKeys.UserCouldNotBeConfirmed, WarningScreensUI.WarningMessageKeys.PleaseTryLater, WarningScreensUI.APPLICATIONQUIT_BUTTONINFO);
    }
}
