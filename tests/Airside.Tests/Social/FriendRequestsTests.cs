/*
 * Drives the friends page through the answers a player gives to friend requests. The other players
 * are chat peers and seeded accounts, and the page is built through the FriendsPage helpers. Each
 * test starts from World.Reset and ends with Program.Shutdown. The "Engine" collection keeps these
 * tests from running in parallel with the other classes in that collection.
 */
using System;
using System.Linq;
using PlayFab.Server;
using UnityEngine.SceneManagement;
using Xunit;
using static Airside.Tests.Social.FriendsPage;

namespace Airside.Tests.Social
{
    /// <summary>Answering friend requests, seeing a friend's profile and joining them, removing a friend.</summary>
    [Collection("Engine")]
    public class FriendRequestsTests : IDisposable
    {
        public FriendRequestsTests()
        {
            // Each xUnit test gets a new instance, so the world is reset before every test.
            World.Reset();
        }

        public void Dispose()
        {
            // Shutdown runs after every test, pass or fail, so the next test's Reset starts from a
            // stopped program.
            Program.Shutdown();
        }

        [Fact]
        public void AcceptedFriendIsSeenOnlineAndJoinedInTheirRoom()
        {
            // Bravo's account has to exist before the game boots, so that its id can be sent
            // messages and can hold friend lists.
            string bravoId = PlayFabServer.SeedAccount("bravo-device", BRAVO);
            Game.Boot();
            Game.NewGuestIntoRoom();
            string myId = PlayerDataManager.Instance.PlayFabId;
            ChatPeer bravo = new ChatPeer(bravoId);
            FriendsListPanelUI panel = Build();
            // After this call Bravo is this player's only friend and the requests list is empty,
            // which BecomeFriends has already asserted.
            BecomeFriends(panel, bravo, bravoId, myId);
            // Accepting has to tell Bravo privately, and the last message Bravo received must
            // carry Accepted.
            Assert.Equal(FriendInviteStatusMessage.InviteStatusType.Accepted, bravo.Private<FriendInviteStatusMessage>().Last().StatusType);
            // Bravo's accepted list is expected to name this player, as if Bravo's side had seen
            // the acceptance.
            Assert.Contains(myId, PlayFabServer.GetUserReadOnlyData(bravoId, "AcceptedFriendsList"));

            // Bravo plays on its shard's Airfield.
            FriendStatus status = new FriendStatus
            {
                Status = CommConstants.Status.Online, EnvironmentName = SceneConstants.Environment.Live,
                ShardName = SceneConstants.Shard.Bravo, RoomName = SceneConstants.Scene.Airfield, RoomFullnessPercentage = 0.25f,
                PlayerSince = new DateTime(2016, 3, 1), CharacterVisualData = PlayerDataManager.Instance.CharacterVisualDataInstance,
            };
            // The friend row becomes viewable only once the status arrives, so the wait below
            // polls for it.
            bravo.SetOnlineStatus(status);
            FriendListElementUI row = null;
            // The lambda also assigns row, so the row that passed the check is the one used next.
            Assert.True(World.WaitUntil(() => (row = panel.GetComponentInChildren<FriendListElementUI>()) != null && row.viewButton.interactable));

            // The phone is opened before View, and the lanyard panel is then read from the phone's
            // UI instance.
            Program.Do("click SmartphoneButtonUI");
            row.View();
            FriendLanyardPanelUI lanyard = UIManager.Instance.SmartphoneUIInstance.FriendLanyardPanelUIInstance;
            World.Wait(0.1f);
            Assert.Equal(BRAVO, lanyard.playerName.text);
            Assert.Equal("Bravo", lanyard.shardName.text);
            // The room is checked by its localisation term, because the shown text depends on the
            // language.
            Assert.Equal("Airfield", lanyard.roomName.LocalisationTerm);
            Assert.True(lanyard.joinButton.interactable);

            // Joining has to land in the room named environment_shard_scene from the status, and
            // load that scene, within 15 seconds.
            lanyard.GoToFriend();
            Assert.True(World.WaitUntil(() => PhotonNetwork.inRoom && PhotonNetwork.room.name == "Live_Bravo_Airfield"
                && SceneManager.GetActiveScene().name == "Airfield", 15f));
        }

        [Fact]
        public void DeclinedInviteAndUninvitedFriendAreToldAndDropped()
        {
            // Two accounts are seeded so that the decline and the removal are checked on different
            // players.
            string bravoId = PlayFabServer.SeedAccount("bravo-device", BRAVO);
            string charlieId = PlayFabServer.SeedAccount("charlie-device", "PilotCharlie");
            Game.Boot();
            Game.NewGuestIntoRoom();
            string myId = PlayerDataManager.Instance.PlayFabId;
            ChatPeer bravo = new ChatPeer(bravoId);
            ChatPeer charlie = new ChatPeer(charlieId);
            FriendsListPanelUI panel = Build();

            // Charlie's invite is declined.
            Invited(panel, charlie, charlieId, "PilotCharlie", myId);
            // This is the only request on the page, so the first row found is Charlie's.
            panel.GetComponentInChildren<RequestsListElementUI>().Decline();
            Assert.True(World.WaitUntil(() => charlie.Private<FriendInviteStatusMessage>().Count > 0));
            Assert.Equal(FriendInviteStatusMessage.InviteStatusType.Declined, charlie.Private<FriendInviteStatusMessage>().Last().StatusType);
            Assert.True(World.WaitUntil(() => Rows<RequestsListElementUI>(panel).Length == 0));
            // Declining has to take this player off Charlie's pending invites as well as removing
            // the row.
            Assert.DoesNotContain(myId, PlayFabServer.GetUserReadOnlyData(charlieId, "PendingInvitesList"));

            // Bravo, a friend, is removed.
            BecomeFriends(panel, bravo, bravoId, myId);
            // Bravo is by now the only friend row, so Uninvite acts on Bravo.
            panel.GetComponentInChildren<FriendListElementUI>().Uninvite();
            // Last() runs inside the wait because earlier messages from the friendship stay in
            // Bravo's inbox.
            Assert.True(World.WaitUntil(() => bravo.Private<FriendInviteStatusMessage>().Last().StatusType == FriendInviteStatusMessage.InviteStatusType.Uninvited));
            // IsReady is waited for too, so the friend ids are read only after the manager has
            // settled.
            Assert.True(World.WaitUntil(() => Rows<FriendListElementUI>(panel).Length == 0 && FriendsManager.Instance.IsReady));
            Assert.Empty(PlayFabServer.GetFriendIds(myId));
            // Bravo's uninvited list has to name this player, so Bravo's side can drop the
            // friendship as well.
            Assert.Contains(myId, PlayFabServer.GetUserReadOnlyData(bravoId, "UninvitedFriendList"));
        }
    }
}
