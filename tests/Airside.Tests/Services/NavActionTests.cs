/*
 * Builds a small airport scene in code and checks two navigation actions through one tug's state
 * machine. Kept creates objects that survive scene loads, so the nav targets and the tug outlive
 * the switch to the control room. The waypoints are added while their parent is inactive, and
 * NavHelper is added before the parent is activated again. The FSM cycles Warp, Drive, Parked and
 * back to Warp on the Go event, and World.Wait advances game time between the checks.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Services
{
    // The game's navigation PlayMaker actions under the FSM stand-in: NavAgentWarp and
    // SetAgentDestination, driving a vehicle between the airport's nav targets (NavHelper) across a
    // room change.
    [Collection("Engine")]
    public class NavActionTests : IDisposable
    {
        public NavActionTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        // Kept over room loads, as the airport's vehicles and nav targets are.
        private static GameObject Kept(string name, Vector3 position, Transform parent = null)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            // With no parent, the object itself is marked DontDestroyOnLoad. With a parent,
            // SetParent(..., true) keeps its world position, so a child created at z 40 stays at z
            // 40 and survives the load along with its kept root.
            if (parent == null)
            {
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            else
            {
                go.transform.SetParent(parent, true);
            }
            return go;
        }

        [Fact]
        public void WarpThenDriveAfterTheDelayEachTripAndPauseOverRoomChange()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            GameObject targets = Kept("NavTargets", Vector3.zero);
            targets.SetActive(false);
            // Start and end are read back from the waypoints' transforms: (0,0,0) and (0,0,40),
            // the positions given to Kept.
            Vector3 start = Kept("LiftyParked", Vector3.zero, targets.transform).AddComponent<TORBENIAWayPoint>().transform.position;
            Vector3 end = Kept("ShiftyParked", new Vector3(0f, 0f, 40f), targets.transform).AddComponent<TORBENIAWayPoint>().transform.position;
            targets.AddComponent<NavHelper>();
            targets.SetActive(true);

            GameObject tug = Kept("Tug", new Vector3(10f, 0f, 0f));
            tug.AddComponent<NavMeshAgent>();
            Fsm fsm = tug.AddComponent<PlayMakerFSM>().Fsm;
            fsm.AddState("Warp", new NavAgentWarp { FsmOwnerGameObject = new FsmOwnerDefault(), NavTarget = NavHelper.NavTarget.LiftyParked });
            fsm.AddState("Drive", new SetAgentDestination { FsmOwnerGameObject = new FsmOwnerDefault(), NavTarget = NavHelper.NavTarget.ShiftyParked, DelayBeforeLeaving = 1f, EventOnArrival = FsmEvent.GetFsmEvent("Arrived") });
            fsm.AddState("Parked");
            fsm.AddTransition("Warp", "FINISHED", "Drive");
            fsm.AddTransition("Drive", "Arrived", "Parked");
            fsm.AddTransition("Parked", "Go", "Warp");

            // At 0.5 s the warp has happened but the 1 s DelayBeforeLeaving has not run out, so
            // the tug sits exactly on the start point instead of at its original x of 10.
            World.Wait(0.5f);
            Assert.Equal(start, tug.transform.position);
            // At 1.5 s the delay is over and the agent has started toward the end point, which
            // lies along +z.
            World.Wait(1f);
            Assert.True(tug.transform.position.z > 0f);
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Parked", 15f));
            // The tug counts as parked within 0.75 units of the end waypoint.
            Assert.True(Vector3.Distance(tug.transform.position, end) < 0.75f);

            // The second trip waits its delay again, and stops while the player changes room.
            fsm.Event("Go");
            World.Wait(0.5f);
            Assert.Equal(start, tug.transform.position);
            // Go plus 2 s puts the tug past its 1 s delay and already moving when the room switch
            // is requested.
            World.Wait(1.5f);
            ShardManager.Instance.SwitchRoom(SceneConstants.Scene.ControlRoom);
            Vector3 atTransition = tug.transform.position;
            Assert.True(World.WaitUntil(() => SceneManager.GetActiveScene().name == "ControlRoom"
                && ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToRoom, 10f));
            // Once the new scene is active and connected, 2.5 s of further waiting leaves the tug
            // exactly where it was at the switch.
            World.Wait(2.5f);
            Assert.Equal(atTransition, tug.transform.position);
            // The drive then resumes and still reaches Parked after the room change.
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Parked", 15f));
        }
    }
}
