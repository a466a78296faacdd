/*
 * Overlay for the friend-invite flow. Show(true) puts it into a wait state that cannot be
 * dismissed. ShowMessage then sets the invite title and a message for the result code, and enables
 * OK. Clicking OK calls Show(false), which hides the overlay. Texts are set as localisation terms
 * on Localise components, not as display strings.
 */
using UnityEngine;
using UnityEngine.UI;


public class FriendsResponseUI : MonoBehaviour
{
    /// <summary>
    /// Localisation term for the wait message that Show writes on every call.
    /// </summary>
    public const string PLEASE_WAIT = "PleaseWait";
    private const WarningScreensUI.WarningTitles INVITE_FRIEND_WARNING_TITLE = WarningScreensUI.WarningTitles.FriendInvite;

    public Button OkButton;
    public Image ParentImage;

    public Localise LocalisedTitleText;
    public Localise LocalisedMessageText;

    public void OnEnable()
    {
        OkButton.onClick.AddListener(OnOkButtonClicked);
    }

    public void OnDisable()
    {
        OkButton.onClick.RemoveListener(OnOkButtonClicked);

    }

    public void Show(bool state)
    {
        // Every Show call disables OK, including when hiding, so only ShowMessage makes the
        // overlay dismissable.
        OkButton.interactable = false;
        ParentImage.gameObject.SetActive(state);

        // The texts are reset even when hiding, so the next Show(true) starts from the wait
        // message with no title.
        LocalisedTitleText.LocalisationTerm = string.Empty;
        LocalisedMessageText.LocalisationTerm = PLEASE_WAIT;
    }

    public void ShowMessage(FriendsManager.FriendInviteResultCode resultCode)
    {
        OkButton.interactable = true;
        ParentImage.gameObject.SetActive(true);

        // Terms are the enum member names, produced with ToString.
        LocalisedTitleText.LocalisationTerm = INVITE_FRIEND_WARNING_TITLE.ToString();
        // A result code without a case below keeps whatever message term was set before, such as
        // the wait message.
        switch (resultCode)
        {
            case FriendsManager.FriendInviteResultCode.Success:
                LocalisedMessageText.LocalisationTerm = WarningScreensUI.WarningMessageKeys.FriendInviteSuccess.ToString();
                break;
            case FriendsManager.FriendInviteResultCode.FailedInvalidName:
                LocalisedMessageText.LocalisationTerm = WarningScreensUI.WarningMessageKeys.FriendInviteFailedInvalidName.ToString();
                break;
            case FriendsManager.FriendInviteResultCode.FailedInvitingSelf:
                LocalisedMessageText.LocalisationTerm = WarningScreensUI.WarningMessageKeys.FriendInviteFailedInvitingSelf.ToString();
                break;
            case FriendsManager.FriendInviteResultCode.FailedManagerNotReady:
                LocalisedMessageText.LocalisationTerm = WarningScreensUI.WarningMessageKeys.FriendInviteFailedManagerNotReady.ToString();
                break;
            case FriendsManager.FriendInviteResultCode.FailedUserNotFound:
                LocalisedMessageText.LocalisationTerm = WarningScreensUI.WarningMessageKeys.FriendInviteFailedUserNotFound.ToString();
                break;
        }
    }

    private void OnOkButtonClicked()
    {
        Show(false);
    }
}
