using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>Lifty with Shifty and Swifty: the drive to the plane, the baggage game's progress, Tilly's repair.</summary>
    [Collection("Engine")]
    public class LssCarsTests : GameTest
    {
        /// <summary>The LSS prefab with its two carts (Swifty shows four bags), standing 30 m from the plane.</summary>
        public static LiftyShiftySwityCars Prefab(float percentageCarCanBreak)
        {
            LiftyShiftySwityCars lifty = Airport.Prefab<LiftyShiftySwityCars>("Lifty");
            // At 20 m/s the 30 m drive takes about 1.5 s, well inside the 5 s the test allows.
            lifty.transform.position = new Vector3(0f, 0f, 30f);
            lifty.GetComponent<NavMeshAgent>().speed = 20f;
            lifty.GetComponent<NavMeshAgent>().stoppingDistance = 1f;
            lifty.PercentageCarCanBreak = percentageCarCanBreak;
            lifty.AnimatorInstance = lifty.gameObject.AddComponent<Animator>();
            lifty.SmokeParticleSystem = Airport.Smoke(lifty);
            Game.Child(lifty.gameObject, "Pivot").AddComponent<Pivot>();
            lifty.ShiftyPrefab = Game.Child(lifty.gameObject, "Shifty").AddComponent<ShiftyCar>();
            lifty.SwiftyPrefab = Game.Child(lifty.gameObject, "Swifty").AddComponent<SwiftyCar>();
            foreach (GameObject cart in new[] { lifty.ShiftyPrefab.gameObject, lifty.SwiftyPrefab.gameObject })
            {
                // The carts are moved out from under Lifty to sit beside it, so Lifty's transform
                // doesn't carry them.
                cart.transform.SetParent(lifty.transform.parent, false);
                cart.AddComponent<SWS.bezierMove>();
                cart.AddComponent<NavMeshAgent>();
                cart.AddComponent<ClampAndFollow>();
            }
            Game.Child(lifty.ShiftyPrefab.gameObject, "Pivot").AddComponent<Pivot>();
            lifty.SwiftyPrefab.LiftyPivotPoint = Game.Child(lifty.SwiftyPrefab.gameObject, "LiftyPivot").AddComponent<Pivot>();
            lifty.SwiftyPrefab.ShiftyPivotPoint = Game.Child(lifty.SwiftyPrefab.gameObject, "ShiftyPivot").AddComponent<Pivot>();
            // Four bags, indexed 0 to 3, sit on Swifty.
            for (int i = 0; i < 4; i++)
            {
                GameObject bag = Game.Child(lifty.SwiftyPrefab.gameObject, "Bag" + i);
                bag.AddComponent<MeshRenderer>();
                bag.AddComponent<VisualLuggage>().Index = i;
            }
            AirportManager.Instance.LiftyShiftySwityCarsPrefab = lifty;
            return lifty;
        }

        public static int BagsOnSwifty()
        {
            // GetComponentsInChildren skips inactive objects by default, so only the bags
            // currently shown are counted.
            return LiftyShiftySwityCars.Instance.SwiftyInstance.GetComponentsInChildren<VisualLuggage>().Length;
        }

        public static WaitForLiftyStateAction Wait(LssState state, string eventName)
            => new WaitForLiftyStateAction { LssStateToWaitFor = state, EventOnArrival = Airport.Event(eventName), TimeToWaitBetweenPollChecks = 0.1f };

        // Lifty's flow at the plane: decide whether it breaks (and get it fixed), drive to the plane, unload it, refuel if low, park.
        internal static LiftyShiftySwityCars Enter(SceneConstants.Scene room, float percentageCarCanBreak)
        {
            LiftyShiftySwityCars prefab = Prefab(percentageCarCanBreak);
            // All four bubbles are set to show in the room the test enters.
            prefab.ShowPlaneUnloadingOHDScene = room;
            prefab.ShowPlaneLoadingOHDScene = room;
            prefab.ShowLiftyBreakageOHDScene = room;
            prefab.ShowRefuelOHDScene = room;
            return Airport.Enter(room, () => LiftyShiftySwityCars.Instance, (lifty, fsm) =>
            {
                fsm.AddState("Parked", new LiftyUpdateStateAction { StateToUpdate = LssState.ParkedInGarage });
                // The decide step waits on both states. Whichever is reached first sends its
                // event.
                fsm.AddState("Decide", new LiftyUpdateStateAction { StateToUpdate = LssState.DecideShouldBreak },
                    Wait(LssState.DoNotBreakOutsideAirport01, "GO"), Wait(LssState.BreakDownOutsideAirport01, "BREAK"));
                // Once repaired, Lifty reaching GoToGarage sends GO, and it drives on to the
                // plane.
                fsm.AddState("Broken", new LiftyUpdateStateAction { StateToUpdate = LssState.GoToBreakingSpot }, Wait(LssState.GoToGarage, "GO"));
                fsm.AddState("ToPlane", new SetLiftyAgentDestination { EventOnArrival = Airport.Event("ARRIVED") });
                fsm.AddState("Unload", new LiftyUpdateStateAction { StateToUpdate = LssState.ShowPlaneUnloadingInteraction },
                    Wait(LssState.FinishedPlaneUnloadingInteraction, "DONE"));
                fsm.AddState("Load", new LiftyUpdateStateAction { StateToUpdate = LssState.ShowPlaneLoadingInteraction },
                    Wait(LssState.FinishedPlaneLoadingInteraction, "DONE"));
                // Low fuel leads to Refuel. Otherwise it goes straight to the garage.
                fsm.AddState("CheckFuel", new LiftyRequireFuelAction { RequireFuelEvent = Airport.Event("LOW"), DoesNotRequireFuelEvent = Airport.Event("DONE") });
                fsm.AddState("Refuel", new LiftyUpdateStateAction { StateToUpdate = LssState.ShowRefuellingInteraction },
                    Wait(LssState.FinishedRefuellingInteraction, "DONE"));
                fsm.AddState("Garage", new LiftyUpdateStateAction { StateToUpdate = LssState.ParkedInGarage });
                fsm.AddGlobalTransition("LANDED", "Decide");
                // FUEL starts the fuel check from any state.
                fsm.AddGlobalTransition("FUEL", "CheckFuel");
                fsm.AddTransition("Decide", "GO", "ToPlane");
                fsm.AddTransition("Decide", "BREAK", "Broken");
                fsm.AddTransition("Broken", "GO", "ToPlane");
                fsm.AddTransition("ToPlane", "ARRIVED", "Unload");
                fsm.AddTransition("Unload", "DONE", "Load");
                fsm.AddTransition("Load", "DONE", "CheckFuel");
                fsm.AddTransition("CheckFuel", "LOW", "Refuel");
                fsm.AddTransition("CheckFuel", "DONE", "Garage");
                fsm.AddTransition("Refuel", "DONE", "Garage");
            });
        }

        [Fact]
        public void LiftyDrivesToThePlaneAndTheBaggageGameUnloadsAndLoadsIt()
        {
            LiftyShiftySwityCars lifty = Enter(SceneConstants.Scene.Airfield, 0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = lifty.GetComponent<PlayMakerFSM>();
            fsm.SendEvent("LANDED");

            // The agent brakes inside its stopping distance, so Lifty gets to the plane's anchor.
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Unload", 5f));
            Vector3 anchor = AirportManager.Instance.CurrentActivePlane.LssAnchorPoint.position;
            Assert.InRange(Vector3.Distance(lifty.transform.position, anchor), 0f, 0.75f);
            Assert.Equal(0, BagsOnSwifty());

            // The baggage game's players each send a quarter of the unloading (Swifty fills up), then of the loading (it empties).
            for (int game = 1; game <= 8; game++)
            {
                peer.Publish("Alpha", new BaggageGameMessage());
                World.Wait(0.2f);
                // Bags after message n: 1 to 4 for n from 1 to 4, then 3, 2, 1, 0 for n from 5 to
                // 8.
                Assert.Equal(game <= 4 ? game : 8 - game, BagsOnSwifty());
                // Messages 1 to 3 leave it unloading, 4 to 7 loading, and 8 sends it to the
                // garage.
                Assert.Equal(game < 4 ? "Unload" : game < 8 ? "Load" : "Garage", fsm.ActiveStateName);
            }
            Assert.True(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.PlaneLoadReady));
            // Since it reached the garage without refuelling, a fuel level of 0.6 did not count as
            // low.
            Assert.Equal(0.6f, lifty.FuelState, 3);
        }

        [Fact]
        public void TillyRepairsTheBrokenLifty()
        {
            LiftyShiftySwityCars lifty = Enter(SceneConstants.Scene.Airfield, 1f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            PlayMakerFSM fsm = lifty.GetComponent<PlayMakerFSM>();
            fsm.SendEvent("LANDED");
            World.Wait(0.2f);
            Assert.Equal("Broken", fsm.ActiveStateName);
            Assert.False(Airport.BubbleOf(lifty).IsInteractable);

            // Nobody holds a part; Tilly is called, and her fix starts the repair here and for the shard.
            World.Wait(3.5f);
            TillyController.OnTillyFinishingAction(TillyController.TillyInteraction.FixLss);
            World.Wait(0.1f);
            Assert.Equal(MetaInteractionsManager.MetaInteraction.LssBrokenInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            Assert.True(lifty.HasInteractionStarted);
            // The repair has up to 2.5 s to move Lifty out of Broken.
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName != "Broken", 2.5f));
            // The state is masked because it may hold other flags alongside GoToGarage.
            Assert.Equal(LssState.GoToGarage, lifty.CurrentLssState & LssState.GoToGarage);
        }
    }
}
