using System;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// Footsteps: each step the walk animation marks plays a clip for the floor under the
    /// avatar and the player's gender, or the clip of a size or zombie power-up while it runs; the
    /// player's own steps are louder than other avatars'.
    /// </summary>
    [Collection("Engine")]
    public class FootstepsTests : IDisposable
    {
        public FootstepsTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void StepsSoundOfTheFloorUnderfootOrOfTheRunningPowerUp()
        {
            Game.Boot();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            PlayerFootsteps feet = avatar.GetComponent<PlayerFootsteps>();
            Play.Floor("Floor_Metal");
            World.Wait(1.1f);

            // Right foot first, then left, on metal, for a boy; at the player's volume.
            Assert.Equal(new[] { "AA_Sneaker_RIGHT_FOOT_METAL_MALE", "AA_Sneaker_LEFT_FOOT_METAL_MALE" }, Steps(feet, 2));
            Assert.Equal(feet.PercentageOfVolumeForPlayerFootsteps, MasterAudio.History.Last().Volume);

            // A grow potion starts: giant steps until it ends and the next floor check.
            BuffManager.Instance.NotifyStartBuff(BuffManager.GIANT_FOOTESTEPS_CONSUMABLE);
            World.Wait(1.1f);
            Assert.Equal(new[] { "AA_GIANT_FOOT_Right", "AA_GIANT_FOOT_Left" }, Steps(feet, 2));
            BuffManager.Instance.NotifyEndBuff(BuffManager.GIANT_FOOTESTEPS_CONSUMABLE);
            World.Wait(1.1f);
            Assert.Equal(new[] { "AA_Sneaker_RIGHT_FOOT_METAL_MALE" }, Steps(feet, 1));

            // Onto a tiled floor; a floor named otherwise counts as concrete.
            avatar.transform.position = new Vector3(150f, 0f, 150f);
            GameObject tiles = Play.Floor("Lobby_Tile");
            tiles.transform.position = new Vector3(150f, -0.1f, 150f);
            tiles.GetComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 4f);
            World.Wait(1.1f);
            Assert.Equal(new[] { "AA_Sneaker_LEFT_FOOT_TILE_MALE" }, Steps(feet, 1));

            // Another player's avatar steps at the quieter volume.
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            GameObject proxy = PhotonServer.InstantiateForRemotePlayer(friend, "Avatar", new Vector3(1f, 0f, 1f), Quaternion.identity);
            World.Wait(0.1f);
            PlayerFootsteps proxyFeet = proxy.GetComponent<PlayerFootsteps>();
            proxyFeet.PlayNormalFootstep();
            Assert.Equal(proxyFeet.PercentageOfVolumeForProxyFootsteps, MasterAudio.History.Last().Volume);
            Assert.Same(proxy.transform, MasterAudio.History.Last().Source);
        }

        // The clips of the next steps, as the walk animation's step events play them.
        static string[] Steps(PlayerFootsteps feet, int count)
        {
            return Enumerable.Range(0, count).Select(i =>
            {
                feet.PlayNormalFootstep();
                return MasterAudio.History.Last().Name;
            }).ToArray();
        }
    }
}
