/*
 * Covers the login paths: registering as a guest, continuing as a returning guest, Google sign-in
 * and the auto-login toggle. Each test presses login buttons through Do, often calls Relaunch to
 * play a second launch on the same device, and checks PlayerPrefs, PlayerDataManager,
 * ApplicationManager and the PlayFabServer accounts. Across a relaunch, comparing PlayFabId values
 * shows whether the same account came back. Every test starts from World.Reset and ends with
 * Program.Shutdown.
 */
using System;
using PlayFab.Server;
using UnityEngine;
using Xunit;
using static Airside.Tests.Game;

namespace Airside.Tests.Start
{
    /// <summary>Guest and Google logins, the auto-login toggle, and the chain after a login.</summary>
    [Collection("Engine")]
    public class LoginTests : IDisposable
    {
        public LoginTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        /// <summary>
        /// FindObjectOfType runs on every access, so after a relaunch this finds the new login
        /// screen.
        /// </summary>
        private static LoginUI Login
        {
            get { return UnityEngine.Object.FindObjectOfType<LoginUI>(); }
        }

        [Fact]
        public void GuestRegisterRunsThePostLoginChainToTheFirstPhotonConnect()
        {
            Boot();
            RegisterGuest();

            string playFabId = PlayerDataManager.Instance.PlayFabId;
            // The account must exist on the server, and the Photon token must be valid for it.
            Assert.True(PlayFabServer.AccountExists(playFabId));
            Assert.True(PlayFabServer.IsPhotonTokenValid(playFabId, PlayerDataManager.Instance.PhotonAuthenticationToken));
            Assert.True(ApplicationManager.Instance.IsLoggedInAsGuest);
            // The flag is stored in PlayerPrefs as the string "True".
            Assert.Equal("True", PlayerPrefs.GetString("IsLoggedWithGuestAccount"));
            // A newly registered guest has no character yet, so the game is marked to go to
            // character creation.
            Assert.True(GameManager.Instance.GoToCharacterCreation);
            Assert.True(PhotonNetwork.insideLobby);
            // The chain after login ends inside the Photon lobby.
            Assert.Equal(GameConstants.ConnectionState.ConnectedToPhoton, ApplicationManager.Instance.ConnectionState);
        }

        [Fact]
        public void GoogleSignInLogsInWithTheGoogleAccountAndTurnsAutoLoginOn()
        {
            Boot();
            Do("click GooglePlusLoginButton");
            // A new Google account goes straight to character creation.
            Until(() => Scene == "CharacterCreation");

            string playFabId = PlayerDataManager.Instance.PlayFabId;
            Assert.True(PlayFabServer.IsPhotonTokenValid(playFabId, PlayerDataManager.Instance.PhotonAuthenticationToken));
            Assert.False(ApplicationManager.Instance.IsLoggedInAsGuest);
            Assert.Equal("True", PlayerPrefs.GetString("AUTO_LOGIN_FLAG"));

            // Next launch: the toggle reads on and Google sign-in starts by itself, to the same player.
            Relaunch();
            // Nothing is clicked here. PlayFabId turning non-null shows that sign-in started on
            // its own, and it must be the same account as before.
            Assert.True(Login.AutoLoginToggleButton.isOn);
            Until(() => PlayerDataManager.Instance.PlayFabId != null);
            Assert.False(ApplicationManager.Instance.IsLoggedInAsGuest);
            Assert.Equal(playFabId, PlayerDataManager.Instance.PlayFabId);
        }

        [Fact]
        public void AutoLoginToggleIsKeptButAGuestWhoTurnedItOnIsOfferedContinue()
        {
            Boot();
            Do("toggle AutoLoginToggleButton");
            // Turning the toggle on writes the flag at once, before any login happens.
            Assert.Equal("True", PlayerPrefs.GetString("AUTO_LOGIN_FLAG"));

            // A guest who turned auto-login on is offered Continue on the next launch, not Google sign-in.
            Do("click GuestRegisterButton");
            // The test only waits for the account id, not for the whole chain after login.
            Until(() => PlayerDataManager.Instance.PlayFabId != null);
            Relaunch();
            // Two seconds give an automatic Google sign-in time to start; the PlayFabId that is
            // still null shows that none did.
            World.Wait(2f);
            Assert.True(Login.AutoLoginToggleButton.isOn);
            Assert.Null(PlayerDataManager.Instance.PlayFabId);
            // The returning guest sees Continue instead of Register.
            Assert.True(Login.GuestLoginButton.gameObject.activeInHierarchy);
            Assert.False(Login.GuestRegisterButton.gameObject.activeInHierarchy);
        }

        [Fact]
        public void GuestContinueReturnsToTheSameAccount()
        {
            Boot();
            RegisterGuest();
            string playFabId = PlayerDataManager.Instance.PlayFabId;

            Relaunch();
            Do("click GuestLoginButton");
            // Continue leads to character creation again because this account never made a
            // character.
            Until(() => Scene == "CharacterCreation");
            Assert.Equal(playFabId, PlayerDataManager.Instance.PlayFabId);
        }
    }
}
