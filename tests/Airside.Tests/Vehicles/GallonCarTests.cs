using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>Gallon the fuel truck: its FSM, the multi-click fuelling, the break decision, the repair with a spare part.</summary>
    [Collection("Engine")]
    public class GallonCarTests : GameTest
    {
        // The flow the Gallon FSM runs when a plane has landed: decide whether it breaks, then fuel or break, then park.
        internal static GallonCar Enter(SceneConstants.Scene room, float percentageCarCanBreak)
        {
            GallonCar prefab = Airport.Prefab<GallonCar>("Gallon");
            prefab.PercentageCarCanBreak = percentageCarCanBreak;
            prefab.GallonFuelLevelMaterial = new Material(Shader.Find("Standard"));
            prefab.SmokeParticleSystem = Airport.Smoke(prefab);
            prefab.ShowFuelingOHDScene = room;
            prefab.ShowBreakingOHDScene = room;
            AirportManager.Instance.GallonCarPrefab = prefab;
            return Airport.Enter(room, () => GallonCar.Instance, (gallon, fsm) =>
            {
                fsm.AddState("Parked", new GallonUpdateStateAction { StateToUpdate = GallonState.ParkedInGarage });
                fsm.AddState("Decide", new GallonUpdateStateAction { StateToUpdate = GallonState.DecideShouldBreak },
                    Wait(GallonState.GoToFuellingSpot, "FUEL"), Wait(GallonState.GoToBreakingSpot, "BREAK"));
                fsm.AddState("Fuel", new GallonUpdateStateAction { StateToUpdate = GallonState.ShowFuellingInteraction }, Wait(GallonState.FinishedFuellingInteraction, "DONE"));
                fsm.AddState("Broken", new GallonUpdateStateAction { StateToUpdate = GallonState.ShowBreakingInteraction }, Wait(GallonState.GoToGarage, "DONE"));
                fsm.AddState("Garage", new GallonUpdateStateAction { StateToUpdate = GallonState.ParkedInGarage });
                fsm.AddGlobalTransition("LANDED", "Decide");
                fsm.AddGlobalTransition("Cleanup", "Parked");
                fsm.AddTransition("Decide", "FUEL", "Fuel");
                fsm.AddTransition("Decide", "BREAK", "Broken");
                fsm.AddTransition("Fuel", "DONE", "Garage");
                fsm.AddTransition("Broken", "DONE", "Garage");
            });
        }

        static WaitForGallonStateAction Wait(GallonState state, string eventName)
            => new WaitForGallonStateAction { GallonStateToWaitFor = state, EventOnArrival = Airport.Event(eventName), TimeToWaitBetweenPollChecks = 0.1f };

        [Fact]
        public void TwentyTapsFuelTheTruckAndTheFlowGoesOn()
        {
            GallonCar gallon = Enter(SceneConstants.Scene.Airfield, 0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = gallon.GetComponent<PlayMakerFSM>();
            int coins = Airport.ServerCoins();
            fsm.SendEvent("LANDED");
            World.Wait(0.2f);
            MetaInteractionOHD bubble = Airport.BubbleOf(gallon);
            Assert.Equal("Fuel", fsm.ActiveStateName);
            Assert.True(Airport.Showing(bubble) && bubble.IsInteractable);

            // Each tap fills a twentieth; the fuel gauge steps down at 30% and 60% (taps 6 and 12 sit on the edges).
            for (int tap = 1; tap < 20; tap++)
            {
                Airport.Tap(gallon);
                Assert.Equal(tap / 20f, bubble.FillMeterImage.fillAmount, 3);
                if (tap % 6 != 0)
                {
                    Assert.Equal(tap < 6 ? 0.75f : tap < 12 ? 0.5f : 0.25f, gallon.GallonFuelLevelMaterial.mainTextureOffset.x);
                }
            }
            Assert.False(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.GallonReady));
            Airport.Tap(gallon);
            World.Wait(0.5f);
            Assert.True(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.GallonReady));
            Assert.Equal("Garage", fsm.ActiveStateName);
            Assert.Equal(0f, gallon.GallonFuelLevelMaterial.mainTextureOffset.x);
            Assert.False(Airport.Showing(bubble));

            // The shard heard the truck is fuelled; the 20 taps paid 5 coins each; a late decision request gets the master's answer.
            Assert.Equal(MetaInteractionsManager.MetaInteraction.GallonFuelingInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 100, 5f));
            peer.Publish("Alpha", new RequestDecisionMessage { AirportDecision = AirportDecision.ShouldGallonBreak, SceneToReply = SceneConstants.Scene.Airfield });
            World.Wait(0.1f);
            Assert.Equal(new[] { false, false }, peer.Public<RequestBoolDecisionReply>().Select(reply => reply.BoolDecisionReply));
        }

        [Fact]
        public void AwayFromTheAirfieldTheMasterDecidesAndASparePartRepairs()
        {
            GallonCar gallon = Enter(SceneConstants.Scene.Workshop, 0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = gallon.GetComponent<PlayMakerFSM>();
            MetaInteractionOHD bubble = null;
            int coins = Airport.ServerCoins();
            Action landAndBreak = () =>
            {
                // Away from the Airfield the truck asks the Airfield's master whether it breaks (here: yes).
                fsm.SendEvent("LANDED");
                World.Wait(0.1f);
                Assert.Equal(SceneConstants.Scene.Airfield, peer.Public<RequestDecisionMessage>().Last().SceneToReply);
                peer.Publish("Alpha", new RequestBoolDecisionReply { AirportDecision = AirportDecision.ShouldGallonBreak, BoolDecisionReply = true });
                World.Wait(0.1f);
                Assert.Equal(GallonState.GoToBreakingSpot | GallonState.ShowBreakingInteraction, gallon.CurrentGallonState);
                bubble = Airport.BubbleOf(gallon);
            };

            // Without a spare part the bubble shows but takes no tap.
            landAndBreak();
            Assert.True(Airport.Showing(bubble) && !bubble.IsInteractable);
            Airport.Tap(gallon);
            Assert.Empty(peer.Public<MetaInteractionMessage>());

            // The shard resets the flow; next landing the player holds a spare part and the bubble takes the tap.
            peer.Publish("Alpha", new ResetLandingFlowMessage());
            World.Wait(0.1f);
            Assert.Equal("Parked", fsm.ActiveStateName);
            Airport.GiveSparePart();
            landAndBreak();
            Assert.True(bubble.IsInteractable);
            Airport.Tap(gallon);
            Assert.True(World.WaitUntil(() => PlayFab.Server.PlayFabServer.GetRemainingUses(Airport.Me, "Consumable_TillyPart") == null, 0.2f));
            Assert.Equal(MetaInteractionsManager.MetaInteraction.GallonBrokenInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            Assert.False(PlayerDataManager.Instance.HasSparePart());

            // Halfway through the repair a joiner asks for the state: the master sends where the repair is.
            World.Wait(1f);
            peer.Publish("Alpha", new RequestLandingFlowStateMessage());
            World.Wait(0.1f);
            GallonStateMessage state = peer.Private<GallonStateMessage>().Single();
            Assert.True(state.HasInteractionStartedData && state.ShowingBrokenInteractionData);
            Assert.Equal("Broken", state.FsmActiveStateNameData);
            Assert.InRange(state.ElapsedInteractionAnimationTimeData, 0.9f, 1.3f);

            // The repair ends on its timer: the truck drives to the garage and the fixer is paid.
            World.Wait(1.2f);
            Assert.Equal("Garage", fsm.ActiveStateName);
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 25, 5f));

            // Next flow nobody answers: after five seconds the truck fuels; a late answer changes nothing.
            peer.Publish("Alpha", new ResetLandingFlowMessage());
            World.Wait(0.1f);
            fsm.SendEvent("LANDED");
            World.Wait(4.5f);
            Assert.Equal("Decide", fsm.ActiveStateName);
            World.Wait(1f);
            peer.Publish("Alpha", new RequestBoolDecisionReply { AirportDecision = AirportDecision.ShouldGallonBreak, BoolDecisionReply = true });
            World.Wait(0.2f);
            Assert.Equal("Fuel", fsm.ActiveStateName);
        }
    }
}
