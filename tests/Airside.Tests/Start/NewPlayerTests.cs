/*
 * Tests the new-player wizard, from character creation through to the logged-in screen. That
 * covers choosing the body and hair, the name rules, the parent e-mail, the three agreements, the
 * consent mail to the parent and the first items. The wizard is driven through Do, using the names
 * of its buttons and fields. Outcomes are read from CharacterCreationFlow, PlayerDataManager,
 * ParentViewService and the inventory on PlayFabServer. One test registers a name from a second
 * account before Boot, and another stops ParentViewService halfway through, to show that nothing
 * is granted without it.
 */
using System;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Server;
using TORBENIA.Airside.CommonCode;
using Xunit;
using static Airside.Tests.Game;

namespace Airside.Tests.Start
{
    /// <summary>The character creation wizard, the name check, parental consent, first items.</summary>
    [Collection("Engine")]
    public class NewPlayerTests : IDisposable
    {
        public NewPlayerTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        private static CharacterCreationFlow Flow
        {
            // This reads the wizard's current singleton on each access.
            get { return CharacterCreationFlow.Instance; }
        }

        [Fact]
        public void NewGuestMakesAGirlWithTheChosenHairAndGetsFirstItemsAfterParentConsent()
        {
            Boot();
            RegisterGuest();
            // The steps are: choose girl, next, choose a hair style, next, enter name and parent
            // e-mail, tick all three agreements, next, then start from the welcome screen.
            Do("click GirlButton", "click nextScreenButton", "click Avatar_Crown_3",
               "click nextScreenButton", "type NameInputField Skyler", "type ParentEmailInputField Mum@Example.com",
               "toggle termsOfUseToggle", "toggle privacyPracticesToggle", "toggle airsideRulesToggle",
               "click nextScreenButton", "click WelcomeScreenStartPlayButton");
            Until(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing);

            string playFabId = PlayerDataManager.Instance.PlayFabId;
            Assert.Equal("Skyler", PlayerDataManager.Instance.DisplayName);
            Assert.Equal("mum@example.com", PlayerDataManager.Instance.ParentEmail);
            // The account stays Unapproved until the parent gives consent.
            Assert.Equal(ApprovalStatus.Unapproved, PlayerDataManager.Instance.AccountStatusData.ApprovalStatus);
            // The flag is cleared once a character exists, so later logins skip the wizard.
            Assert.False(GameManager.Instance.GoToCharacterCreation);
            Assert.Contains(ParentViewService.SentMails, mail => mail.PlayerId == playFabId && mail.To == "mum@example.com" && mail.Kind == "consent_request");
            // The girl's items in every slot, with the second hair style's girl hair.
            Assert.Contains("Avatar_Crown_4", PlayFabServer.GetInventoryItemIds(playFabId));
            // The hair picked with the Avatar_Crown_3 button ends up in the inventory as
            // Avatar_Crown_4, and Avatar_Crown_2 must not be there.
            Assert.Contains("Avatar_Face_2", PlayFabServer.GetInventoryItemIds(playFabId));
            Assert.DoesNotContain("Avatar_Crown_2", PlayFabServer.GetInventoryItemIds(playFabId));
        }

        [Fact]
        public void NameStepRefusesEmptyShortLongRudeAndTakenNames()
        {
            // Another player took a name before this one starts.
            PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { TitleId = GameSettings.PLAYFAB_TITLE_ID, CustomId = "another-device", CreateAccount = true },
                login => PlayFabClientAPI.RunCloudScript(new RunCloudScriptRequest { ActionId = "AddNewUsername", Params = new object[] { "TakenName" } }, null, null), null);
            // The short wait lets the other device's login and its AddNewUsername call finish
            // before this player boots.
            World.Wait(0.2f);
            Boot();
            RegisterGuest();
            ToNameStep();

            // Each pair holds a name and the error term expected for it; null means the name is
            // accepted. "Pilot" has 5 letters and is too short, and "" is too short as well.
            // "ThisNameIsFarTooLong1" has 21 characters and is too long, while
            // "TwentyLettersNameAbc" has 20 and is accepted. "TAKENNAME" is unavailable even
            // though it was registered as "TakenName".
            foreach (var name in new[] {
                Tuple.Create("Pilot", "UsernameTooShort"), Tuple.Create("", "UsernameTooShort"),
                Tuple.Create("ThisNameIsFarTooLong1", "UsernameTooLong"), Tuple.Create("Sh1tHead", "UsernameInappropriate"),
                Tuple.Create("TAKENNAME", "UsernameUnavailable"), Tuple.Create("TwentyLettersNameAbc", (string)null) })
            {
                Do("type NameInputField " + name.Item1);
                Assert.Equal(name.Item2, Flow.usernameErrorMessageLabel.LocalisationTerm);
                // The OK image shows only when the error term is null.
                Assert.Equal(name.Item2 == null, Flow.userNameOkImage.enabled);
                // Next stays disabled even for a good name, because the e-mail and the agreements
                // are still missing.
                Assert.False(Flow.nextScreenButton.interactable);
            }
        }

        [Fact]
        public void NextNeedsAGoodNameAParentEmailAndAllThreeAgreements()
        {
            Boot();
            RegisterGuest();
            ToNameStep();
            // Everything is filled in except that "parent@" is not a valid address.
            Do("type NameInputField " + Name, "type ParentEmailInputField parent@", "toggle termsOfUseToggle",
               "toggle privacyPracticesToggle", "toggle airsideRulesToggle");
            Assert.False(Flow.nextScreenButton.interactable);
            Assert.Equal("ParentEmailInvalid", Flow.parentEmailErrorMessageLabel.LocalisationTerm);

            Do("type ParentEmailInputField " + ParentEmail);
            Assert.True(Flow.nextScreenButton.interactable);

            // Unticking a single agreement disables Next again.
            Do("toggle privacyPracticesToggle");
            Assert.False(Flow.nextScreenButton.interactable);
            // With all three ticked once more, a name that is too short still keeps Next disabled.
            Do("toggle privacyPracticesToggle", "type NameInputField Pilot");
            Assert.False(Flow.nextScreenButton.interactable);
        }

        [Fact]
        public void WithoutTheParentServiceNoNameOrItemsAreGiven()
        {
            Boot();
            RegisterGuest();
            ToNameStep();
            Do("type NameInputField " + Name, "type ParentEmailInputField " + ParentEmail, "toggle termsOfUseToggle",
               "toggle privacyPracticesToggle", "toggle airsideRulesToggle", "click nextScreenButton");
            // The parent service is stopped after the wizard's last step and before Start.
            ParentViewService.Stop();
            Do("click WelcomeScreenStartPlayButton");
            WarningScreensUI warning = UIManager.Instance.WarningScreensInstance;
            Until(() => warning.IsShowing);

            // Without the service the player gets the UserNotConfirmed warning and the wizard
            // stops.
            Assert.True(warning.IsShowingScreen(WarningScreensUI.WarningTitles.UserNotConfirmed));
            // No items, no display name and no logged-in screen follow.
            Assert.Empty(PlayFabServer.GetInventoryItemIds(PlayerDataManager.Instance.PlayFabId));
            Assert.True(string.IsNullOrEmpty(PlayerDataManager.Instance.DisplayName));
            Assert.False(UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing);
        }
    }
}
