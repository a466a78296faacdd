/*
 * Tests the catering truck's landing flow. Enter configures a Frank prefab and hands it to
 * AirportManager. Through Airport.Enter it builds an FSM in which each state sets a FrankState and
 * waits for the state that fires the next event. Tests send LANDED themselves, then check FSM
 * state, crates, door triggers, bubble fill, flow flags, server coins and the messages a ChatPeer
 * sees on the shard's channel. The break chance chooses the branch: 0 leads to Food, 1 to Broken.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>Frank the catering truck: its FSM, the catering taps, Andy's help, Tilly's repair.</summary>
    [Collection("Engine")]
    public class FrankCarTests : GameTest
    {
        // Frank's flow after a landing: decide whether it breaks, then cater or break, then park.
        static FrankCar Enter(float percentageCarCanBreak)
        {
            FrankCar prefab = Airport.Prefab<FrankCar>("Frank");
            prefab.PercentageCarCanBreak = percentageCarCanBreak;
            prefab.DoorAnimator = Game.Child(prefab.gameObject, "Door").AddComponent<Animator>();
            prefab.SmokeParticleSystem = Airport.Smoke(prefab);
            prefab.ShowFoodOHDScene = SceneConstants.Scene.Airfield;
            prefab.ShowBreakingOHDScene = SceneConstants.Scene.Airfield;
            // Four crates indexed 0 to 3, all shown at the start of catering.
            for (int i = 0; i < 4; i++)
            {
                Game.Child(prefab.gameObject, "Crate" + i).AddComponent<VisualCatering>().Index = i;
            }
            AirportManager.Instance.FrankCarPrefab = prefab;

            // This lambda builds the FSM on the spawned truck before its Start runs.
            return Airport.Enter(SceneConstants.Scene.Airfield, () => FrankCar.Instance, (frank, fsm) =>
            {
                fsm.AddState("Parked", new FrankUpdateStateAction { StateToUpdate = FrankState.ParkedInGarage });
                // Decide holds two polling waits; whichever FrankState appears first fires FOOD or
                // BREAK.
                fsm.AddState("Decide", new FrankUpdateStateAction { StateToUpdate = FrankState.DecideShouldBreak },
                    Wait(FrankState.AllowFoodInteraction, "FOOD"), Wait(FrankState.GoToBreakingSpot, "BREAK"));
                fsm.AddState("Food", new FrankUpdateStateAction { StateToUpdate = FrankState.ShowFoodInteraction }, Wait(FrankState.FinishedFoodInteraction, "DONE"));
                fsm.AddState("Broken", new FrankUpdateStateAction { StateToUpdate = FrankState.ShowBreakingInteraction }, Wait(FrankState.GoToGarage, "DONE"));
                fsm.AddState("Garage", new FrankUpdateStateAction { StateToUpdate = FrankState.ParkedInGarage });
                // A global transition lets LANDED enter Decide from whatever state the FSM is in.
                fsm.AddGlobalTransition("LANDED", "Decide");
                fsm.AddTransition("Decide", "FOOD", "Food");
                fsm.AddTransition("Decide", "BREAK", "Broken");
                fsm.AddTransition("Food", "DONE", "Garage");
                fsm.AddTransition("Broken", "DONE", "Garage");
            });
        }

        static WaitForFrankStateAction Wait(FrankState state, string eventName)
            => new WaitForFrankStateAction { FrankStateToWaitFor = state, EventOnArrival = Airport.Event(eventName), TimeToWaitBetweenPollChecks = 0.1f };

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so a crate counts only while
        /// it is still active.
        /// </summary>
        static int CratesShown(FrankCar frank) => frank.GetComponentsInChildren<VisualCatering>().Length;

        static bool Door(FrankCar frank, string trigger) => frank.DoorAnimator.GetBool(Animator.StringToHash(trigger));

        [Fact]
        public void TwentyTapsRestockTheCatering()
        {
            // A break chance of 0 sends Decide down the catering branch.
            FrankCar frank = Enter(0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            int coins = Airport.ServerCoins();
            frank.GetComponent<PlayMakerFSM>().SendEvent("LANDED");
            // 0.2 s covers the 0.1 s polls of the Decide and Food waits.
            World.Wait(0.2f);
            Assert.Equal("Food", frank.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.True(Door(frank, "OpenDoor"));
            Assert.Equal(4, CratesShown(frank));

            // Each tap loads a twentieth; a crate leaves the truck for each quarter loaded.
            for (int tap = 1; tap < 20; tap++)
            {
                Airport.Tap(frank);
                Assert.Equal(tap / 20f, Airport.BubbleOf(frank).FillMeterImage.fillAmount, 3);
                if (tap % 5 != 0)
                {
                    Assert.Equal(3 - tap / 5, CratesShown(frank));
                }
            }
            Assert.False(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.FrankReady));

            // The twentieth tap completes the catering.
            Airport.Tap(frank);
            World.Wait(0.3f);
            Assert.True(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.FrankReady));
            Assert.Equal("Garage", frank.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal(0, CratesShown(frank));
            Assert.True(Door(frank, "CloseDoor"));
            Assert.False(Airport.Showing(Airport.BubbleOf(frank)));
            Assert.Equal(MetaInteractionsManager.MetaInteraction.FrankFoodInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            // 100 coins for 20 taps, 5 per tap, matching the single tap paid in the Andy test.
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 100, 5f));

            // Another player's tap that arrives after the catering is full completes nothing again.
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            // A remote player's RPC arriving after completion must not publish a second
            // interaction message.
            PhotonServer.RpcFromRemotePlayer(friend, frank.GetComponent<PhotonView>(), "FrankFoodInteractionRPC");
            World.Wait(0.3f);
            Assert.Single(peer.Public<MetaInteractionMessage>());
        }

        [Fact]
        public void AndyCatersWhenNobodyTaps()
        {
            FrankCar frank = Enter(0f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            int coins = Airport.ServerCoins();
            frank.GetComponent<PlayMakerFSM>().SendEvent("LANDED");
            // Exactly one tap, so the catering is left unfinished for Andy.
            Airport.Tap(frank);

            // Nobody else taps: after the wait Andy takes the job, and his finishing it completes the catering.
            Assert.True(World.WaitUntil(() => AndyController.Instance.CurrentJob == AndyController.AndyInteraction.FrankFood, 10f));
            // Andy finishing his job completes the catering on the player's behalf.
            AndyController.Instance.FinishCurrentJob();
            World.Wait(0.3f);
            NPCInteractionMessage andy = peer.Public<NPCInteractionMessage>().Single();
            Assert.Equal(MetaInteractionsManager.MetaInteraction.AndyFinishJob, andy.MetaInteraction);
            Assert.Equal((int)AndyController.AndyInteraction.FrankFood, andy.InteractionType);
            Assert.True(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.FrankReady));
            Assert.Equal("Garage", frank.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.Equal(0, CratesShown(frank));

            // The one tap made was still paid; a second finish changes nothing.
            Assert.True(World.WaitUntil(() => Airport.ServerCoins() == coins + 5, 5f));
            // A repeated finish must not publish another message.
            AndyController.Instance.FinishCurrentJob();
            World.Wait(0.3f);
            Assert.Single(peer.Public<NPCInteractionMessage>());
        }

        [Fact]
        public void TillyRepairsTheBrokenTruck()
        {
            // A break chance of 1 forces the Broken branch.
            FrankCar frank = Enter(1f);
            ChatPeer peer = new ChatPeer("Peer", "Alpha");
            int coins = Airport.ServerCoins();
            frank.GetComponent<PlayMakerFSM>().SendEvent("LANDED");
            World.Wait(0.2f);
            Assert.Equal("Broken", frank.GetComponent<PlayMakerFSM>().ActiveStateName);
            // With no spare part held, the bubble shows but takes no tap.
            Assert.False(Airport.BubbleOf(frank).IsInteractable);

            // Nobody holds a spare part: the truck calls Tilly, and her fix starts the repair for the shard.
            World.Wait(3.5f);
            // Simulates Tilly completing her FixFrank action.
            TillyController.OnTillyFinishingAction(TillyController.TillyInteraction.FixFrank);
            World.Wait(0.1f);
            Assert.Equal(MetaInteractionsManager.MetaInteraction.FrankBrokenInteraction, peer.Public<MetaInteractionMessage>().Single().MetaInteraction);
            Assert.True(frank.HasInteractionStarted);
            // 2.1 s after the repair began, the FSM has reached Garage.
            World.Wait(2.1f);
            Assert.Equal("Garage", frank.GetComponent<PlayMakerFSM>().ActiveStateName);
            Assert.False(Airport.Showing(Airport.BubbleOf(frank)));
            World.Wait(0.5f);
            // Tilly's repair pays the player nothing.
            Assert.Equal(coins, Airport.ServerCoins());
        }
    }
}
