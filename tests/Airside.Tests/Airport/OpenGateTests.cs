using UnityEngine;
using Xunit;

namespace Airside.Tests.Airport
{
    /// <summary>The airfield gates a vehicle's FSM opens on its way.</summary>
    [Collection("Engine")]
    public class OpenGateTests : GameTest
    {
        [Fact]
        public void VehicleFsmOpensItsGateWhichClosesBackToItsPose()
        {
            Game.NewGuestIntoRoom();
            // Two gates in a fence turned a quarter round; Gallon's FSM drives through its gate.
            GameObject fence = new GameObject("Fence");
            fence.transform.rotation = Quaternion.Euler(0, 90, 0);
            OpenGate gallonGate = Gate(fence, Vehicle.Gallon);
            OpenGate frankGate = Gate(fence, Vehicle.Frank);
            var fsm = new GameObject("GallonRoute").AddComponent<PlayMakerFSM>().Fsm;
            fsm.AddState("Wait");
            fsm.AddState("ThroughGate", new OpenGateAction { VehicleGate = Vehicle.Gallon });
            fsm.AddGlobalTransition("Go", "ThroughGate");
            World.Wait(0.1f);

            fsm.Event("Go");
            World.Wait(2f);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 80, 0), gallonGate.transform.localRotation) < 0.1f);
            Assert.True(Quaternion.Angle(Quaternion.identity, frankGate.transform.localRotation) < 0.1f);
            // It stays open 5 s, swings back for 1 s and rests where it stood.
            World.Wait(5f);
            Assert.True(Quaternion.Angle(Quaternion.identity, gallonGate.transform.localRotation) < 0.1f);
        }

        static OpenGate Gate(GameObject fence, Vehicle vehicle)
        {
            GameObject gate = new GameObject(vehicle + "Gate");
            gate.transform.SetParent(fence.transform, false);
            OpenGate open = gate.AddComponent<OpenGate>();
            open.VehicleGate = vehicle;
            open.RotationWhenOpen = new Vector3(0, 80, 0);
            return open;
        }
    }
}
