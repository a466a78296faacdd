/*
 * Runs a full-screen rename panel whose visibility is the background's Toggle. Each edit of the
 * name field is checked, and the Done button and OK image are enabled only for a valid name. Done
 * sends the field's text to PlayerDataManager.RenameUser. Either callback closes the panel:
 * success shows the logged-in UI, and failure shows a warning.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;
using Crosstales.BadWord;

public class ChangeNameUI : MonoBehaviour
{
    public Button DoneButton;
    public Image UsernameOkImage;
    public InputField UsernameInputField;
    public Localise UsernameErrorMessageLabel;
    public FullScreenBackgroundUI FullScreenBackground;

    void Awake()
    {
        this.CheckReferenceSet(FullScreenBackground);
        this.CheckReferenceSet(DoneButton);
        this.CheckReferenceSet(UsernameOkImage);
        this.CheckReferenceSet(UsernameErrorMessageLabel);
        this.CheckReferenceSet(UsernameInputField);
    }

    public void ShowChangeNameUI(bool toggle)
    {
        FullScreenBackground.Toggle = toggle;
        if (toggle)
        {
            // Each opening starts from an empty field with no error and Done disabled, so nothing
            // from an earlier attempt carries over.
            InitialiseUIComponents();
        }
    }

    public void ToggleChangeNameUI()
    {
        ShowChangeNameUI(!ChangeNameUIIsShowing);
    }

    public bool ChangeNameUIIsShowing
    {
        get { return FullScreenBackground.Toggle; }
    }

    public void UpdatedUserNameField(string userName)
    {
        // The checks run in order and the first one that fails sets the message. "Bob" stops at
        // too short (3 < 6), and a 21-character name stops at too long. Only a name of 6 to 20
        // characters that passes the bad-word and used-name checks enables Done.
        string lowerCased = userName.ToLower();
        if (lowerCased.Length < 6)
        {
            UsernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameTooShort.ToString();
            DoneButton.interactable = false;
            UsernameOkImage.enabled = false;
        }

        else if (lowerCased.Length > 20)
        {
            UsernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameTooLong.ToString();
            DoneButton.interactable = false;
            UsernameOkImage.enabled = false;
        }
        // Need to use a new Bad word library to be able to use the wildcard (*) charater which not all Bad Words libraries that do allow you to use the wildcard character.
        else if (BadWordManager.Contains(lowerCased))
        {
            UsernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameInappropriate.ToString();
            DoneButton.interactable = false;
            UsernameOkImage.enabled = false;
        }
        else if(PlayerDataManager.Instance.UsedUpNames.Contains(lowerCased))
        {
            UsernameErrorMessageLabel.LocalisationTerm = ChangeNameError.UsernameUnavailable.ToString();
            DoneButton.interactable = false;
            UsernameOkImage.enabled = false;
        }
        else
        {
            // A null term clears the error label.
            UsernameErrorMessageLabel.LocalisationTerm = null;
            DoneButton.interactable = true;
            UsernameOkImage.enabled = true;
        }
    }

    public void DoneButtonPressed()
    {
        // Done is disabled before the request is sent, so a repeated press does not send the same
        // rename again.
        DoneButton.interactable = false;
        PlayerDataManager.Instance.RenameUser(UsernameInputField.text, OnRenameUserSuccess, OnRenameUserFailed);
    }

    private void OnRenameUserSuccess()
    {
        UIManager.Instance.LoggedInUIInstance.ShowLoggedInUI(true);
        ShowChangeNameUI(false);
    }

    private void OnRenameUserFailed()
    {
        TORBENIADebug.LogError("CharacterCreationFlow.OnConfirmUserFailure - failed to rename user!");
        UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.UserNotRenamed, WarningScreensUI.WarningMessageKeys.UserWasNotRenamed, WarningScreensUI.WarningMessageKeys.PleaseTryLater, WarningScreensUI.APPLICATIONQUIT_BUTTONINFO);
        ShowChangeNameUI(false);
    }

    private void InitialiseUIComponents()
    {
        UsernameErrorMessageLabel.LocalisationTerm = null;
        UsernameInputField.text = string.Empty;
        DoneButton.interactable = false;
        UsernameOkImage.enabled = false;
    }
}
