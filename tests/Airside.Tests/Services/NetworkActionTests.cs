/*
 * Runs three network-facing actions against the local player's avatar, after the constructor puts
 * a new guest into a room. An Emote FSM built with PlayerActionTests.FsmOn chains a chat line into
 * a network spawn. The spawned ball then gets its own FSM that destroys it, and a second FSM
 * created with a null object exercises the chat action without an avatar.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // The game's chat and network PlayMaker actions on the player's own avatar in a room:
    // ChatAction, PhotonNetworkInstantiateAction and DestroyProjectileItemAction.
    [Collection("Engine")]
    public class NetworkActionTests : GameTest
    {
        public NetworkActionTests()
        {
            Game.NewGuestIntoRoom();
        }

        [Fact]
        public void ChatBubbleSpawnAndProjectileCleanup()
        {
            GameObject player = PlayerAPI.Instance.gameObject;
            Fsm fsm = PlayerActionTests.FsmOn(player, "Emote");
            fsm.AddState("Say", new ChatAction { Term = "Ok" });
            fsm.AddState("Throw", new PhotonNetworkInstantiateAction { SpawnName = "InventoryItems/Projectiles/Ball", SpawnPosition = PlayerActionTests.Marker(new Vector3(1f, 2f, 3f), Quaternion.identity) });
            fsm.AddTransition("Say", "FINISHED", "Throw");
            // The chat menu is opened first, so the test can see the chat action close it.
            UIManager.Instance.ChatUIInstance.ShowChatUI(true);

            World.Wait(0.1f);
            PlayerOHDUI bubble = player.GetComponent<PlayerOHD>().PlayerOhdui;
            // The term "Ok" is shown in the bubble as "OK", its text for that term.
            Assert.Equal("OK", bubble.ChatMessageText.text);
            Assert.True(bubble.ChatMessageCanvasGroup.gameObject.activeSelf);
            Assert.False(UIManager.Instance.ChatUIInstance.ChatUIIsShowing);
            GameObject ball = GameObject.Find("Ball(Clone)");
            Assert.Equal(new Vector3(1f, 2f, 3f), ball.transform.position);
            Assert.True(ball.GetComponent<PhotonView>().isMine);

            // The ball's own FSM cleans it up for everyone.
            ball.AddComponent<ProjectileItem>();
            Fsm ballFsm = ball.AddComponent<PlayMakerFSM>().Fsm;
            ballFsm.AddState("Arrived", new DestroyProjectileItemAction());
            World.Wait(0.1f);
            // Unity overloads == so that a destroyed object compares equal to null, even though
            // the ball variable still holds the reference.
            Assert.True(ball == null);

            // A chat action outside any avatar only logs and finishes: nothing says it.
            Fsm loose = PlayerActionTests.FsmOn(null, "LooseChat");
            loose.AddState("Say", new ChatAction { Term = "Ok" });
            loose.AddState("Done");
            loose.AddTransition("Say", "FINISHED", "Done");
            World.Wait(0.1f);
            Assert.Equal("Done", loose.ActiveStateName);
            // The bubble still holds the earlier "OK", which shows the loose action did not write
            // a new message.
            Assert.Equal("OK", bubble.ChatMessageText.text);
        }
    }
}
