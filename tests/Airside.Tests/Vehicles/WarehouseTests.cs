using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>The warehouse screens: the hose unloads Swifty, the conveyors load it, each ending Lifty's step.</summary>
    [Collection("Engine")]
    public class WarehouseTests : GameTest
    {
        /// <summary>
        /// Counts every object under the screen whose name starts with the prefix, the screen
        /// itself and nested objects included.
        /// </summary>
        static int Shown(Component screen, string bagName)
        {
            return screen.GetComponentsInChildren<Transform>().Count(t => t.name.StartsWith(bagName));
        }

        [Fact]
        public void TheHoseEmptiesSwiftyAndTheConveyorsFillItAgain()
        {
            // Both screens are moved to the warehouse so they open in the room under test.
            LiftyShiftySwityCars prefab = LssCarsTests.Prefab(0f);
            prefab.ShowLssUnloadingOHDScene = SceneConstants.Scene.Warehouse;
            prefab.ShowLssLoadingOHDScene = SceneConstants.Scene.Warehouse;
            LiftyShiftySwityCars lifty = Airport.Enter(SceneConstants.Scene.Warehouse, () => LiftyShiftySwityCars.Instance, (spawned, fsm) =>
            {
                fsm.AddState("Parked", new LiftyUpdateStateAction { StateToUpdate = LssState.ParkedInGarage });
                fsm.AddState("Unload", new LiftyUpdateStateAction { StateToUpdate = LssState.ShowLssUnloadingInteraction },
                    LssCarsTests.Wait(LssState.FinishedLssUnloadingInteraction, "DONE"));
                fsm.AddState("Load", new LiftyUpdateStateAction { StateToUpdate = LssState.ShowLssLoadingInteraction },
                    LssCarsTests.Wait(LssState.FinishedLssLoadingInteraction, "DONE"));
                fsm.AddState("Garage", new LiftyUpdateStateAction { StateToUpdate = LssState.ParkedInGarage });
                // ARRIVED is global, so it starts unloading from any state.
                fsm.AddGlobalTransition("ARRIVED", "Unload");
                fsm.AddTransition("Unload", "DONE", "Load");
                fsm.AddTransition("Load", "DONE", "Garage");
            });
            PlayMakerFSM fsm = lifty.GetComponent<PlayMakerFSM>();
            WarehouseHose hose = UnityEngine.Object.FindObjectOfType<WarehouseHose>();
            WarehouseConveyors conveyors = UnityEngine.Object.FindObjectOfType<WarehouseConveyors>();

            // Unloading: a tap, the interaction's timer, then the hose takes the four bags off one by one.
            fsm.SendEvent("ARRIVED");
            World.Wait(0.2f);
            Airport.Tap(lifty);
            World.Wait(2.2f);
            Assert.Equal(LssState.LssUnloading, lifty.CurrentLssState);
            Assert.Equal(4, LssCarsTests.BagsOnSwifty());
            // By now one bag is on the hose and three are still on Swifty.
            World.Wait(7.2f);
            Assert.Equal(1, Shown(hose, "HoseBag"));
            Assert.Equal(3, LssCarsTests.BagsOnSwifty());
            // Two seconds later the hose has taken every bag off and shows none.
            World.Wait(2f);
            Assert.Equal(0, LssCarsTests.BagsOnSwifty());
            Assert.Equal(0, Shown(hose, "HoseBag"));
            // The rest of the step runs out after the last bag. Then the unload flag is set and
            // the machine moves on to Load.
            World.Wait(4.2f);
            Assert.True(AirportManager.Instance.AirportFlowStateInstance.HasFlag(AirportFlowState.LssUnloadReady));
            Assert.Equal("Load", fsm.ActiveStateName);

            // Loading: a tap, the timer, then the bags ride both conveyors into the machine and onto Swifty.
            Airport.Tap(lifty);
            World.Wait(2.2f);
            Assert.Equal(LssState.LssLoading, lifty.CurrentLssState);
            World.Wait(2f);
            // The bags are spread along the conveyors, so anywhere from one to four are on screen.
            Assert.InRange(Shown(conveyors, "ConveyorBag"), 1, 4);
            Assert.True(World.WaitUntil(() => Shown(conveyors, "MachineBag") > 0, 5f));
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Garage", 10f));
            Assert.Equal(4, LssCarsTests.BagsOnSwifty());
            // When loading ends, every bag is on Swifty and none is left on either screen.
            Assert.Equal(0, Shown(conveyors, "ConveyorBag") + Shown(conveyors, "MachineBag"));
        }
    }
}
