/*
 * Checks the warning dialog through UIManager's shared WarningScreensUI instance, and the error
 * panel on an object of its own. One test reaches the dialog through a guest login that fails. The
 * others call ShowWarning directly with title, message, button and label keys, then read back the
 * localised texts, button layout and background alpha. The same dialog object is reused across
 * calls, so each call must reset the buttons and texts it does not use.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using W = WarningScreensUI;

namespace Airside.Tests.Services
{
    // The warning dialog (WarningScreensUI) and the localised error panel (ErrorMessagePanelUI).
    [Collection("Engine")]
    public class WarningDialogTests : IDisposable
    {
        public WarningDialogTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        /// <summary>
        /// An expression-bodied property, so each access reads the current UIManager instance.
        /// </summary>
        private static W Dialog => UIManager.Instance.WarningScreensInstance;

        [Fact]
        public void FailedGuestLoginShowsWarningThatOkCloses()
        {
            // A returning guest whose account is gone from the server.
            PlayerPrefs.SetString("IsLoggedWithGuestAccount", "True");
            // Both prefs are set before Boot, so they are already in place when the login screen
            // starts.
            PlayerPrefs.SetString("GuestCustomId", "no-such-guest");
            Game.Boot();
            Game.Do("click GuestLoginButton");
            // The login attempt completes over later frames, so the test waits up to 5 s for the
            // dialog.
            Assert.True(World.WaitUntil(() => Dialog.IsShowing, 5f));

            Assert.True(Dialog.IsShowingScreen(W.WarningTitles.ConnectionFailed));
            Assert.Equal("Connection failed", Dialog.warningTitle.Text);
            // The first message's term is the enum key's name, and its shown text is that term's
            // English translation.
            Assert.Equal(W.WarningMessageKeys.LoginFailed.ToString(), Dialog.warningMessage1.LocalisationTerm);
            Assert.Equal("Login failed.", Dialog.warningMessage1.Text);
            Assert.Equal("Please try again later.", Dialog.warningMessage2.Text);
            Assert.Equal("OK", Dialog.firstButton.GetComponentInChildren<Localise>().Text);
            // When only one button is given, the second one is hidden.
            Assert.False(Dialog.secondButton.gameObject.activeSelf);
            // No one is logged in, and Continue is offered again.
            Assert.Null(PlayerDataManager.Instance.PlayFabId);
            Assert.True(UnityEngine.Object.FindObjectOfType<LoginUI>().GuestLoginButton.gameObject.activeInHierarchy);

            Game.Do("click WarningScreensUI/firstButton");
            Assert.False(Dialog.IsShowing);
            // Closing deactivates the group object as well as clearing IsShowing.
            Assert.False(Dialog.warningGroup.gameObject.activeSelf);
        }

        [Fact]
        public void ButtonsAreLaidOutAndRewiredOnEachWarning()
        {
            Game.Boot();
            int retries = 0;
            // Retry goes in the first slot and the quit button in the second. The retries counter
            // lets a later check show that this handler was dropped.
            Dialog.ShowWarning(W.WarningTitles.ConnectionFailed, W.WarningMessageKeys.FailToJoinRoom, W.WarningMessageKeys.LetsRetry,
                new W.WarningScreenButtonInfo { Key = W.WarningButtonKeys.Retry, OnClick = () => retries++ }, W.APPLICATIONQUIT_BUTTONINFO);

            // With two buttons, the first sits at +BUTTON_X_OFFSET and the second at
            // -BUTTON_X_OFFSET, and they take the positive and negative sprites.
            Assert.Equal(W.BUTTON_X_OFFSET, Dialog.firstButton.transform.localPosition.x);
            Assert.Equal(-W.BUTTON_X_OFFSET, Dialog.secondButton.transform.localPosition.x);
            Assert.Same(Dialog.PositiveButtonSprite, Dialog.firstButton.GetComponent<Image>().sprite);
            Assert.Same(Dialog.NegativeButtonSprite, Dialog.secondButton.GetComponent<Image>().sprite);
            Assert.Equal("Quit", Dialog.secondButton.GetComponentInChildren<Localise>().Text);
            // With no alpha argument, the background alpha is 0.705.
            Assert.Equal(0.705f, Dialog.warningBackground.color.a);

            // The next warning reuses the first button: one centred button, and the earlier action is gone.
            Dialog.ShowWarning(W.WarningTitles.NoWifi, W.WarningMessageKeys.NotConnectedToWifi, W.WarningMessageKeys.None,
                W.HIDEWARNING_OK_BUTTONINFO, null, 0.5f);
            // The message key None gives an empty second message.
            Assert.Equal(string.Empty, Dialog.warningMessage2.Text);
            Assert.Equal(0f, Dialog.firstButton.transform.localPosition.x);
            Assert.False(Dialog.secondButton.gameObject.activeSelf);
            Assert.Equal(0.5f, Dialog.warningBackground.color.a);
            // Invoking the first button now only hides the dialog, so retries stays 0.
            Dialog.firstButton.onClick.Invoke();
            Assert.Equal(0, retries);
            Assert.False(Dialog.IsShowing);
        }

        [Fact]
        public void ReconnectingLabelAnimatesDotsUntilHidden()
        {
            Game.Boot();
            Dialog.ShowWarning(W.WarningTitles.ReestablishingConnection, W.WarningMessageKeys.HoldOnWeAreReconnecting,
                W.WarningMessageKeys.IfFailsTryAgainLater, W.WarningLabelKeys.Retrying, W.WarningLabelAnimation.Dots);
            // Given a label key and an animation instead of buttons, both buttons are hidden.
            Assert.False(Dialog.firstButton.gameObject.activeSelf);
            Assert.False(Dialog.secondButton.gameObject.activeSelf);

            // The label is read at 0.1, 1.1, 3.1 and 4.1 s after showing. It shows no dots, then
            // one dot on each side, then three on each side, then none again as the cycle starts
            // over.
            World.Wait(0.1f);
            Assert.Equal("Retrying", Dialog.warningLabel.Text);
            World.Wait(1f);
            Assert.Equal(". Retrying .", Dialog.warningLabel.Text);
            World.Wait(2f);
            Assert.Equal("... Retrying ...", Dialog.warningLabel.Text);
            World.Wait(1f);
            Assert.Equal("Retrying", Dialog.warningLabel.Text);

            Dialog.HideWarning();
            World.Wait(2f);
            // After HideWarning the label keeps its plain text through 2 s more.
            Assert.Equal("Retrying", Dialog.warningLabel.Text);
        }

        [Fact]
        public void ErrorPanelFillsValuesAndFollowsLanguage()
        {
            Game.Boot();
            ErrorMessagePanelUI panel = new GameObject("ErrorPanel").AddComponent<ErrorMessagePanelUI>();
            // The Text component is added to the same object and assigned to the panel by hand
            // before any SetText call.
            panel.Text = panel.gameObject.AddComponent<Text>();
            World.Wait(0.1f);

            // The value "5" fills the placeholder in both the English and the Spanish phrase.
            panel.SetText("FeatureRequiresParentApprovalDaysLeft", new[] { "5" });
            Assert.Equal("5 days left to approve.", panel.Text.text);
            // Changing CurrentLanguage alone redraws the panel's last text in Spanish with the
            // same values, with no further SetText call.
            LocalisationManager.Instance.CurrentLanguage = "Spanish";
            Assert.Equal("Quedan 5 días para aprobar.", panel.Text.text);

            // A key without values is shown in the language that is current now.
            panel.SetText("ConnectionFailed");
            Assert.Equal("Error de conexión", panel.Text.text);
        }
    }
}
