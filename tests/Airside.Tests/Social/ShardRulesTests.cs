/*
 * Checks the rules used to pick a shard and build room names, plus the timed scene loader. The
 * shard rules call ShardHelper directly on lists made by Shards, which builds them from name and
 * fullness pairs. The room names are built and read back through TorbeniaRoom. The loader test
 * needs the game booted so that a scene can load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Social
{
    /// <summary>The rules shard choice and room names rest on, and the timed scene load.</summary>
    [Collection("Engine")]
    public class ShardRulesTests : IDisposable
    {
        public ShardRulesTests()
        {
            // Each test starts from a reset world.
            World.Reset();
        }

        public void Dispose()
        {
            // Shutdown after every test, so the next Reset starts from a stopped program.
            Program.Shutdown();
        }

        [Fact]
        public void ShardChoiceFollowsFriendsThenTheFullestShardWithRoom()
        {
            // Fewer than three known: the first free names are added, empty.
            List<Shard> shards = Shards(SceneConstants.Shard.Bravo, 0.5f);
            // The list is passed by ref, so the method can add to it or replace it.
            ShardHelper.CreateNewServerIfRequired(ref shards);
            Assert.Equal(new[] { SceneConstants.Shard.Bravo, SceneConstants.Shard.Alpha, SceneConstants.Shard.Charlie }, shards.Select(s => s.ShardName));
            // Bravo at 0.5 is chosen over the two empty shards that were added.
            Assert.Equal(SceneConstants.Shard.Bravo, ShardHelper.GetPreferredShard(shards).ShardName);

            // The fullest shard that still has room; a full one is not chosen.
            shards = Shards(SceneConstants.Shard.Alpha, 0.5f, SceneConstants.Shard.Bravo, 0.9f, SceneConstants.Shard.Charlie, 0.2f);
            ShardHelper.CreateNewServerIfRequired(ref shards);
            // Three shards are known and Alpha still has room, so none is added.
            Assert.Equal(3, shards.Count);
            // Bravo at 0.9 is not chosen, so this rule treats 0.9 as full. Alpha at 0.5 then beats
            // Charlie at 0.2.
            Assert.Equal(SceneConstants.Shard.Alpha, ShardHelper.GetPreferredShard(shards).ShardName);

            // All full: one more shard is made, and that is where the player goes.
            shards = Shards(SceneConstants.Shard.Alpha, 0.8f, SceneConstants.Shard.Bravo, 0.9f, SceneConstants.Shard.Charlie, 1f);
            ShardHelper.CreateNewServerIfRequired(ref shards);
            // The new shard takes the next name after Charlie and goes at the end.
            Assert.Equal(SceneConstants.Shard.Delta, shards.Last().ShardName);
            Assert.Equal(SceneConstants.Shard.Delta, ShardHelper.GetPreferredShard(shards).ShardName);

            // More than three known, all full: still one more.
            List<Shard> many = Shards(SceneConstants.Shard.Alpha, 0.8f, SceneConstants.Shard.Bravo, 0.9f, SceneConstants.Shard.Charlie, 1f, SceneConstants.Shard.Delta, 1f);
            ShardHelper.CreateNewServerIfRequired(ref many);
            // With Alpha to Delta all full, Echo is added.
            Assert.Equal(SceneConstants.Shard.Echo, ShardHelper.GetPreferredShard(many).ShardName);

            // Friends come first: the shard with the most of them.
            shards[0].FriendsOnShard = 1;
            shards[2].FriendsOnShard = 2;
            // Charlie is chosen with two friends even though it is full, so friends outrank
            // fullness.
            Assert.Equal(SceneConstants.Shard.Charlie, ShardHelper.GetPreferredShard(shards).ShardName);
        }

        [Fact]
        public void RoomNamesCarryShardSceneAndHangarOwner()
        {
            // A null owner gives no "@" suffix.
            Assert.Equal("Live_Alpha_Workshop", TorbeniaRoom.GetFullRoomName(SceneConstants.Shard.Alpha, SceneConstants.Scene.Workshop, null));
            string hangar = TorbeniaRoom.GetFullRoomName(SceneConstants.Shard.Zulu, SceneConstants.Scene.MyHangar, "A1B2");
            Assert.Equal("Live_Zulu_MyHangar@A1B2", hangar);
            Assert.Equal(SceneConstants.Environment.Live, TorbeniaRoom.GetEnvironmentNameFromFullRoomName(hangar));
            Assert.Equal(SceneConstants.Shard.Zulu, TorbeniaRoom.GetShardNameFromFullRoomName(hangar));
            Assert.Equal(SceneConstants.Scene.MyHangar, TorbeniaRoom.GetSceneFromFullRoomName(hangar));
            Assert.Equal("A1B2", TorbeniaRoom.GetPlayerRoomPlayerIdFromFullRoomName(hangar));
            // The owner id is compared without regard to case, so "a1b2" matches "A1B2".
            Assert.True(TorbeniaRoom.SceneIsPlayerRoomScene(hangar, SceneConstants.Scene.MyHangar, "a1b2"));
            // Same owner but a different scene does not count as that player's room.
            Assert.False(TorbeniaRoom.SceneIsPlayerRoomScene(hangar, SceneConstants.Scene.HangarStore, "A1B2"));
            // A room name with no owner part is never that player's room.
            Assert.False(TorbeniaRoom.SceneIsPlayerRoomScene("Live_Zulu_MyHangar", SceneConstants.Scene.MyHangar, "A1B2"));
            // The short form without an environment is read as Live.
            Assert.Equal(SceneConstants.Scene.Office, TorbeniaRoom.GetSceneFromFullRoomName("Bravo_Office"));
            Assert.Equal(SceneConstants.Shard.Bravo, TorbeniaRoom.GetShardNameFromFullRoomName("Bravo_Office"));
        }

        [Fact]
        public void WaitThenLoadLoadsItsSceneAfterItsTime()
        {
            Game.Boot();
            WaitThenLoad loader = new GameObject("Splash").AddComponent<WaitThenLoad>();
            loader.SceneToLoad = "Empty";
            loader.TimeToWait = 2f;
            // At 1.8 seconds, before the 2-second time, the scene must not have changed yet.
            World.Wait(1.8f);
            Assert.NotEqual("Empty", SceneManager.GetActiveScene().name);
            // At 2.2 seconds the load has happened, and 0.2 seconds of slack allows for frame
            // timing.
            World.Wait(0.4f);
            Assert.Equal("Empty", SceneManager.GetActiveScene().name);
        }

        // ---------------------------------------------------------------- helpers
        private static List<Shard> Shards(params object[] nameAndFullness)
        {
            List<Shard> shards = new List<Shard>();
            for (int i = 0; i < nameAndFullness.Length; i += 2)
            {
                // Arguments come in name and fullness pairs, and unboxing needs the exact types.
                // An int such as 1 in place of 1f throws InvalidCastException, and an odd count
                // runs past the array's end.
                shards.Add(new Shard { ShardName = (SceneConstants.Shard)nameAndFullness[i], PercentageFull = (float)nameAndFullness[i + 1] });
            }
            return shards;
        }
    }
}
