using System;
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // Job 33, the game's touch PlayMaker action under the FSM stand-in: TORBENIAClickAction.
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

        private static void Touch(Vector2 position, TouchPhase phase)
        {
            Input.SetTouches(new Touch { position = position, phase = phase });
            World.Wait(0.03f);
        }

        [Fact]
        public void TouchLiftedOverTheObjectFiresTheEvent()
        {
            Program.Boot();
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
            World.Wait(0.1f);
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f), corner = new Vector2(100f, 100f);

            // A touch starting on it, or lifted elsewhere, is no tap; the hit is kept on the FSM.
            Touch(centre, TouchPhase.Began);
            Assert.Equal("Idle", fsm.ActiveStateName);
            Assert.Same(button.transform, fsm.RaycastHitInfo.transform);
            Touch(corner, TouchPhase.Ended);
            Assert.Equal("Idle", fsm.ActiveStateName);
            Assert.Null(fsm.RaycastHitInfo.transform);

            Touch(centre, TouchPhase.Began);
            Touch(centre, TouchPhase.Ended);
            Assert.Equal("Tapped", fsm.ActiveStateName);
        }
    }
}
