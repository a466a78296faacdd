/*
 * Links a Google account to the current PlayFab player from inside the game. LinkGoogleAccount
 * sets the linking flag and starts sign-in on the QuickGoogleLogin component on the same
 * GameObject. Whatever the sign-in result, a token is then requested and sent in a PlayFab
 * LinkGoogleAccount request. Success clears the guest state, disables the link button and
 * disconnects from Photon; failure shows a warning whose OK button does the cleanup.
 */
using UnityEngine;

using PlayFab;
using PlayFab.ClientModels;

public class LinkAccount : MonoBehaviour
{
    //---------------------------------------------------------------------
    // Private fields
    //---------------------------------------------------------------------
    
    private QuickGoogleLogin _quickGoogleLogin;

    //---------------------------------------------------------------------
    // Static fields
    //---------------------------------------------------------------------
    private static readonly WarningScreensUI.WarningScreenButtonInfo HIDEOPTIONS_BUTTONINFO = new WarningScreensUI.WarningScreenButtonInfo()
    {
        Key = WarningScreensUI.WarningButtonKeys.Ok,
        OnClick = delegate ()
        {
            // Hide the warning popup
            UIManager.Instance.WarningScreensInstance.HideWarning();

            // Hide the smartphone
            UIManager.Instance.SmartphoneUIInstance.ShowSmartphone(false);

            // Set our cached bool value for linking to false, hmmm.
            PlayerDataManager.Instance.GoogleLinkingAttempt = false;

            // Shared OK handler for the failure warning: it hides the popup and smartphone, clears
            // the linking flag and disconnects from Photon.
            ShardManager.Instance.DisconnectFromPhoton();
        },
    };

    //---------------------------------------------------------------------
    // Unity functions
    //---------------------------------------------------------------------
    void Start()
    {
        // The QuickGoogleLogin must sit on this same GameObject; GetComponent returns null
        // otherwise and the next line throws.
        _quickGoogleLogin = GetComponent<QuickGoogleLogin>();
        _quickGoogleLogin.OnTokenObtained = OnTokenObtained;
        _quickGoogleLogin.OnSignedIn = OnSignedIn;
        // Nulled so a friends load started on this component does not reach a handler wired here.
        _quickGoogleLogin.OnFriendsLoaded = null;

    }

    public void LinkGoogleAccount()
    {
        // Cleared by a successful link or by the failure warning's OK button.
        PlayerDataManager.Instance.GoogleLinkingAttempt = true;
        _quickGoogleLogin.SignIn();
    }

    private void OnSignedIn(bool successful)
    {
        // The token is requested whether or not sign-in succeeded.
        _quickGoogleLogin.GetToken();
    }

    void OnTokenObtained(string token)
    {
        // The access token is read from the component's Token property.
        LinkGoogleAccountRequest request = new LinkGoogleAccountRequest()
        {
            AccessToken = _quickGoogleLogin.Token
        };

        TORBENIADebug.Log("LinkAccount.OnTokenObtained() - Linking Google Account now...");
        PlayFabClientAPI.LinkGoogleAccount(request, LinkGoogleAccountResultCallback, LinkGoogleAccountErrorCallback);
    }

    private void LinkGoogleAccountErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("LinkAccount.LinkGoogleAccountErrorCallback - Failed linking google account... {0}", PlayFabErrorHelpers.ToDetailedString(error));

        // Shows the failure warning; GoogleLinkingAttempt stays true until the player presses OK.
        UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.LinkAccountFailed
            , WarningScreensUI.WarningMessageKeys.FailedLinkingAccount
            , WarningScreensUI.WarningMessageKeys.ContactCS
            , HIDEOPTIONS_BUTTONINFO
            );
    }

    private void LinkGoogleAccountResultCallback(LinkGoogleAccountResult result)
    {
        // A successful link clears the flag without going through the warning handler.
        PlayerDataManager.Instance.GoogleLinkingAttempt = false;


        TORBENIADebug.LogWarning("TODO - Show nice message here - Success linking google account... " + result + ".");

        // The player is no longer treated as a guest, and the link button is disabled so it cannot
        // be pressed again.
        ApplicationManager.Instance.IsLoggedInAsGuest = false;
        UIManager.Instance.SmartphoneUIInstance.SetLinkButtonInteractivity(false);

        ShardManager.Instance.DisconnectFromPhoton();
    }
}
