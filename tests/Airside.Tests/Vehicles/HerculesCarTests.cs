/*
 * Tests the tug's two towing interactions in one flow. A Hercules prefab with normal and towing
 * speeds and a pivot child is handed to AirportManager. Its FSM goes TowIn, AtStand, TowOut and
 * Taxi. The test sends LANDED and LOADED itself, taps the bubble each time, then checks FSM state,
 * agent speed, the plane's state, published interaction messages and coins.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>Hercules the tug: a tap tows the plane in, another tows it out for take-off.</summary>
    [Collection("Engine")]
    public class HerculesCarTests : GameTest
    {
        [Fact]
        public void ATapTowsThePlaneInAndAnotherTowsItOut()
        {
            HerculesCar prefab = Airport.Prefab<HerculesCar>("Hercules");
            prefab.NormalSpeed = 4f;
            prefab.TowingSpeed = 1.5f;
            prefab.ShowTowInOHDScene = SceneConstants.Scene.Airfield;
            prefab.ShowTowOutOHDScene = SceneConstants.Scene.Airfield;
            // Adds a Pivot component on a child named "Pivot".
            Game.Child(prefab.gameObject, "Pivot").AddComponent<Pivot>();
            AirportManager.Instance.HerculesCarPrefab = prefab;
            HerculesCar hercules = Airport.Enter(SceneConstants.Scene.Airfield, () => HerculesCar.Instance, (spawned, fsm) =>
            {
                // Tow in, bring the plane to its stand, then tow out and let it taxi.
                fsm.AddState("Parked", new HerculesUpdateStateAction { StateToUpdate = HerculesState.ParkedInGarage });
                // These waits set no EventOnArrival; the transitions out of TowIn and TowOut are
                // on FINISHED.
                fsm.AddState("TowIn", new HerculesUpdateStateAction { StateToUpdate = HerculesState.ShowTowInInteraction },
                    new WaitForHerculesStateAction { HerculesStateToWaitFor = HerculesState.GoToAirfield, TimeToWaitBetweenPollChecks = 0.1f });
                fsm.AddState("AtStand", new HerculesUpdateStateAction { StateToUpdate = HerculesState.FinishedTowingIn });
                fsm.AddState("TowOut", new HerculesUpdateStateAction { StateToUpdate = HerculesState.ShowTowOutInteraction },
                    new WaitForHerculesStateAction { HerculesStateToWaitFor = HerculesState.StartTaxiOut, TimeToWaitBetweenPollChecks = 0.1f });
                fsm.AddState("Taxi", new HerculesUpdateStateAction { StateToUpdate = HerculesState.FinishedTowingOut });
                fsm.AddGlobalTransition("LANDED", "TowIn");
                fsm.AddGlobalTransition("LOADED", "TowOut");
                fsm.AddTransition("TowIn", "FINISHED", "AtStand");
                fsm.AddTransition("TowOut", "FINISHED", "Taxi");
            });
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = hercules.GetComponent<PlayMakerFSM>();
            NavMeshAgent agent = hercules.GetComponent<NavMeshAgent>();
            int coins = Airport.ServerCoins();
            // Before any tow, the agent runs at NormalSpeed.
            Assert.Equal(4f, agent.speed);

            // Tow in: the tap starts the timer for the shard; then the tug pulls the plane, slowly, to its stand.
            fsm.SendEvent("LANDED");
            World.Wait(0.2f);
            Assert.True(Airport.Showing(Airport.BubbleOf(hercules)));
            Airport.Tap(hercules);
            Assert.Equal(MetaInteractionsManager.MetaInteraction.HerculesTowInInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            // 1.5 s after the tap the tow is still running.
            World.Wait(1.5f);
            Assert.Equal("TowIn", fsm.ActiveStateName);
            World.Wait(0.7f);
            // At 2.2 s the plane is at its stand, and the agent is at TowingSpeed.
            Assert.Equal(1.5f, agent.speed);
            Assert.Equal("AtStand", fsm.ActiveStateName);
            Assert.Equal(PlaneState.OnAirfieldUnloading, AirportManager.Instance.CurrentActivePlane.CurrentPlaneState);
            Assert.False(Airport.Showing(Airport.BubbleOf(hercules)));

            // Tow out: the tap, the timer, then Roger's seventeen seconds before the plane taxis; the tug is back to normal speed.
            fsm.SendEvent("LOADED");
            World.Wait(0.2f);
            Airport.Tap(hercules);
            Assert.Equal(MetaInteractionsManager.MetaInteraction.HerculesTowOutInteraction, peer.Public<MetaInteractionMessage>().Last().MetaInteraction);
            // Worked timing: 2.2 + 16 = 18.2 s is still short of the tap timer plus Roger's 17 s
            // (19.2 s), so TowOut holds. After 1.2 s more (19.4 s), Taxi is reached.
            World.Wait(2.2f + 16f);
            Assert.Equal("TowOut", fsm.ActiveStateName);
            World.Wait(1.2f);
            Assert.Equal("Taxi", fsm.ActiveStateName);
            Assert.Equal(PlaneState.ReadyForTakeoff, AirportManager.Instance.CurrentActivePlane.CurrentPlaneState);
            // After the tow out, the agent is back at NormalSpeed.
            Assert.Equal(4f, agent.speed);
            // The two tows together pay 50 coins.
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 50, 5f));
        }
    }
}
