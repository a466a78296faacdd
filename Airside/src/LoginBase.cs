using System;
using System.Collections.Generic;

using PlayFab;
using PlayFab.ClientModels;

using UnityEngine;

/// <summary>
/// Base of the platform logins: sets PlayFab up, logs in with a guest account (LoginUI's guest
/// buttons) or a Google token, then runs the steps after any PlayFab login up to the first Photon
/// connect: player id, game data and version check, Photon token, membership, user data, world
/// state. The lobby join (ShardManager.OnJoinedLobby) takes it on from there.
/// </summary>
public class LoginBase : MonoBehaviour
{
    // The guest's PlayFab custom id, made on Register and reused on Continue.
    private const string GUEST_CUSTOM_ID_KEY = "GuestCustomId";

    public LoginUI LoginInstanceUi;

    protected void InitPlayFab()
    {
        PlayFabSettings.TitleId = GameSettings.PLAYFAB_TITLE_ID;
        TORBENIADebug.LogFormat("LoginBase.InitPlayFab - Title id: {0}", PlayFabSettings.TitleId);
    }

    /// <summary>
    /// LoginUI's Register button: a new guest account under a new custom id.
    /// </summary>
    public void RegisterAsGuest()
    {
        string customId = Guid.NewGuid().ToString("N");
        PlayerPrefs.SetString(GUEST_CUSTOM_ID_KEY, customId);
        PlayFabLoginAsGuest(customId, true);
    }

    /// <summary>
    /// LoginUI's Continue button: the guest account made on this device before.
    /// </summary>
    public void ContinueAsGuest()
    {
        PlayFabLoginAsGuest(PlayerPrefs.GetString(GUEST_CUSTOM_ID_KEY), false);
    }

    protected void PlayFabLoginWithGoogleAccount(string token)
    {
        PlayFabClientAPI.LoginWithGoogleAccount(new LoginWithGoogleAccountRequest()
        {
            AccessToken = token,
            CreateAccount = true
        },
        OnPlayFabLoginSuccess,
        error =>
        {
            TORBENIADebug.LogErrorFormat("LoginBase.PlayFabLoginWithGoogleAccount - Error: {0}", error.ErrorMessage);
            LoginInstanceUi.EnableGooglePlusButtonInteraction(true);
            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConnectionFailed
                , WarningScreensUI.WarningMessageKeys.LoginToGooglePlayFailed
                , WarningScreensUI.WarningMessageKeys.PleaseTryLater
                , WarningScreensUI.HIDEWARNING_OK_BUTTONINFO);
        });
    }

    private void PlayFabLoginAsGuest(string customId, bool createAccount)
    {
        TORBENIADebug.LogFormat("LoginBase.PlayFabLoginAsGuest - Custom id: {0}, create account: {1}", customId, createAccount);

        LoginInstanceUi.ShowRegisterAsGuestButton(false);
        LoginInstanceUi.ShowContinueAsGuestButton(false);
        LoginInstanceUi.ShowConnectionButtons(false);
        LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.ConnectingToGameDataService);

        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest()
        {
            CustomId = customId,
            CreateAccount = createAccount
        },
        result =>
        {
            ApplicationManager.Instance.IsLoggedInAsGuest = true;
            ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.LoggedIn;
            OnPlayFabLoginSuccess(result);
        },
        error =>
        {
            TORBENIADebug.LogErrorFormat("LoginBase.PlayFabLoginAsGuest - Error: {0}", error.ErrorMessage);
            // The guest buttons come back as LoginUI.Start chose them: Continue once an id exists.
            bool hasGuestAccount = PlayerPrefs.HasKey(GUEST_CUSTOM_ID_KEY) && !createAccount;
            LoginInstanceUi.ShowRegisterAsGuestButton(!hasGuestAccount);
            LoginInstanceUi.ShowContinueAsGuestButton(hasGuestAccount);
            LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.PressLoginToStartPlaying);
            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConnectionFailed
                , WarningScreensUI.WarningMessageKeys.LoginFailed
                , WarningScreensUI.WarningMessageKeys.PleaseTryLater
                , WarningScreensUI.HIDEWARNING_OK_BUTTONINFO);
        });
    }

    // Every PlayFab login ends here.
    private void OnPlayFabLoginSuccess(LoginResult result)
    {
        TORBENIADebug.LogFormat("LoginBase.OnPlayFabLoginSuccess - PlayFabId: {0}", result.PlayFabId);
        PlayerDataManager.Instance.PlayFabId = result.PlayFabId;
        ApplicationManager.Instance.ConnectionState = GameConstants.ConnectionState.ConnectedToPlayFab;

        // Title data, version check, catalog and stores, before any room reads them.
        LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.CheckingGameData);
        VersionManager.Instance.GetTitleData(OnGameDataChecked, OnGameDataCheckFailed);
    }

    private void OnGameDataChecked(List<CatalogItem> catalog)
    {
        TORBENIADebug.LogFormat("LoginBase.OnGameDataChecked - Catalog items: {0}. Getting the Photon token", catalog.Count);
        PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest()
        {
            PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID
        },
        OnPhotonAuthenticationTokenObtained,
        error =>
        {
            TORBENIADebug.LogErrorFormat("LoginBase.OnGameDataChecked - Error getting the Photon token: {0}", error.ErrorMessage);
            ShowLoginFailedWarning();
        });
    }

    private void OnGameDataCheckFailed(VersionManager.VersionManagerError error)
    {
        TORBENIADebug.LogErrorFormat("LoginBase.OnGameDataCheckFailed - {0}", error);

        // An application older than the one the title data asks for goes no further.
        if (error == VersionManager.VersionManagerError.WrongApplicationVersion)
        {
            UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.VersionMismatchTitle
                , WarningScreensUI.WarningMessageKeys.VersionMismatchText
                , WarningScreensUI.WarningMessageKeys.None
                , WarningScreensUI.APPLICATIONQUIT_BUTTONINFO);
            return;
        }

        UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConnectionFailed
            , WarningScreensUI.WarningMessageKeys.NoConnectionToServer
            , WarningScreensUI.WarningMessageKeys.PleaseTryLater
            , WarningScreensUI.APPLICATIONQUIT_BUTTONINFO);
    }

    private void OnPhotonAuthenticationTokenObtained(GetPhotonAuthenticationTokenResult result)
    {
        // ConnectToPhoton and every later reconnect send this token.
        PlayerDataManager.Instance.PhotonAuthenticationToken = result.PhotonCustomAuthenticationToken;

        // As on a reconnection (ShardManager.HandleReconnection): membership first, then user data.
        PlayerDataManager.Instance.HasMembershipActive();

        LoginInstanceUi.SetConnectionText(LoginUI.LoginConnectionText.GettingUserData);
        PlayerDataManager.Instance.GetUserDataOnLogin(OnUserDataObtained, () =>
        {
            TORBENIADebug.LogError("LoginBase.OnPhotonAuthenticationTokenObtained - Error getting the user data");
            ShowLoginFailedWarning();
        });
    }

    private void OnUserDataObtained()
    {
        WorldStateManager.Instance.GetWorldStateData();

        // ShardManager.OnJoinedLobby goes on to character creation or to the logged-in menu.
        LoginInstanceUi.SetConnectionText(GameManager.Instance.GoToCharacterCreation
            ? LoginUI.LoginConnectionText.CreatingANewCharacter
            : LoginUI.LoginConnectionText.ConnectingToGameService);
        TORBENIADebug.LogFormat("LoginBase.OnUserDataObtained - Connecting to Photon. New character: {0}", GameManager.Instance.GoToCharacterCreation);
        ShardManager.Instance.ConnectToPhoton();
    }

    private void ShowLoginFailedWarning()
    {
        UIManager.Instance.WarningScreensInstance.ShowWarning(WarningScreensUI.WarningTitles.ConnectionFailed
            , WarningScreensUI.WarningMessageKeys.LoginFailed
            , WarningScreensUI.WarningMessageKeys.PleaseTryLater
            , WarningScreensUI.APPLICATIONQUIT_BUTTONINFO);
    }
}
