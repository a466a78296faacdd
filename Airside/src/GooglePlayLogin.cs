/*
 * Drives Google Play sign-in for the login screen and hands the resulting token to the
 * game-service login inherited from LoginBase. Start initialises PlayFab and runs a coroutine that
 * either connects at once, when auto-login is on and the player is not a guest, or prompts the
 * player to press login. ConnectToGooglePlay wires three QuickGoogleLogin callbacks that run as a
 * chain: a successful sign-in loads friends, the loaded friends are registered with FriendsManager
 * and a token is requested, and the token is passed to PlayFabLoginWithGoogleAccount. Failed
 * sign-in and connection suspension both show the same connection-failed warning.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using System.Collections;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;

public class GooglePlayLogin : LoginBase
{
    //---------------------------------------------------------------------
    // Private variables
    //---------------------------------------------------------------------

    private QuickGoogleLogin _quickGoogleLogin;

    //---------------------------------------------------------------------
    // Unity functions
    //---------------------------------------------------------------------

    void Start()
    {
        InitPlayFab();

        StartCoroutine(WaitThenLogin());
    }

    IEnumerator WaitThenLogin()
    {
        // Guest sessions never auto-connect here, even when AutoLogin is set.
        if (LoginInstanceUi.AutoLogin && !ApplicationManager.Instance.IsLoggedInAsGuest)
        {
            TORBENIADebug.Log("GooglePlayLogin.WaitThenLogin() - Auto login and not logged in as guest. Auto-connecting to G+");
            // Sign-in starts only after the coroutine resumes from this yield on the shard
            // manager's internet-connection value.
            yield return ShardManager.Instance.ConnectedToInternet;
            ConnectToGooglePlay();
        }
        else
        {
            LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.PressLoginToStartPlaying);
        }
    }

    public void ConnectToGooglePlay()
    {
        TORBENIADebug.Log("GooglePlayLogin.ConnectToGooglePlay() - Connecting to GooglePlay...");

        // The guest and Google buttons are disabled for the whole attempt, and nothing in this
        // file enables them again.
        LoginInstanceUi.ShowContinueAsGuestButton(false);
        LoginInstanceUi.ShowRegisterAsGuestButton(false);
        LoginInstanceUi.EnableGooglePlusButtonInteraction(false);

        // A QuickGoogleLogin must exist in the scene, because FindObjectOfType returns null when
        // none is found and the next line would then throw.
        _quickGoogleLogin = FindObjectOfType<QuickGoogleLogin>();
        // The callbacks are assigned with =, not +=, so they replace any earlier handlers;
        // LinkAccount assigns the same three fields, and if it uses the same component, whichever
        // assigns last receives the results.
        _quickGoogleLogin.OnSignedIn = OnSignedIn;

        _quickGoogleLogin.OnTokenObtained = OnTokenObtained;

        _quickGoogleLogin.OnFriendsLoaded = OnFriendsLoaded;


        // Stays set until OnTokenObtained clears it.
        PlayerDataManager.Instance.GoogleLoginAttempt = true;
        _quickGoogleLogin.SignIn();

        LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.ConnectingToGooglePlay);
    }

    private void OnSignedIn(bool successful)
    {
        if (successful)
        {
            // Enables automatic connection for later visits to this screen, since WaitThenLogin
            // checks this flag.
            LoginInstanceUi.AutoLogin = true;

            LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.ObtainingFriends);

            TORBENIADebug.Log("GooglePlayLogin.OnSignedIn - Getting friends...");
            // The friends load is the next step of the chain, and OnFriendsLoaded then requests
            // the token, so a token is never asked for before friends have loaded.
            _quickGoogleLogin.LoadFriends();

        }
        else
        {
            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConnectionFailed
                , WarningScreensUI.WarningMessageKeys.FailedGPGConnection
                , WarningScreensUI.WarningMessageKeys.PleaseTryLater
                , WarningScreensUI.APPLICATIONQUIT_BUTTONINFO
                );
        }
    }


    private void OnTokenObtained(string token)
    {
        // Marked as logged in once the Google token arrives, before the game-service login it
        // starts has returned.
        ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.LoggedIn;

        LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.ConnectingToGameDataService);

        PlayerDataManager.Instance.GoogleLoginAttempt = false;
        PlayFabLoginWithGoogleAccount(token);
    }

    private void OnFriendsLoaded(IUserProfile[] friends)
    {
        // An empty friends array still gives an empty list, and the token request below runs
        // either way.
        List<FriendAccountData> data = new List<FriendAccountData>();

        foreach (IUserProfile friend in friends)
        {
            FriendAccountData newFriendUpload = new FriendAccountData();
            newFriendUpload.DisplayName = friend.userName;
            newFriendUpload.Id = friend.id;
            // These entries carry only the Google id and name, and the status marks that the
            // matching PlayFab id still has to be looked up.
            newFriendUpload.Status = FriendAccountData.FriendAccountStatus.RequirePlayFabId;

            data.Add(newFriendUpload);
        }

        FriendsManager.Instance.AddAccountFriends(data);

        _quickGoogleLogin.GetToken();
    }

    /// <summary>
    /// Moves the UI and connection state to disconnected and shows the same warning as a failed
    /// sign-in.
    /// </summary>
    public void OnConnectionSuspended(string reason)
    {
        TORBENIADebug.LogFormat("GooglePlayLogin.OnConnectionSuspended - Player disconnected: {0}", reason);
        LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.DisconnectedFromGooglePlay);
        ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.Disconnected;
        UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConnectionFailed
            , WarningScreensUI.WarningMessageKeys.FailedGPGConnection
            , WarningScreensUI.WarningMessageKeys.PleaseTryLater
            , WarningScreensUI.APPLICATIONQUIT_BUTTONINFO
            );

    }

}
