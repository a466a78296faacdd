/*
 * Places a camera at (0,1,-10) and a 2-unit box collider at (0,1,0), then feeds touches to them
 * through Game.Touch. A touch at the screen centre is expected to hit the box, and one near the
 * corner is expected to miss it. The FSM's Idle state holds the click action and moves to Tapped
 * only on the Tapped event, so the active state name records whether a tap was recognised.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // The game's touch PlayMaker action under the FSM stand-in: TORBENIAClickAction.
    [Collection("Engine")]
    public class TouchActionTests : IDisposable
    {
        public TouchActionTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void TouchLiftedOverTheObjectFiresTheEvent()
        {
            Game.Boot();
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 1f, -10f);
            GameObject button = new GameObject("Button3D");
            button.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            button.transform.position = new Vector3(0f, 1f, 0f);
            Fsm fsm = button.AddComponent<PlayMakerFSM>().Fsm;
            fsm.AddState("Idle", new TORBENIAClickAction { GameObjectInstance = new FsmOwnerDefault(), EventToFireOnTouchEnded = FsmEvent.GetFsmEvent("Tapped") });
            fsm.AddState("Tapped");
            fsm.AddTransition("Idle", "Tapped", "Tapped");
            // A short wait runs frames so the FSM is in Idle before any touch arrives.
            World.Wait(0.1f);
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f), corner = new Vector2(100f, 100f);

            // A touch starting on it, or lifted elsewhere, is no tap; the hit is kept on the FSM.
            Game.Touch(TouchPhase.Began, centre);
            Assert.Equal("Idle", fsm.ActiveStateName);
            // Beginning a touch on the box stores the hit on the FSM but does not fire the event.
            Assert.Same(button.transform, fsm.RaycastHitInfo.transform);
            Game.Touch(TouchPhase.Ended, corner);
            Assert.Equal("Idle", fsm.ActiveStateName);
            // Lifting the touch over nothing clears the stored hit, and the state stays Idle.
            Assert.Null(fsm.RaycastHitInfo.transform);

            Game.Touch(TouchPhase.Began, centre);
            Game.Touch(TouchPhase.Ended, centre);
            // Only a touch that both begins and ends over the box fires the event.
            Assert.Equal("Tapped", fsm.ActiveStateName);
        }
    }
}
