using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>
    /// A player joining a shard where another player already runs the airport: the vehicles take
    /// the state the other player (the master) sends, through the chat service, and go on from there.
    /// </summary>
    [Collection("Engine")]
    public class JoinerTests : GameTest
    {
        [Fact]
        public void AJoinerTakesOverTheMastersRepair()
        {
            // Another player already holds the shard: the newcomer asks for the airport's state.
            PhotonServer.AddRemotePlayer("Live_Alpha_Airfield", "Peer", "Peer");
            GallonCar gallon = GallonCarTests.Enter(SceneConstants.Scene.Workshop, 0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            Assert.True(World.WaitUntil(() => gallon.IsWaitingForAirportFlowReply, 5f));

            peer.Tell(Airport.Me, new AirportStateMessage { AirportFlowStateData = AirportFlowState.Started, CurrentActivePlaneSkin = -1 });
            peer.Tell(Airport.Me, new GallonStateMessage
            {
                PositionData = new Vector3(10f, 0f, 5f),
                RotationData = Quaternion.identity,
                GallonStateData = GallonState.GoToBreakingSpot | GallonState.ShowBreakingInteraction,
                ShowingBrokenInteractionData = true,
                HasInteractionStartedData = true,
                ElapsedInteractionAnimationTimeData = 1.5f,
                FsmActiveStateNameData = "Broken",
            });
            World.Wait(0.2f);
            Assert.False(gallon.IsWaitingForAirportFlowReply);
            Assert.Equal(new Vector3(10f, 0f, 5f), gallon.transform.position);
            Assert.Equal("Broken", gallon.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.True(gallon.HasInteractionStarted);

            // The repair goes on from where the master was (1.5 of 2 seconds), not from the start.
            World.Wait(0.8f);
            Assert.Equal("Garage", gallon.GetComponent<PlayMakerFSM>().ActiveStateName);
        }

        [Fact]
        public void AJoinerTakesTheMastersFuelAndRefuelsInTwentyTaps()
        {
            PhotonServer.AddRemotePlayer("Live_Alpha_Airfield", "Peer", "Peer");
            LiftyShiftySwityCars lifty = LssCarsTests.Enter(SceneConstants.Scene.Workshop, 0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            Assert.True(World.WaitUntil(() => lifty.IsWaitingForAirportFlowReply, 5f));
            int coins = Airport.ServerCoins();

            // The master's Lifty is parked, nearly out of fuel and due for maintenance.
            peer.Tell(Airport.Me, new AirportStateMessage { AirportFlowStateData = AirportFlowState.Started, CurrentActivePlaneSkin = -1 });
            peer.Tell(Airport.Me, new LssStateMessage { LssStateData = LssState.ParkedInGarage, FsmActiveStateNameData = "Parked", FuelStateData = 0.05f, MaintenanceStateData = 0.3f, NavMeshAgentEnabled = true });
            World.Wait(0.2f);
            Assert.False(lifty.IsWaitingForAirportFlowReply);
            Assert.Equal(0.05f, lifty.FuelState, 3);
            Assert.Equal(0.3f, lifty.MaintenanceState, 3);

            // So here too Lifty asks for fuel: twenty taps fill it, five coins each.
            lifty.GetComponent<PlayMakerFSM>().SendEvent("FUEL");
            World.Wait(0.2f);
            Assert.Equal("Refuel", lifty.GetComponent<PlayMakerFSM>().ActiveStateName);
            for (int tap = 0; tap < 20; tap++)
            {
                Airport.Tap(lifty);
            }
            World.Wait(0.2f);
            Assert.Equal("Garage", lifty.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal(MetaInteractionsManager.MetaInteraction.LssRefuellingInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            Assert.False(lifty.RequireFuel);
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 100, 5f));
        }
    }
}
