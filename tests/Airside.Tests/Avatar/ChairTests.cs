using System;
using System.Linq;
using TORBENIA.MeshVR;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// Chairs: the master client hands a chair to one player at a time; a seated player who
    /// taps the floor stands up first, then walks there.
    /// </summary>
    [Collection("Engine")]
    public class ChairTests : IDisposable
    {
        public ChairTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void PlayerSitsOnAFreeChairAndATapStandsThemUpBeforeWalking()
        {
            ChairHandler chair = null;
            Game.Boot();
            Play.UseAvatarController();
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "Workshop")
                {
                    chair = Chair();
                }
            };
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            World.Wait(0.5f);
            PlayMakerFSM chairFsm = chair.GetComponent<PlayMakerFSM>();
            Animator animator = avatar.AnimationHandler.AnimatorInstance;

            chair.OnClick();
            World.Wait(0.1f);
            Assert.True(avatar.PlayerChairHelperInstance.IsSitting);
            Assert.Equal("SitDown", chairFsm.ActiveStateName);
            Assert.True(animator.GetBool(AnimationHelper.SittingBoolHashId));

            // Another player joins: the master tells them who holds the chair; their own request is refused.
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            World.Wait(0.1f);
            Assert.Contains(PhotonServer.SentToOthers, rpc => rpc.MethodName == "SerializeState" && rpc.Target == friend
                && (int)rpc.Parameters[0] == PhotonNetwork.player.ID);
            PhotonServer.RpcFromRemotePlayer(friend, chair.photonView, "LockState", friend.ID);
            Assert.Equal(PhotonNetwork.player.ID, (int)PhotonServer.SentToOthers.Last().Parameters[0]);

            // A tap on the floor: the avatar stands up (movement held while it does), then walks to the tap.
            Play.Floor();
            Play.LookDownOnTheRoom();
            Vector3 start = avatar.transform.position;
            Game.Tap(new Vector2(Screen.width * 0.8f, Screen.height * 0.4f));
            Assert.False(avatar.PlayerChairHelperInstance.IsSitting);
            Assert.Equal(-1, (int)PhotonServer.SentToOthers.Last(rpc => rpc.MethodName == "SerializeState").Parameters[0]);
            Assert.False(animator.GetBool(AnimationHelper.SittingBoolHashId));
            Assert.True(avatar.AnimationHandler.LockMovementAnimations);
            Assert.Equal(start, avatar.transform.position);

            Assert.True(World.WaitUntil(() => !avatar.AnimationHandler.LockMovementAnimations, 3f));
            World.Wait(2f);
            Assert.True(avatar.transform.position.x > start.x + 1f, "walked to the tap: " + avatar.transform.position);

            // Now the friend may take the chair.
            PhotonServer.RpcFromRemotePlayer(friend, chair.photonView, "LockState", friend.ID);
            Assert.Equal(friend.ID, (int)PhotonServer.SentToOthers.Last().Parameters[0]);
        }

        // A chair of the room, as the scene holds it: its fixed view, and the FSM that seats the player.
        static ChairHandler Chair()
        {
            GameObject go = new GameObject("Chair01");
            go.SetActive(false);
            ChairHandler chair = go.AddComponent<ChairHandler>();
            chair.PhotonId = GameConstants.ChairPhotonId.Chair01;
            PlayMakerFSM fsm = go.GetComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("SitDown", new PlayAnimationStateAction { UsePlayer = true, IsNetworked = true, StateToCall = AnimationHelper.AnimationType.Sit });
            fsm.Fsm.AddTransition("Idle", "StartNow", "SitDown");
            fsm.Fsm.StartState = "Idle";
            go.SetActive(true);
            return chair;
        }
    }
}
