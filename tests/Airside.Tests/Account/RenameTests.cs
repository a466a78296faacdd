/*
 * Covers the rename screen shown when the parent service refused a returning guest's name. A valid
 * new name leads on to the logged-in screen. Names are checked for length, wording and whether
 * they are taken. A rename the parent service refuses ends with a quit warning. Every test goes
 * through LogInWithARefusedName, which seeds the refused guest and a second account, then waits
 * for the rename screen with Done disabled and the logged-in screen hidden.
 */
using System;
using System.Linq;
using PlayFab.Server;
using Xunit;

namespace Airside.Tests.Account
{
    /// <summary>The rename a parent's answer asks for (ChangeNameUI, PlayerDataManager.RenameUser).</summary>
    [Collection("Engine")]
    public class RenameTests : IDisposable
    {
        public RenameTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        static ChangeNameUI ChangeName
        {
            get { return UIManager.Instance.ChangeNameUIInstance; }
        }

        /// <summary>A returning guest whose name the parent service refused logs in: the rename screen comes first.</summary>
        static void LogInWithARefusedName(bool knownToParentService = true)
        {
            Returning.Guest(daysAgo: 3, status: "ApprovedWithProfanity", knownToParentService: knownToParentService);
            // A second account holds SkyPilot, so a name that differs from it only in case can be
            // checked as taken.
            PlayFabServer.SeedAccount("another-guest", "SkyPilot");
            Assert.True(Returning.Continue(() => ChangeName.ChangeNameUIIsShowing));
            Assert.False(ChangeName.DoneButton.interactable);
            Assert.False(UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing);
        }

        [Fact]
        public void ARefusedNameIsChangedBeforeTheLoggedInScreen()
        {
            LogInWithARefusedName();

            Program.Do("type UsernameInputField CaptainAce");
            // The ok image shows once the typed name passes every check.
            Assert.True(ChangeName.UsernameOkImage.enabled);
            Program.Do("click ChangeNameUI/DoneButton");
            // Done sends the rename, and the logged-in screen appearing afterwards shows that it
            // completed.
            Assert.True(World.WaitUntil(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing));

            Assert.False(ChangeName.ChangeNameUIIsShowing);
            Assert.Equal("CaptainAce", PlayerDataManager.Instance.DisplayName);
            Assert.Equal("Logged in as CaptainAce", UIManager.Instance.LoggedInUIInstance.LoggedInText.text);
            // One new-name mail goes to the parent service. The used-up names hold the new name in
            // lower case but not the refused one.
            Assert.Single(ParentViewService.SentMails.Where(mail => mail.Kind == "new_username"));
            Assert.Contains("captainace", PlayerDataManager.Instance.UsedUpNames);
            Assert.DoesNotContain("captainzed", PlayerDataManager.Instance.UsedUpNames);
        }

        [Fact]
        public void NamesAreSixToTwentyLettersCleanAndFree()
        {
            LogInWithARefusedName();

            // Each row is typed in turn and must leave Done disabled with its own message. Pilot
            // has 5 letters and CaptainOfTheNorthWind has 21. SKYPILOT matches the other account
            // apart from case, and the player's current name also counts as taken.
            foreach (var name in new[]
            {
                new { Typed = "Pilot", Error = "Names need at least 6 letters." },
                new { Typed = "CaptainOfTheNorthWind", Error = "Names can have at most 20 letters." },
                new { Typed = "Captain5hit", Error = "Please pick a nicer name." },
                new { Typed = "SKYPILOT", Error = "That name is taken." },
                new { Typed = "CaptainZed", Error = "That name is taken." },
            })
            {
                Program.Do("type UsernameInputField " + name.Typed);
                Assert.Equal(name.Error, ChangeName.UsernameErrorMessageLabel.Text);
                Assert.False(ChangeName.DoneButton.interactable, name.Typed);
                Assert.False(ChangeName.UsernameOkImage.enabled, name.Typed);
            }

            // Captain_Ace20 has 13 characters, including an underscore and digits, and is
            // accepted: the error clears and Done becomes enabled.
            Program.Do("type UsernameInputField Captain_Ace20");
            Assert.Equal(string.Empty, ChangeName.UsernameErrorMessageLabel.Text);
            Assert.True(ChangeName.DoneButton.interactable);
        }

        [Fact]
        public void ARenameTheParentServiceRefusesEndsWithTheQuitWarning()
        {
            // The parent service has no record of this player, so it refuses the new-name notice.
            LogInWithARefusedName(knownToParentService: false);

            Program.Do("type UsernameInputField CaptainAce");
            Program.Do("click ChangeNameUI/DoneButton");
            WarningScreensUI warning = UIManager.Instance.WarningScreensInstance;
            Assert.True(World.WaitUntil(() => warning.IsShowing));

            // The rename warning shows with a Quit button, the rename screen closes and the
            // display name stays the seeded one.
            Assert.True(warning.IsShowingScreen(WarningScreensUI.WarningTitles.UserNotRenamed));
            Assert.Equal("Quit", warning.firstButton.GetComponentInChildren<Localise>().Text);
            Assert.False(ChangeName.ChangeNameUIIsShowing);
            Assert.Equal(Game.Name, PlayerDataManager.Instance.DisplayName);
        }
    }
}
