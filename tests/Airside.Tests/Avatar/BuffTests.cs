using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// Buffs: a power-up running when the player changes room goes on, for the time it had
    /// left, on the avatar in the next room; one still waiting for its avatar when the connection
    /// drops is saved, and loaded back on the next start.
    /// </summary>
    [Collection("Engine")]
    public class BuffTests : IDisposable
    {
        static readonly string GrowPotion = ConsumableHelper.GetResourcePath(BuffManager.GIANT_FOOTESTEPS_CONSUMABLE);

        public BuffTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void RunningPotionGoesOnInTheNextRoomForTheTimeItHadLeft()
        {
            Game.Boot();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            avatar.NetworkSpawner.SpawnResourceObject(GrowPotion, NetworkSpawner.CollisionType.ScaleCollision);
            World.Wait(10f);

            ShardManager.Instance.SwitchRoom(SceneConstants.Scene.Airfield);
            Game.Until(() => SceneManager.GetActiveScene().name == "Airfield" && PlayerAPI.Instance != null);
            World.Wait(0.1f);

            ConsumableItem potion = PlayerAPI.Instance.GetComponentInChildren<ConsumableItem>();
            Assert.NotNull(potion);
            Assert.Equal(BuffManager.GIANT_FOOTESTEPS_CONSUMABLE, potion.itemId);
            Assert.InRange(potion.FSM.Fsm.GetFsmFloat("WAITTIME").Value, 49f, 50.1f);
            // Its slot is taken on the new avatar too.
            Assert.False(PlayerAPI.Instance.NetworkSpawner.CanSpawnResource(NetworkSpawner.CollisionType.ScaleCollision));
        }

        [Fact]
        public void PotionWaitingForItsAvatarWhenTheConnectionDropsComesBackAtTheNextStart()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // Left behind by a room change that the dropped connection cut short.
            BuffManager.Instance.AddBuff(new BuffManager.BuffInfo { ResourcePath = GrowPotion, WaitTimer = 42.5f, CollisionType = NetworkSpawner.CollisionType.ScaleCollision });

            PhotonNetwork.Disconnect();
            Assert.True(World.WaitUntil(() => PlayerPrefs.HasKey("Buffs"), 2f));
            PlayerPrefs.Save();

            // The next start: a new buff manager loads what was saved, and the next avatar gets it.
            GameObject managers = BuffManager.Instance.gameObject;
            UnityEngine.Object.DestroyImmediate(BuffManager.Instance);
            managers.AddComponent<BuffManager>().Init();
            Assert.False(PlayerPrefs.HasKey("Buffs"));
            // The game reconnects by itself.
            Game.Until(() => PlayerAPI.Instance != null);
            World.Wait(0.1f);

            ConsumableItem potion = PlayerAPI.Instance.GetComponentInChildren<ConsumableItem>();
            Assert.NotNull(potion);
            Assert.Equal(42.5f, potion.FSM.Fsm.GetFsmFloat("WAITTIME").Value);
            Assert.False(PlayerAPI.Instance.NetworkSpawner.CanSpawnResource(NetworkSpawner.CollisionType.ScaleCollision));
        }
    }
}
