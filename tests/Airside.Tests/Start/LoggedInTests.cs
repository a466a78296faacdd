/*
 * Tests the screen shown after login for a player who already has a character: the name and parent
 * e-mail labels, the goodie-bag gift, the Play button and the e-mail change dialog. Each test goes
 * through Boot, guest registration and character creation, then works the screen's buttons and
 * input fields with Do. It checks the results in the UI, in PlayerDataManager, in the
 * PlayFabServer currency and in the mails recorded by ParentViewService. As in the other engine
 * tests, every test starts from World.Reset and ends with Program.Shutdown.
 */
using System;
using PlayFab.Server;
using Xunit;
using static Airside.Tests.Game;

namespace Airside.Tests.Start
{
    /// <summary>The logged-in screen: parent e-mail, goodie bag, Play.</summary>
    [Collection("Engine")]
    public class LoggedInTests : IDisposable
    {
        public LoggedInTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        /// <summary>
        /// This is read on every access, so after Relaunch it returns whatever instance UIManager
        /// holds then.
        /// </summary>
        private static LoggedInUI Screen
        {
            get { return UIManager.Instance.LoggedInUIInstance; }
        }

        [Fact]
        public void ReturningPlayerClaimsTheGiftOnceAndPlaysIntoARoomWithTheAvatar()
        {
            Boot();
            RegisterGuest();
            CreateCharacter();
            string playFabId = PlayerDataManager.Instance.PlayFabId;
            // The gift button has to be interactable before the click, and the coin balance is
            // noted first so the increase can be detected.
            Until(() => Screen.GoodieBagButton.interactable);
            int coins = PlayFabServer.GetVirtualCurrency(playFabId, "cn");
            Do("click GoodieBagButton");
            // Only the server balance is waited on; this is the proof that the gift was granted.
            Until(() => PlayFabServer.GetVirtualCurrency(playFabId, "cn") > coins);

            // The next launch: Continue leads to the logged-in screen, the gift already taken.
            Relaunch();
            Do("click GuestLoginButton");
            Until(() => Screen.LoggedInUIIsShowing);
            // The one-second wait gives the screen's labels time to fill in after it appears.
            World.Wait(1f);
            Assert.Equal("Logged in as " + Name, Screen.LoggedInText.text);
            Assert.Equal(ParentEmail, Screen.ParentEmailText.text);
            Assert.True(Screen.ChangeEmailButton.gameObject.activeInHierarchy);
            // The gift was claimed in the earlier session, so the button stays disabled and its
            // text shows a countdown.
            Assert.False(Screen.GoodieBagButton.interactable);
            Assert.StartsWith("Gift available in", Screen.GoodieBagText.text);

            // Play has to end in the Workshop scene and inside a Photon room, with the logged-in
            // screen hidden.
            PlayIntoRoom();
            Assert.Equal("Workshop", Scene);
            Assert.False(Screen.LoggedInUIIsShowing);
            Assert.True(PhotonNetwork.inRoom);
        }

        [Fact]
        public void ParentEmailChangeNeedsAnAddressAndTellsTheParentService()
        {
            Boot();
            RegisterGuest();
            CreateCharacter();

            Do("click ChangeEmailButton");
            // The dialog opens with the current address already filled in.
            Assert.Equal(ParentEmail, Screen.NewEmailInputField.text);
            Do("type NewEmailInputField mum@");
            // "mum@" is not a complete address, so Done stays disabled, and Cancel leaves the
            // shown address as it was.
            Assert.False(Screen.DoneButton.interactable);
            Do("click CancelButton");
            Assert.Equal(ParentEmail, Screen.ParentEmailText.text);

            Do("click ChangeEmailButton", "type NewEmailInputField mum@example.com", "click DoneButton");
            // The label comes back once the change has been saved.
            Until(() => Screen.ParentEmailText.gameObject.activeInHierarchy);
            Assert.Equal("mum@example.com", Screen.ParentEmailText.text);
            Assert.Equal("mum@example.com", PlayerDataManager.Instance.ParentEmail);
            // The new address receives a consent request mail.
            Assert.Contains(ParentViewService.SentMails, mail => mail.To == "mum@example.com" && mail.Kind == "consent_request");
        }
    }
}
