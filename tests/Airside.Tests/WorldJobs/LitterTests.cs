using System;
using System.Linq;
using DarkTonic.MasterAudio;
using PlayFab.Server;
using UnityEngine;
using Xunit;

namespace Airside.Tests.WorldJobs
{
    /// <summary>
    /// Litter: the persistent LitterManager strews litter over a room as it activates; a tap
    /// on a piece walks the avatar to it, picks it up and pays a reward.
    /// </summary>
    [Collection("Engine")]
    public class LitterTests : IDisposable
    {
        public LitterTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        // The manager as the scene sets it: litter in every room, five coins and one airport point a piece.
        static void LitterEveryRoom()
        {
            LitterManager.Instance.PercentageToLitter = 1;
            LitterManager.Instance.CoinReward = new Vector2(5, 5);
            LitterManager.Instance.AirportPointsReward = new Vector2(1, 1);
        }

        [Fact]
        public void TappedLitterIsWalkedToPickedUpAndPaid()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            LitterEveryRoom();
            LitterObject spot = null;
            Room.Register(SceneConstants.Scene.Office, () =>
            {
                // A litter spot, on the layer that keeps a tap on it from being a plain walk.
                spot = new GameObject("LitterSpot").AddComponent<LitterObject>();
                spot.LitterNames = new[] { "Can", "Paper" };
                spot.gameObject.layer = LayerMask.NameToLayer(LayerName.BlockClick.ToString());
                spot.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
                spot.transform.position = new Vector3(3, 0.25f, 3);
            });
            Game.TravelTo(SceneConstants.Scene.Office);
            Assert.True(spot.gameObject.activeInHierarchy);
            Assert.Single(spot.transform.Cast<Transform>());
            string id = PlayerDataManager.Instance.PlayFabId;
            int coins = PlayFabServer.GetVirtualCurrency(id, "cn");
            int airportPoints = PlayFabServer.GetVirtualCurrency(id, "AP");

            Room.Tap(spot.transform.position);
            Game.Until(() => !spot.gameObject.activeSelf);
            Assert.InRange(Vector3.Distance(PlayerAPI.Instance.transform.position, spot.transform.position), 0f, 1.5f);
            Assert.Contains(MasterAudio.History, e => e.Name == SoundNames.AA_Generic_Litter_Pickup_3.ToString());
            Game.Until(() => PlayFabServer.GetVirtualCurrency(id, "cn") == coins + 5);
            Assert.Equal(airportPoints + 1, PlayFabServer.GetVirtualCurrency(id, "AP"));
        }

        [Fact]
        public void RoomWithoutLitterSpotsStillActivates()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            LitterEveryRoom();
            Room.Register(SceneConstants.Scene.Office, () => { });
            Game.TravelTo(SceneConstants.Scene.Office);
            Assert.Equal(GameConstants.ConnectionState.ConnectedToChannels, ApplicationManager.Instance.ConnectionState);
        }
    }
}
