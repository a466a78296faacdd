using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Airport
{
    /// <summary>The landing flow of the airport, from the program's start.</summary>
    [Collection("Engine")]
    public class LandingFlowTests : GameTest
    {
        [Fact]
        public void NewShardMasterSpawnsTheAirportAndLandsTheFirstPlane()
        {
            Game.NewGuestIntoRoom();
            AirportManager airport = AirportManager.Instance;

            Assert.True(PhotonNetwork.isMasterClient);
            Plane plane = airport.CurrentActivePlane;
            Assert.False(plane.Visuals.activeSelf);
            Assert.NotNull(AndyController.Instance);
            Assert.NotNull(TillyController.Instance);
            Assert.NotNull(RogerController.Instance);

            // A new shard launches its first plane after 10 seconds, without waiting for the vehicles.
            World.Wait(9f);
            Assert.Equal(PlaneState.Inactive, plane.CurrentPlaneState);
            World.Wait(1.5f);
            Assert.Equal(PlaneState.Landing, plane.CurrentPlaneState);
            Assert.True(plane.Visuals.activeSelf);
            Assert.Equal(AirportFlowState.Started, airport.AirportFlowStateInstance);
            Assert.Equal(0, airport.CurrentActivePlaneSkin);
        }

        [Fact]
        public void PlaneVisitEndsInTakeOffAndTheCountdownLaunchesTheNextSkin()
        {
            AirportManager.Instance.PlanePrefabs = new[]
            {
                AirportGame.PlanePrefab("Jumbo", GameConstants.PlanePhotonId.Plane01, 2),
                AirportGame.PlanePrefab("Cargo", GameConstants.PlanePhotonId.Plane02, 1)
            };
            Game.NewGuestIntoRoom();
            AirportManager airport = AirportManager.Instance;
            Plane jumbo = airport.Planes[0];
            Text label = new GameObject("NextLanding").AddComponent<TimeToNextPlaneLanding>().GetComponent<Text>();

            World.Wait(10.5f);
            Assert.Equal(PlaneState.Landing, jumbo.CurrentPlaneState);
            Assert.Same(jumbo.Skins[0], jumbo.MySkinMaterial.mainTexture);
            // The landing animation's end sets Landed.
            World.Wait(3.5f);
            Assert.Equal(PlaneState.Landed, jumbo.CurrentPlaneState);

            // Vehicles report in; their flags add up to the flow state.
            airport.UpdateAirportFlowState(AirportFlowState.GallonReady);
            airport.UpdateAirportFlowState(AirportFlowState.FrankReady);
            Assert.Equal(AirportFlowState.Started | AirportFlowState.GallonReady | AirportFlowState.FrankReady, airport.AirportFlowStateInstance);

            // Towed out (as Hercules does): five seconds of the tower's line, then the take-off animation.
            airport.UpdateActivePlaneState(PlaneState.ReadyForTakeoff);
            World.Wait(7f);
            Assert.True(jumbo.Visuals.activeSelf);
            World.Wait(2f);
            Assert.Equal(PlaneState.Inactive, jumbo.CurrentPlaneState);
            Assert.False(jumbo.Visuals.activeSelf);
            Assert.Equal(AirportFlowState.None, airport.AirportFlowStateInstance);
            Assert.InRange(airport.TimeToNextLanding, 298, 300);
            World.Wait(1.5f);
            Assert.StartsWith("00:04:5", label.text);

            // A vehicle still busy when the countdown runs out holds the launch back by 30 seconds.
            FrankCar.Instance.UpdateFrankState(FrankState.FinishedFoodInteraction);
            AirportGame.Fast(300f);
            Assert.Equal(PlaneState.Inactive, jumbo.CurrentPlaneState);
            Assert.InRange(airport.TimeToNextLanding, 20, 30);
            FrankCar.Instance.UpdateFrankState(FrankState.Ready);
            AirportGame.Fast(30f);

            // Then the next skin of the same plane lands.
            Assert.Equal(PlaneState.Landing, jumbo.CurrentPlaneState);
            Assert.Equal(0, airport.CurrentActivePlaneIndex);
            Assert.Equal(1, airport.CurrentActivePlaneSkin);
            Assert.Same(jumbo.Skins[1], jumbo.MySkinMaterial.mainTexture);
        }

        [Fact]
        public void ResetFromTheShardAndTheStallWatchdogRelaunchTheFlow()
        {
            AirportManager.Instance.PlanePrefabs = new[] { AirportGame.PlanePrefab("Jumbo", GameConstants.PlanePhotonId.Plane01, 3, animationSeconds: 5f) };
            Game.NewGuestIntoRoom();
            var peer = new ChatPeer("P-OTHER", "Alpha");
            AirportManager airport = AirportManager.Instance;
            Plane jumbo = airport.Planes[0];
            World.Wait(16f);
            Assert.Equal(PlaneState.Landed, jumbo.CurrentPlaneState);
            AndyController.Instance.AddJob(AndyController.AndyInteraction.FrankFood);
            airport.UpdateAirportFlowState(AirportFlowState.GallonReady);
            World.Wait(5f);
            Assert.Equal(AndyController.AndyInteraction.FrankFood, AndyController.Instance.CurrentJob);

            // Another player resets the shard's flow: the plane goes, Andy drops his job, and a plane comes 10 s later.
            peer.Publish("Alpha", new ResetLandingFlowMessage());
            World.Wait(0.2f);
            Assert.Equal(PlaneState.Inactive, jumbo.CurrentPlaneState);
            Assert.False(jumbo.Visuals.activeSelf);
            Assert.Equal(AirportFlowState.None, airport.AirportFlowStateInstance);
            Assert.Equal(AndyController.AndyInteraction.None, AndyController.Instance.CurrentJob);
            World.Wait(10.5f);
            Assert.Equal(PlaneState.Landing, jumbo.CurrentPlaneState);
            Assert.Equal(1, airport.CurrentActivePlaneSkin);

            // A flow stuck for 1750 s plus the 300 s between landings is reset by this client, for the whole shard.
            AirportGame.Fast(2040f);
            Assert.Equal(PlaneState.Landed, jumbo.CurrentPlaneState);
            Assert.Empty(peer.Public<ResetLandingFlowMessage>());
            World.Wait(21.5f);
            Assert.Single(peer.Public<ResetLandingFlowMessage>());
            Assert.Equal(PlaneState.Landing, jumbo.CurrentPlaneState);
            Assert.Equal(2, airport.CurrentActivePlaneSkin);
        }
    }
}
