/*
 * Runs the start of the game: boot, the login screen, the title data and the ApplicationVersion
 * gate. It drives the UI through the Game helpers and then checks the managers, the device files
 * and the PlayFabServer title data. xUnit builds a new instance for each test, so the constructor
 * resets the world before each one and Dispose shuts the program down after it. The Engine
 * collection stops these classes from running in parallel over that shared world. The version
 * tests write ApplicationVersion into the title data either before Boot, so the first read sees
 * it, or between calls to GetTitleData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab.ClientModels;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Airside.Tests.Game;

namespace Airside.Tests.Start
{
    /// <summary>Boot, game data and the application version gate.</summary>
    [Collection("Engine")]
    public class BootTests : IDisposable
    {
        public BootTests()
        {
            // Every test starts from this reset, so no state from an earlier test carries over.
            World.Reset();
        }

        public void Dispose()
        {
            // xUnit calls this after each test, whether it passed or failed.
            Program.Shutdown();
        }

        [Fact]
        public void BootShowsTheLoginAndTheLoginLoadsTheGameData()
        {
            Boot();
            ApplicationManager application = ApplicationManager.Instance;
            // Unity moves objects marked DontDestroyOnLoad into this scene, and that is why the
            // same instance is still there after the login below.
            Assert.Equal("DontDestroyOnLoad", application.gameObject.scene.name);
            LoginUI login = UnityEngine.Object.FindObjectOfType<LoginUI>();
            // On a fresh device only the register button shows; LoginTests shows Continue taking
            // its place once a guest has registered.
            Assert.True(login.GuestRegisterButton.gameObject.activeInHierarchy);
            Assert.False(login.GuestLoginButton.gameObject.activeInHierarchy);
            Assert.False(UIManager.Instance.LoadingScreenUIInstance.IsShowing);
            // The label is "v", then Application.version, then the environment suffix, with no
            // separator between them.
            Assert.Equal("v" + Application.version + GameSettings.ENVIRONMENT_VERSION_SUFFIX,
                UnityEngine.Object.FindObjectOfType<VersionElementUI>().GetComponent<Text>().text);

            RegisterGuest();

            // Title data, the catalog (also saved on the device) and every store came before the
            // lobby; the managers outlived the boot scene.
            Assert.Same(application, ApplicationManager.Instance);
            // This item can only be found once the catalog has been loaded into the
            // VersionManager.
            Assert.NotNull(VersionManager.Instance.GetCatalogItemById("Avatar_Crown_1"));
            // The catalog is also written to Catalog.txt under persistentDataPath.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Catalog.txt")));
            foreach (string store in new[] { "Store_Shirts", "Store_Crowns", "Store_VendingMachine01", "Generic_Store" })
            {
                // Each of the four stores must have a non-empty cached item list.
                Assert.NotEmpty(VersionManager.Instance.GetCachedStoreInfo(store));
            }
        }

        [Fact]
        public void NewerApplicationVersionStopsTheLoginWithTheVersionWarning()
        {
            // The remote version is set before Boot, so the first title data read already sees it.
            PlayFabServer.SetTitleData("ApplicationVersion", "1.0.1");
            Boot();
            Do("click GuestRegisterButton");
            WarningScreensUI warning = UIManager.Instance.WarningScreensInstance;
            Until(() => warning.IsShowing);
            // The extra three seconds show that the flow stays stopped and does not move on after
            // the warning appears.
            World.Wait(3f);

            Assert.True(warning.IsShowingScreen(WarningScreensUI.WarningTitles.VersionMismatchTitle));
            Assert.Equal(WarningScreensUI.WarningMessageKeys.VersionMismatchText.ToString(), warning.warningMessage1.LocalisationTerm);
            // The player is connected to PlayFab only: there is no Photon token, no Photon
            // connection and no change of scene.
            Assert.Equal(GameConstants.ConnectionState.ConnectedToPlayFab, ApplicationManager.Instance.ConnectionState);
            Assert.Null(PlayerDataManager.Instance.PhotonAuthenticationToken);
            Assert.False(PhotonNetwork.connected);
            Assert.Equal("Boot", Scene);
        }

        [Fact]
        public void VersionCheckComparesEachNumberAndRefusesBadVersions()
        {
            // An older remote version lets the login through (an equal one does in every other test).
            PlayFabServer.SetTitleData("ApplicationVersion", "0.9.12");
            // With an older remote version the whole login still completes.
            Boot();
            RegisterGuest();

            var answers = new Dictionary<string, string>();
            foreach (string remote in new[] { "0.9.12", "1.0.10", "1.1.0", "2.0.0", "1.0", "v1.0.0" })
            {
                // The answer goes back to null for each version, so a previous "ok" can't meet the
                // Until below.
                string answer = null;
                PlayFabServer.SetTitleData("ApplicationVersion", remote);
                // On success the callback records "ok"; on failure it records the error's
                // ToString, which the asserts compare with the error names.
                VersionManager.Instance.GetTitleData(catalog => answer = "ok", error => answer = error.ToString());
                Until(() => answer != null);
                answers[remote] = answer;
            }

            // A second run through the stores answers too.
            Assert.Equal("ok", answers["0.9.12"]);
            // 1.0.10, 1.1.0 and 2.0.0 are all newer than the app's version, so they are refused as
            // wrong.
            Assert.Equal("WrongApplicationVersion", answers["1.0.10"]);
            Assert.Equal("WrongApplicationVersion", answers["1.1.0"]);
            Assert.Equal("WrongApplicationVersion", answers["2.0.0"]);
            // "1.0" has only two parts and "v1.0.0" has a letter in it, so both are invalid rather
            // than just newer.
            Assert.Equal("InvalidRemoteApplicationVersion", answers["1.0"]);
            Assert.Equal("InvalidRemoteApplicationVersion", answers["v1.0.0"]);
        }
    }
}
