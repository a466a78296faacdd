/*
 * Exercises chat end to end in a booted game with a new guest in a room. The phrase menu is driven
 * through Program.Do. The network side uses ChatPeer objects that publish messages, read private
 * and public replies, and set online statuses. Toggle and Phrases read the menu straight from the
 * scene, and Phrases sorts items by object name so their order follows names such as ChatItem1.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Social
{
    /// <summary>The chat service (channels, typed messages, online status) and chat bubbles.</summary>
    [Collection("Engine")]
    public class ChatTests : IDisposable
    {
        public ChatTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void PhraseChatMenuShowsTheChosenPhraseOverThePlayer()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();

            Program.Do("click ChatButtonUI");
            ChatUI chat = UIManager.Instance.ChatUIInstance;
            Assert.True(chat.ChatUIIsShowing);
            // Greetings is the selected category when the menu opens. The 0.5 s waits give the
            // menu time to list the selected category's phrases.
            Assert.True(Toggle("GreetingsCategory").isOn);
            World.Wait(0.5f);
            Assert.Equal(new[] { "Hello!", "Bye!", "Thank you!" }, Phrases());

            Program.Do("toggle AirportCategory");
            World.Wait(0.5f);
            Assert.False(Toggle("GreetingsCategory").isOn);
            Assert.Equal(new[] { "A plane is landing!", "Can you help me?", "Follow me!" }, Phrases());

            // ChatItem1 is the second phrase in name order, "Can you help me?", and choosing it
            // closes the menu.
            Program.Do("click ChatItem1");
            Assert.False(chat.ChatUIIsShowing);
            Assert.Equal("Can you help me?", PlayerAPI.Instance.PlayerOHD.PlayerOhdui.ChatMessageText.text);
            Assert.True(PlayerAPI.Instance.PlayerOHD.PlayerOhdui.ChatMessageCanvasGroup.gameObject.activeSelf);
        }

        [Fact]
        public void RoomPopulationIsAnsweredToWhoeverAsks()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // Fifteen remote players plus the local one put 16 players in the room.
            for (int i = 0; i < 15; i++)
            {
                PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Remote" + i, "R" + i);
            }
            ChatPeer peer = new ChatPeer("PEER", "Global", "Alpha");

            // Asked on the global channel, the room's master answers privately: 16 of 20 counts as full.
            peer.Publish("Global", new RequestPopulationMessage());
            Assert.True(World.WaitUntil(() => peer.Private<RoomPopulationMessage>().Count > 0));
            RoomPopulationMessage reply = peer.Private<RoomPopulationMessage>().Last();
            // The reply names the shard and scene the local player is in: Alpha and Workshop.
            Assert.Equal(SceneConstants.Shard.Alpha, reply.Shard);
            Assert.Equal(SceneConstants.Scene.Workshop, reply.Scene);
            Assert.Equal(1f, reply.PercentageFull);

            // The map's answer goes to the whole shard.
            Assert.NotEmpty(peer.Public<RoomPopulationMessage>("Alpha"));
        }

        [Fact]
        public void AnotherSessionOfTheSameAccountIsDetected()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // The peer uses the local player's own PlayFabId, so it acts as a second session of
            // the same account.
            ChatPeer newSession = new ChatPeer(PlayerDataManager.Instance.PlayFabId);

            // A newer session asks (no ping reply): this one answers that it is here.
            newSession.SetOnlineStatus(new OnlineStatus { PingReply = false });
            Assert.True(World.WaitUntil(() => newSession.Statuses<OnlineStatus>().Any(s => s.PingReply)));
            Assert.False(UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.MultipleLogin));

            // An older session answers this one's probe: this one warns and leaves chat for good.
            newSession.SetOnlineStatus(new OnlineStatus { PingReply = true });
            Assert.True(World.WaitUntil(() => UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.MultipleLogin)));
            // The 1 s wait gives chat time to disconnect after the warning appears.
            World.Wait(1f);
            Assert.False(CommManager.Instance.IsConnected);
        }

        // ---------------------------------------------------------------- helpers
        private static UnityEngine.UI.Toggle Toggle(string name)
        {
            // GameObject.Find only finds active objects, so the named category must be active in
            // the scene.
            return GameObject.Find(name).GetComponent<UnityEngine.UI.Toggle>();
        }

        private static string[] Phrases()
        {
            return UnityEngine.Object.FindObjectsOfType<ChatMenuItemUI>()
                .OrderBy(item => item.name)
                .Select(item => item.GetComponentInChildren<UnityEngine.UI.Text>().text)
                .ToArray();
        }
    }
}
