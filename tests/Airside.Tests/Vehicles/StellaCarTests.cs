using System;
using System.Linq;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>Stella the passenger stairs: disembarking and embarking, the break decision, a repair another player starts.</summary>
    [Collection("Engine")]
    public class StellaCarTests : GameTest
    {
        // Stella's flow: passengers off, passengers on, then the break decision, a repair if it broke, and park.
        static StellaCar Enter(SceneConstants.Scene room, float percentageCarCanBreak)
        {
            // The prefab is set up before the room is entered, so the Stella that spawns there
            // takes these values.
            StellaCar prefab = Airport.Prefab<StellaCar>("Stella");
            // The tests pass 0 to get the embark path and 1 to get the broken path.
            prefab.PercentageCarCanBreak = percentageCarCanBreak;
            prefab.SmokeParticleSystem = Airport.Smoke(prefab);
            // All three screens open in the room under test, so the bubble and the timer run where
            // the test taps.
            prefab.ShowDisembarkOHDScene = room;
            prefab.ShowEmbarkOHDScene = room;
            prefab.ShowBreakageOHDScene = room;
            AirportManager.Instance.StellaCarPrefab = prefab;

            return Airport.Enter(room, () => StellaCar.Instance, (stella, fsm) =>
            {
                fsm.AddState("Parked", new StellaUpdateStateAction { StateToUpdate = StellaState.ParkedInGarage });
                fsm.AddState("Disembark", new StellaUpdateStateAction { StateToUpdate = StellaState.ShowDisembarkingInteraction },
                    Wait(StellaState.FinishedDisembarkingInteraction, "NEXT"));
                fsm.AddState("Embark", new StellaUpdateStateAction { StateToUpdate = StellaState.ShowEmbarkingInteraction },
                    Wait(StellaState.FinishedEmbarkingInteraction, "NEXT"));
                // Decide ends one of two ways: BREAK if Stella reaches the breaking interaction,
                // or NEXT if it goes straight to the garage.
                fsm.AddState("Decide", new StellaUpdateStateAction { StateToUpdate = StellaState.DecideShouldBreak },
                    Wait(StellaState.ShowBreakingInteraction, "BREAK"), Wait(StellaState.GoToGarage, "NEXT"));
                // Broken sets no state of its own. It only waits for the garage, which follows the
                // end of a repair.
                fsm.AddState("Broken", Wait(StellaState.GoToGarage, "NEXT"));
                fsm.AddState("Garage", new StellaUpdateStateAction { StateToUpdate = StellaState.ParkedInGarage });
                // Global transitions, so LANDED and TAKEOFF enter the flow from whatever state the
                // machine is in.
                fsm.AddGlobalTransition("LANDED", "Disembark");
                fsm.AddGlobalTransition("TAKEOFF", "Decide");
                fsm.AddTransition("Disembark", "NEXT", "Embark");
                fsm.AddTransition("Embark", "NEXT", "Decide");
                fsm.AddTransition("Decide", "BREAK", "Broken");
                fsm.AddTransition("Decide", "NEXT", "Garage");
                fsm.AddTransition("Broken", "NEXT", "Garage");
            });
        }

        /// <summary>
        /// A poll every 0.1 seconds lets the 0.2-second waits in the tests see the next state.
        /// </summary>
        static WaitForStellaStateAction Wait(StellaState state, string eventName)
            => new WaitForStellaStateAction { StellaStateToWaitFor = state, EventOnArrival = Airport.Event(eventName), TimeToWaitBetweenPollChecks = 0.1f };

        [Fact]
        public void OneTapLetsThePassengersOffAndOneLetsThemOn()
        {
            StellaCar stella = Enter(SceneConstants.Scene.Workshop, 0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = stella.GetComponent<PlayMakerFSM>();
            int coins = Airport.ServerCoins();
            fsm.SendEvent("LANDED");
            World.Wait(0.2f);
            // After LANDED the bubble shows and can be tapped.
            Assert.True(Airport.Showing(Airport.BubbleOf(stella)) && Airport.BubbleOf(stella).IsInteractable);

            // The tap starts the timer for the shard; when it runs out the door opens for the passengers' half minute.
            Airport.Tap(stella);
            // The tap is published to the other players as the disembark interaction.
            Assert.Equal(MetaInteractionsManager.MetaInteraction.StellaDisembarkInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            // Once tapped, the bubble is locked, so a second tap cannot start the interaction
            // again.
            Assert.False(Airport.BubbleOf(stella).IsInteractable);
            World.Wait(2.2f);
            Assert.Equal(StellaState.DisembarkingPassengers, stella.CurrentStellaState);
            // A little of the half minute has already passed by the time this is checked, hence
            // the range rather than exactly 30.
            Assert.InRange(stella.PassengersDuration, 29f, 30f);
            World.Wait(30f);
            Assert.True(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.StellaDisembarkReady));
            Assert.Equal("Embark", fsm.ActiveStateName);

            Airport.Tap(stella);
            Assert.Equal(MetaInteractionsManager.MetaInteraction.StellaEmbarkInteraction, peer.Public<MetaInteractionMessage>().Last().MetaInteraction);
            World.Wait(2.2f);
            Assert.Equal(StellaState.EmbarkingPassengers, stella.CurrentStellaState);
            Assert.InRange(stella.PassengersDuration, 29f, 30f);

            // Each tap paid 25 coins.
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 50, 5f));
        }

        [Fact]
        public void AnotherPlayersRepairFixesStellaHere()
        {
            StellaCar stella = Enter(SceneConstants.Scene.Airfield, 1f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = stella.GetComponent<PlayMakerFSM>();
            int coins = Airport.ServerCoins();
            fsm.SendEvent("TAKEOFF");
            World.Wait(0.2f);
            Assert.Equal("Broken", fsm.ActiveStateName);
            // The break decision goes out as a bool reply, and with a chance of 1 that reply is
            // true.
            Assert.True(peer.Public<RequestBoolDecisionReply>().Single().BoolDecisionReply);
            // A broken Stella cannot be tapped here. The repair must come from the player holding
            // a part.
            Assert.False(Airport.BubbleOf(stella).IsInteractable);

            // Another player holds a part and taps: the repair runs here too, and Stella drives off when it ends.
            peer.Publish("Alpha", new MetaInteractionMessage { MetaInteraction = MetaInteractionsManager.MetaInteraction.StellaBrokenInteraction });
            World.Wait(0.2f);
            Assert.True(stella.HasInteractionStarted);
            World.Wait(2f);
            Assert.Equal("Garage", fsm.ActiveStateName);
            Assert.False(Airport.Showing(Airport.BubbleOf(stella)));
            World.Wait(0.5f);
            // A repair started by another player pays no coins in this room.
            Assert.Equal(coins, Airport.ServerCoins());
        }
    }
}
