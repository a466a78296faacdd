using System;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// Projectiles: an emote that launches something holds the avatar and shows a crosshair;
    /// the player's tap aims it (no walk), and the projectile flies there for everyone, then goes.
    /// </summary>
    [Collection("Engine")]
    public class ProjectileTests : IDisposable
    {
        public ProjectileTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void TapAimsTheLauncherAndTheProjectileFliesThereThenGoes()
        {
            Game.Boot();
            BubbleGunAssets();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            Play.Floor();
            Play.LookDownOnTheRoom();
            PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            avatar.NetworkSpawner.SpawnResourceObject(EmoteHelper.GetResourcePath("Emote_BubbleGun"));
            World.Wait(0.1f);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<CrosshairDestination>());
            Assert.False(avatar.PlayerMovement.CanMove);

            Vector3 start = avatar.transform.position;
            Game.Tap(new Vector2(Screen.width * 0.8f, Screen.height * 0.4f));
            World.Wait(0.1f);
            ProjectileItem bubble = UnityEngine.Object.FindObjectOfType<ProjectileItem>();
            Assert.NotNull(bubble);
            Assert.True(bubble.GetComponent<PhotonView>().isMine);
            Assert.Equal(0f, bubble._destination.y, 3);
            Assert.True(bubble._destination.x > start.x + 1f, "aimed right of the avatar: " + bubble._destination);
            Assert.Contains(PhotonServer.SentToOthers, rpc => rpc.MethodName == "SetDestinationLogic");
            // The launcher and its crosshair are gone; the avatar may move again, and did not walk.
            Assert.Null(UnityEngine.Object.FindObjectOfType<ProjectileHandler>());
            Assert.Null(UnityEngine.Object.FindObjectOfType<CrosshairDestination>());
            Assert.True(avatar.PlayerMovement.CanMove);
            Assert.False(avatar.GetComponent<NavMeshAgent>().hasPath);

            Assert.True(World.WaitUntil(() => bubble == null, 5f));
        }

        // The bubble gun as its prefabs hold it: an emote whose launcher aims with a crosshair and
        // fires a networked bubble, which flies, then removes itself when it arrives.
        static void BubbleGunAssets()
        {
            ProjectileItem bubble = Resources.Load<ProjectileItem>("Projectile_Bubble");
            bubble.gameObject.AddComponent<PhotonView>();
            new GameObject("BubbleMesh").transform.SetParent(bubble.transform, false);
            PlayMakerFSM bubbleFsm = bubble.gameObject.AddComponent<PlayMakerFSM>();
            bubbleFsm.Fsm.AddState("Flying");
            bubbleFsm.Fsm.AddState("Arrived", new DestroyProjectileItemAction());
            bubbleFsm.Fsm.AddTransition("Flying", "OnArrivalAtDestination", "Arrived");

            EmoteItem gun = Resources.Load<EmoteItem>(EmoteHelper.GetResourcePath("Emote_BubbleGun"));
            gun.itemId = "Emote_BubbleGun";
            GameObject launcher = new GameObject("Launcher");
            launcher.transform.SetParent(gun.transform, false);
            ProjectileHandler handler = launcher.AddComponent<ProjectileHandler>();
            handler.Crosshair = Resources.Load<CrosshairDestination>("Crosshair");
            handler.Projectile = bubble;
        }
    }
}
