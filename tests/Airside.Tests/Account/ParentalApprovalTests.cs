/*
 * Drives returning guest accounts through the parental approval rules. An account past its
 * approval time is deleted, or kept but disconnected when the parent service cannot confirm it.
 * Due reminders send a single mail, and approved accounts are left alone. The feature warning
 * counts whole days left, and the math gate opens the parent page only for the right sum. Each
 * test seeds a guest of a given age and approval status, continues the login until a condition
 * holds, then checks the warning screens, the mails recorded by ParentViewService, the server
 * accounts and player preferences.
 */
using System;
using System.Linq;
using PlayFab.Server;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Account
{
    /// <summary>Parental approval (time-up deletion, reminders, feature warnings, math gate).</summary>
    [Collection("Engine")]
    public class ParentalApprovalTests : IDisposable
    {
        public ParentalApprovalTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        static WarningScreensUI Warning
        {
            get { return UIManager.Instance.WarningScreensInstance; }
        }

        /// <summary>
        /// Filters to one kind of mail, so other mail sent during the login does not change the
        /// counts.
        /// </summary>
        static ParentViewMail[] Mails(string kind)
        {
            return ParentViewService.SentMails.Where(mail => mail.Kind == kind).ToArray();
        }

        [Fact]
        public void ReturningGuestPastTheApprovalTimeIsDeleted()
        {
            // Reminders at 7 and 14 days, then 7 days more: after 21 days the account goes.
            string id = Returning.Guest(daysAgo: 22, status: "Unapproved");

            // The result of continuing is asserted, so a warning that never appears fails here
            // instead of at the checks below.
            Assert.True(Returning.Continue(() => Warning.IsShowing));

            Assert.True(Warning.IsShowingScreen(WarningScreensUI.WarningTitles.AccountNotApproved));
            Assert.Equal("Your time to get a parent's approval is over.", Warning.warningMessage2.Text);
            Assert.Equal("Quit", Warning.firstButton.GetComponentInChildren<Localise>().Text);
            // Exactly one deletion mail is sent, the server account is gone and the stored guest
            // id is removed from the device.
            Assert.Single(Mails("account_deleted"));
            Assert.False(PlayFabServer.AccountExists(id));
            Assert.False(PlayerPrefs.HasKey("GuestCustomId"));
        }

        [Fact]
        public void TimeUpTheParentServiceCannotConfirmKeepsTheAccountButEndsThePlay()
        {
            string id = Returning.Guest(daysAgo: 22, status: "Unapproved", knownToParentService: false);

            Assert.True(Returning.Continue(() => Warning.IsShowing));

            Assert.True(Warning.IsShowingScreen(WarningScreensUI.WarningTitles.AccountNotApproved));
            // Here play ends with a disconnect, while the server account and the stored guest id
            // both remain.
            Assert.Equal(GameConstants.ConnectionState.Disconnected, ApplicationManager.Instance.ConnectionState);
            Assert.True(PlayFabServer.AccountExists(id));
            Assert.True(PlayerPrefs.HasKey("GuestCustomId"));
        }

        [Fact]
        public void DueRemindersSendOneMailWithTheDaysLeftThenNoMore()
        {
            // 15 days in: the 7- and 14-day reminders are both due; 21 - 14 = 7 days are left.
            Returning.Guest(daysAgo: 15, status: "Unapproved");

            // Once the service has the mail, both reminders are marked sent on this device.
            const string bothSent = "{\"6048000000000\":true,\"12096000000000\":true}";
            // The keys are the two reminder offsets as 100-nanosecond ticks: 7 × 86,400 s ×
            // 10,000,000 = 6,048,000,000,000 for 7 days, and twice that for 14.
            Assert.True(Returning.Continue(() => PlayerPrefs.GetString("AccountStatusParentEmailData") == bothSent));

            Assert.Equal("CaptainZed still needs your consent: 7 days left.", Mails("time_left_reminder").Single().Text);
            // Calling the reminder again by hand must not send a second mail. The bounded wait has
            // to run out without one arriving.
            PlayerDataManager.Instance.ParentReminder();
            Assert.False(World.WaitUntil(() => Mails("time_left_reminder").Length > 1, 2));
        }

        [Fact]
        public void AnApprovedAccountIsNeitherRemindedNorDeleted()
        {
            string id = Returning.Guest(daysAgo: 30, status: "Approved");

            Assert.True(Returning.Continue(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing));

            // Even 30 days in, well past the 21-day limit, neither a warning nor a reminder may
            // appear during the bounded wait.
            Assert.False(World.WaitUntil(() => Warning.IsShowing || Mails("time_left_reminder").Length > 0, 2));
            Assert.False(PlayerDataManager.Instance.IsTimeUp);
            Assert.True(PlayFabServer.AccountExists(id));
        }

        [Fact]
        public void FeatureUnavailableWarningCountsWholeDaysLeft()
        {
            // 19.5 days in, 1.5 days are left: one whole day, told in the singular.
            Returning.Guest(daysAgo: 19.5, status: "Unapproved");
            Assert.True(Returning.Continue(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing));

            FeatureUnavailableWarningScreen.ShowFeatureUnavailableWarning();

            Assert.True(Warning.IsShowingScreen(WarningScreensUI.WarningTitles.FeatureUnavailable));
            Assert.Equal("This needs a parent's approval.", Warning.warningMessage1.Text);
            // The days left are rounded down, so 1.5 days gives 1, not 2.
            Assert.Equal("1 day left to approve.", Warning.warningMessage2.Text);
            // Clicking the first button must close the warning.
            Program.Do("click WarningScreensUI/firstButton");
            Assert.False(Warning.IsShowing);
        }

        [Fact]
        public void MathGateOpensThePageOnlyForTheRightAnswer()
        {
            Returning.Guest(daysAgo: 3, status: "Approved");
            Assert.True(Returning.Continue(() => UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing));
            MathGateUI gate = UIManager.Instance.MathGateUIInstance;

            Program.Do("click LoggedInUI/ShowParentViewMathGateButton");
            Assert.True(gate.Background.activeInHierarchy);
            // Submit stays disabled until something is typed.
            Assert.False(gate.SubmitButton.interactable);

            // A wrong number and a non-number are both wrong: a fresh sum, the field emptied, the hint shown.
            foreach (string wrong in new[] { (Answer() + 1).ToString(), "abc" })
            {
                // Log collects what the program logs during the action. An OpenURL entry would
                // mean the parent page was opened.
                string log = Returning.Log(() => Program.Do("type MathGateUI/InputText " + wrong));
                // Typing anything enables Submit, even text that is not a number.
                Assert.True(gate.SubmitButton.interactable);
                log += Returning.Log(() => Program.Do("click MathGateUI/SubmitButton"));
                Assert.DoesNotContain("OpenURL", log);
                // After a wrong answer the gate stays open, with the feedback shown and the field
                // emptied.
                Assert.True(gate.Background.activeInHierarchy);
                Assert.True(gate.FeedbackText.gameObject.activeSelf);
                Assert.Equal(string.Empty, gate.InputText.text);
            }

            string opened = Returning.Log(() =>
            {
                // Answer is read again here because each wrong try drew a fresh sum.
                Program.Do("type MathGateUI/InputText " + Answer());
                Program.Do("click MathGateUI/SubmitButton");
            });
            // The right answer opens the parent view page and closes the gate.
            Assert.Contains("OpenURL: https://www.kids-world.example/parent-view/", opened);
            Assert.False(gate.Background.activeInHierarchy);
        }

        /// <summary>The answer to the sum the gate shows, never below zero.</summary>
        static int Answer()
        {
            int result = Game.MathGateAnswer();
            // A negative answer fails the test, with the sum's text as the message.
            Assert.True(result >= 0, UIManager.Instance.MathGateUIInstance.MathText.text);
            return result;
        }
    }
}
