using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Social
{
    /// <summary>Job 10: the chat service (channels, typed messages, online status) and chat bubbles.</summary>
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
            Guest.PlayIntoFirstRoom("CaptainZed");

            Program.Do("click ChatButtonUI");
            ChatUI chat = UIManager.Instance.ChatUIInstance;
            Assert.True(chat.ChatUIIsShowing);
            Assert.True(Toggle("GreetingsCategory").isOn);
            World.Wait(0.5f);
            Assert.Equal(new[] { "Hello!", "Bye!", "Thank you!" }, Phrases());

            Program.Do("toggle AirportCategory");
            World.Wait(0.5f);
            Assert.False(Toggle("GreetingsCategory").isOn);
            Assert.Equal(new[] { "A plane is landing!", "Can you help me?", "Follow me!" }, Phrases());

            Program.Do("click ChatItem1");
            Assert.False(chat.ChatUIIsShowing);
            Assert.Equal("Can you help me?", PlayerAPI.Instance.PlayerOHD.PlayerOhdui.ChatMessageText.text);
            Assert.True(PlayerAPI.Instance.PlayerOHD.PlayerOhdui.ChatMessageCanvasGroup.gameObject.activeSelf);
        }

        [Fact]
        public void ChatActionShowsItsPhraseOverItsCharacter()
        {
            Guest.PlayIntoFirstRoom("CaptainZed");
            Program.Do("click ChatButtonUI");

            // An FSM on a part of the player's character says a phrase: the bubble shows it and the chat menu closes.
            PlayMakerFSM onPlayer = Fsm(PlayerAPI.Instance.transform, "PhraseChat_Basic_Greetings_Thanks");
            Assert.True(World.WaitUntil(() => onPlayer.ActiveStateName == "Done"));
            Assert.Equal("Thank you!", PlayerAPI.Instance.PlayerOHD.PlayerOhdui.ChatMessageText.text);
            Assert.False(UIManager.Instance.ChatUIInstance.ChatUIIsShowing);

            // Not on a character: nothing to say it, and the FSM goes on.
            PlayMakerFSM alone = Fsm(null, "PhraseChat_Basic_Greetings_Hello");
            Assert.True(World.WaitUntil(() => alone.ActiveStateName == "Done"));
            Assert.Equal("Thank you!", PlayerAPI.Instance.PlayerOHD.PlayerOhdui.ChatMessageText.text);
        }

        [Fact]
        public void RoomPopulationIsAnsweredToWhoeverAsks()
        {
            Guest.PlayIntoFirstRoom("CaptainZed");
            for (int i = 0; i < 15; i++)
            {
                PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Remote" + i, "R" + i);
            }
            ChatPeer peer = ChatPeer.Connect("PEER", "Live_Global", "Live_Alpha");
            Assert.True(World.WaitUntil(() => peer.IsSubscribed));

            // Asked on the global channel, the room's master answers privately: 16 of 20 counts as full.
            peer.Client.PublishMessage("Live_Global", new RequestPopulationMessage().Serialize());
            Assert.True(World.WaitUntil(() => peer.LastPrivate<RoomPopulationMessage>() != null));
            RoomPopulationMessage reply = peer.LastPrivate<RoomPopulationMessage>();
            Assert.Equal(SceneConstants.Shard.Alpha, reply.Shard);
            Assert.Equal(SceneConstants.Scene.Workshop, reply.Scene);
            Assert.Equal(1f, reply.PercentageFull);

            // The map's answer goes to the whole shard.
            Assert.Contains(peer.ChannelMessages, m => m.Key == "Live_Alpha" && CommUtil.DeserializeMessage<RoomPopulationMessage>(m.Value) != null);
        }

        [Fact]
        public void AnotherSessionOfTheSameAccountIsDetected()
        {
            Guest.PlayIntoFirstRoom("CaptainZed");
            ChatPeer newSession = ChatPeer.Connect(PlayerDataManager.Instance.PlayFabId);
            Assert.True(World.WaitUntil(() => newSession.IsSubscribed));

            // A newer session asks (no ping reply): this one answers that it is here.
            newSession.Client.SetOnlineStatus((int)CommConstants.Status.Online, new OnlineStatus { PingReply = false }.Serialize());
            Assert.True(World.WaitUntil(() => newSession.Statuses.Any(s => s.Value != null && new OnlineStatus(s.Value).PingReply)));
            Assert.False(UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.MultipleLogin));

            // An older session answers this one's probe: this one warns and leaves chat for good.
            newSession.Client.SetOnlineStatus((int)CommConstants.Status.Online, new OnlineStatus { PingReply = true }.Serialize());
            Assert.True(World.WaitUntil(() => UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.MultipleLogin)));
            World.Wait(1f);
            Assert.False(CommManager.Instance.IsConnected);
        }

        // ---------------------------------------------------------------- helpers
        private static PlayMakerFSM Fsm(Transform character, string term)
        {
            GameObject owner = new GameObject("ChatFsm");
            owner.transform.SetParent(character, false);
            PlayMakerFSM fsm = owner.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Say", new ChatAction { Term = term });
            fsm.Fsm.AddState("Done");
            fsm.Fsm.AddTransition("Say", "FINISHED", "Done");
            return fsm;
        }

        private static UnityEngine.UI.Toggle Toggle(string name)
        {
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
