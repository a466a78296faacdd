using System;
using TORBENIA.MeshVR;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// Animations: gestures reach every copy of an avatar by RPC, as triggers or bools of its
    /// animator, and another player's avatar moves and gestures as its player tells it.
    /// </summary>
    [Collection("Engine")]
    public class AnimationTests : IDisposable
    {
        static readonly int WaveTrigger = Animator.StringToHash("Wave");

        public AnimationTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void AnotherPlayersAvatarWavesAndWalksAsItsPlayerTellsIt()
        {
            Game.Boot();
            Play.UseAvatarController();
            Game.NewGuestIntoRoom();
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");

            // The friend's avatar arrives with a wave already under way: both come in the same
            // message, before the avatar's first frame.
            GameObject proxy = PhotonServer.InstantiateForRemotePlayer(friend, "Avatar", new Vector3(3f, 0f, 3f), Quaternion.identity);
            PhotonView view = proxy.GetComponent<PhotonView>();
            Animator animator = proxy.GetComponent<Animator>();
            PhotonServer.RpcFromRemotePlayer(friend, view, "PlayAnimationLogic", (int)AnimationHelper.AnimationType.Wave);
            Assert.True(animator.GetBool(WaveTrigger));
            World.Wait(3f);

            // Later gestures play too; sitting down and standing up flip the Sitting bool.
            PhotonServer.RpcFromRemotePlayer(friend, view, "PlayAnimationLogic", (int)AnimationHelper.AnimationType.Wave);
            Assert.True(animator.GetBool(WaveTrigger));
            World.Wait(3f);
            PhotonServer.RpcFromRemotePlayer(friend, view, "PlayAnimationLogic", (int)AnimationHelper.AnimationType.Sit);
            Assert.True(animator.GetBool(AnimationHelper.SittingBoolHashId));
            PhotonServer.RpcFromRemotePlayer(friend, view, "PlayAnimationLogic", (int)AnimationHelper.AnimationType.Stand);
            Assert.False(animator.GetBool(AnimationHelper.SittingBoolHashId));

            // The friend walks off: their avatar follows the destination they send.
            Vector3 destination = new Vector3(-4f, 0f, 6f);
            PhotonServer.RpcFromRemotePlayer(friend, view, "SetTargetPositionLogic", destination);
            Assert.True(World.WaitUntil(() => proxy.transform.position == destination, 10f));
        }

        [Fact]
        public void PlayersOwnGesturesGoToEveryoneUnlessLocked()
        {
            Game.Boot();
            Play.UseAvatarController();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            World.Wait(0.1f);
            Animator animator = avatar.AnimationHandler.AnimatorInstance;

            avatar.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.Wave);
            Assert.True(animator.GetBool(WaveTrigger));
            RelayedRpc sent = PhotonServer.SentToOthers[PhotonServer.SentToOthers.Count - 1];
            Assert.Equal("PlayAnimationLogic", sent.MethodName);
            Assert.Equal((int)AnimationHelper.AnimationType.Wave, sent.Parameters[0]);
            World.Wait(3f);

            // While a movement animation holds the avatar, and for None, nothing plays or is sent.
            int sentBefore = PhotonServer.SentToOthers.Count;
            avatar.AnimationHandler.LockMovementAnimations = true;
            avatar.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.Wave);
            avatar.AnimationHandler.LockMovementAnimations = false;
            avatar.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.None);
            Assert.False(animator.GetBool(WaveTrigger));
            Assert.Equal(sentBefore, PhotonServer.SentToOthers.Count);
        }
    }
}
