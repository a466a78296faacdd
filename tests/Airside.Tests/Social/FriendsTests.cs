/*
 * Checks inviting another player by typed name, the refusals the invite notice reports, and
 * suggestions drawn from account friends. The other player is a chat peer whose read-only lists
 * the test writes, as that player's cloud script would. The page comes from FriendsPage.Build
 * after a guest has joined a room. Each test starts with World.Reset and ends with
 * Program.Shutdown.
 */
using System;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Airside.Tests.Social.FriendsPage;

namespace Airside.Tests.Social
{
    /// <summary>Friends (invite by name and its refusals, the lists, account-friend suggestions).</summary>
    [Collection("Engine")]
    public class FriendsTests : IDisposable
    {
        public FriendsTests()
        {
            // xUnit makes a new instance per test, so each test gets a reset world.
            World.Reset();
        }

        public void Dispose()
        {
            // Runs after every test, so the next Reset starts from a stopped program.
            Program.Shutdown();
        }

        [Fact]
        public void InviteByNameReachesTheOtherPlayerWhoseAcceptanceMakesThemFriends()
        {
            string bravoId = PlayFabServer.SeedAccount("bravo-device", BRAVO);
            Game.Boot();
            Game.NewGuestIntoRoom();
            string myId = PlayerDataManager.Instance.PlayFabId;
            ChatPeer bravo = new ChatPeer(bravoId);
            FriendsListPanelUI panel = Build();

            panel.inviteField.text = BRAVO;
            // The button has to be usable once the field holds a name.
            Assert.True(panel.inviteButton.interactable);
            panel.inviteButton.onClick.Invoke();
            // The notice shows PLEASE_WAIT straight after the click, before any reply has come
            // back.
            Assert.Equal(FriendsResponseUI.PLEASE_WAIT, Notice(panel));
            Assert.True(World.WaitUntil(() => bravo.Private<FriendInviteStatusMessage>().Count > 0));
            FriendInviteStatusMessage invite = bravo.Private<FriendInviteStatusMessage>().Last();
            Assert.Equal(FriendInviteStatusMessage.InviteStatusType.Invited, invite.StatusType);
            // The invite carries this player's name, "CaptainZed", not Bravo's.
            Assert.Equal("CaptainZed", invite.DisplayName);
            Assert.Equal("FriendInviteSuccess", Notice(panel));
            // A successful invite clears the field.
            Assert.Equal("", panel.inviteField.text);
            World.Wait(0.1f);
            // The short wait lets the pending list refresh before it is read.
            Assert.Equal(new[] { BRAVO }, Rows<PendingListElementUI>(panel));
            // Inviting must also add this player to Bravo's requests list on the server.
            Assert.Contains(myId, PlayFabServer.GetUserReadOnlyData(bravoId, "FriendRequestsList"));

            // Bravo accepts: its cloud script moves the invite to this player's accepted list, and it says so.
            PlayFabServer.SetUserReadOnlyData(bravoId, "FriendRequestsList", "[]");
            // This player's pending list is cleared and its accepted list filled, which are the
            // two writes the acceptance makes here.
            PlayFabServer.SetUserReadOnlyData(myId, "PendingInvitesList", "[]");
            PlayFabServer.SetUserReadOnlyData(myId, "AcceptedFriendsList", Summary(bravoId, BRAVO));
            Tell(bravo, myId, FriendInviteStatusMessage.InviteStatusType.Accepted, BRAVO);

            // The friend row appears only after the Accepted message, so the wait polls for it
            // along with IsReady.
            Assert.True(World.WaitUntil(() => Rows<FriendListElementUI>(panel).Length == 1 && FriendsManager.Instance.IsReady));
            Assert.Equal(new[] { BRAVO }, Rows<FriendListElementUI>(panel));
            Assert.Empty(Rows<PendingListElementUI>(panel));
            // The accepted entry has become a real friend on the server.
            Assert.Equal(new[] { bravoId }, PlayFabServer.GetFriendIds(myId));
            // Once the accepted list has been turned into a friend, it is expected to be reset to
            // an empty array.
            Assert.Equal("[]", PlayFabServer.GetUserReadOnlyData(myId, "AcceptedFriendsList"));
        }

        [Fact]
        public void InviteByNameRejectsUnknownOwnAndInvalidNames()
        {
            PlayFabServer.SeedAccount("bravo-device", BRAVO);
            Game.Boot();
            Game.NewGuestIntoRoom();
            FriendsListPanelUI panel = Build();

            // Each refusal is a distinct localisation term, and InviteAndWait closes the notice
            // between attempts.
            Assert.Equal("FriendInviteFailedUserNotFound", InviteAndWait(panel, "NobodyByThatName"));
            // The self check ignores case, since "captainzed" matches this player's "CaptainZed".
            Assert.Equal("FriendInviteFailedInvitingSelf", InviteAndWait(panel, "captainzed"));
            // Surrounding spaces make a name invalid rather than being trimmed.
            Assert.Equal("FriendInviteFailedInvalidName", InviteAndWait(panel, "  Bob  "));
            Assert.Equal("FriendInviteFailedInvalidName", InviteAndWait(panel, "ThisNameIsFarTooLongToBeOne"));
            // Names are found whatever their case.
            Assert.Equal("FriendInviteSuccess", InviteAndWait(panel, "pilotbravo"));
            // The earlier refusals must not have added pending entries, so exactly one is expected
            // here.
            Assert.True(World.WaitUntil(() => FriendsManager.Instance.PendingList.Count == 1));
        }

        [Fact]
        public void AccountFriendsWhoPlayAreSuggestedAndInvited()
        {
            // Bravo plays with the Google account this player knows.
            string bravoId = null;
            PlayFabServer.RegisterGoogleToken("bravo-token", "google-bravo");
            // Logging in with the registered token creates Bravo's account. The error callback is
            // empty, so a failed login shows up only as the wait below timing out.
            PlayFabClientAPI.LoginWithGoogleAccount(new LoginWithGoogleAccountRequest { TitleId = PlayFabSettings.TitleId, AccessToken = "bravo-token", CreateAccount = true },
                result => bravoId = result.PlayFabId, error => { });
            Assert.True(World.WaitUntil(() => bravoId != null));
            Game.Boot();
            Game.NewGuestIntoRoom();
            ChatPeer bravo = new ChatPeer(bravoId);
            FriendsListPanelUI panel = Build();

            // The Google friends, as the sign-in hands them over.
            FriendsManager.Instance.AddAccountFriends(new[] { "google-bravo", "google-nobody" }
                .Select(id => new FriendAccountData { Id = id, DisplayName = id.ToUpper(), Status = FriendAccountData.FriendAccountStatus.RequirePlayFabId }).ToList());
            // The unlinked id must give no row, so exactly one suggestion remains.
            Assert.True(World.WaitUntil(() => Rows<AccountFriendListElementUI>(panel).Length == 1));
            Assert.Equal(new[] { "GOOGLE-BRAVO" }, Rows<AccountFriendListElementUI>(panel));

            panel.GetComponentInChildren<AccountFriendListElementUI>().Invite();
            Assert.True(World.WaitUntil(() => bravo.Private<FriendInviteStatusMessage>().Count > 0));
            // Once invited, the suggestion leaves the account list.
            Assert.True(World.WaitUntil(() => Rows<AccountFriendListElementUI>(panel).Length == 0));
            // The pending list must hold Bravo's id as its single key.
            Assert.Single(FriendsManager.Instance.PendingList.Keys, bravoId);
        }
    }
}
