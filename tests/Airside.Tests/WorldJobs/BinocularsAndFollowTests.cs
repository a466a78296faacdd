/*
 * Tests the lookout binoculars and the follow rig by driving the game through the engine harness.
 * The first test registers a room builder that wires a lookout, a binocular camera with turning
 * limits and open and close buttons, travels there, then uses touches to check the lens takes
 * over, turns within its limits and hands the room camera back. The second test builds a tow
 * hierarchy and checks that the plane's pivot stays on Hercules's nested pivot and that both go to
 * their stands when released. Both tests share the "Engine" collection, so xUnit never runs them
 * in parallel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.WorldJobs
{
    /// <summary>
    /// Binoculars and follow: at a lookout the avatar raises its binoculars, turned by the
    /// finger within their limits, over the room camera's kept zoom; one object follows another's
    /// pivot (Swifty on Lifty, the plane on Hercules) and is brought to its stand when let go.
    /// </summary>
    [Collection("Engine")]
    public class BinocularsAndFollowTests : IDisposable
    {
        public BinocularsAndFollowTests()
        {
            // xUnit makes a new instance for each test, so this reset runs before every test and
            // keeps a previous test's objects out.
            World.Reset();
        }

        public void Dispose()
        {
            // The program is shut down before the world is cleared, so the next test's constructor
            // starts from an empty world.
            Program.Shutdown();
            World.Reset();
        }

        [Fact]
        public void BinocularsAtTheLookoutTurnWithinTheirLimitsAndGiveBackTheCamera()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BinocularManager binoculars = null;
            // The builder runs only when the room loads, so binoculars stays null until TravelTo
            // below.
            Room.Register(SceneConstants.Scene.Office, () =>
            {
                GameObject lookout = new GameObject("Lookout", typeof(MeshFilter));
                lookout.transform.position = new Vector3(4, 0, 2);
                binoculars = new GameObject("BinocularsCamera").AddComponent<BinocularManager>();
                binoculars.RotationSpeed = new Vector2(100, 100);
                // The minimum is above the maximum, so the allowed yaw wraps through 0, from 330
                // up to 30.
                binoculars.MinRotationClamp = new Vector2(330, 330);
                binoculars.MaxRotationClamp = new Vector2(30, 30);
                binoculars.BinocularsCanvas = new GameObject("BinocularsCanvas").AddComponent<Canvas>();
                OnClickShowBinoculars show = new GameObject("Binoculars").AddComponent<OnClickShowBinoculars>();
                show.Binoculars = binoculars;
                show.PositionPicker = lookout.AddComponent<PositionPicker>();
                Button open = new GameObject("LookoutSign", typeof(Canvas)).AddComponent<Button>();
                open.onClick.AddListener(() => show.SetVisibility(true));
                Button close = new GameObject("CloseButton").AddComponent<Button>();
                close.transform.SetParent(binoculars.BinocularsCanvas.transform);
                close.onClick.AddListener(() => show.SetVisibility(false));
            });
            Game.TravelTo(SceneConstants.Scene.Office);
            // The lens is the camera on the BinocularManager's object and stays disabled until the
            // binoculars are shown.
            Camera lens = binoculars.GetComponent<Camera>();
            Assert.False(lens.enabled);
            // The zoom is set before opening, and zoomed records that pose, so the last assertion
            // proves the binocular session leaves it intact.
            CameraTests.Pinch(100);
            Vector3 zoomed = Camera.main.transform.position;

            Game.Do("click LookoutSign");
            Game.Until(() => lens.enabled);
            // Clicking the sign first walks the avatar to the lookout at (4, 0, 2), and only then
            // does the lens come on.
            Assert.InRange(Vector3.Distance(new Vector3(4, 0, 2), PlayerAPI.Instance.transform.position), 0f, 0.3f);
            Assert.True(binoculars.BinocularsCanvas.gameObject.activeSelf);
            // Depth 1 draws the lens after the main camera, so it covers the room view.
            Assert.Equal(1f, lens.depth);
            Assert.False(Game.Tappable(UIManager.Instance.GetComponentInChildren<BuyButtonUI>(true).Button));
            // While the binoculars are open, walk requests are refused and return false.
            Assert.False(PlayerAPI.Instance.PlayerMovement.SetTargetPosition(Vector3.zero));

            // A tenth of the screen turns them 10 degrees; they turn from 330 round through 0 to 30, not past.
            CameraTests.DragRight(192, 2);
            Assert.Equal(20f, binoculars.transform.eulerAngles.y, 1);
            CameraTests.DragRight(192, 1);
            Assert.Equal(20f, binoculars.transform.eulerAngles.y, 1);
            CameraTests.DragRight(-288, 4);
            Assert.Equal(335f, binoculars.transform.eulerAngles.y, 1);

            // The button is found through the canvas path because it was parented under
            // BinocularsCanvas.
            Game.Do("click BinocularsCanvas/CloseButton");
            World.Wait(2);
            Assert.False(lens.enabled);
            Assert.False(binoculars.BinocularsCanvas.gameObject.activeSelf);
            Assert.True(Game.Tappable(UIManager.Instance.GetComponentInChildren<BuyButtonUI>(true).Button));
            Assert.True(PlayerAPI.Instance.PlayerMovement.SetTargetPosition(new Vector3(4, 0, 3)));
            // The drags also panned the room camera behind the lens; its zoom and pan are back as they were.
            Assert.InRange(Vector3.Distance(zoomed, Camera.main.transform.position), 0f, 0.01f);
        }

        [Fact]
        public void FollowerKeepsItsPivotOnTheTargetsAndIsBroughtToItsStandWhenLetGo()
        {
            // A plane whose follow rig carries its pivot, towed by Hercules (its pivot two levels down).
            Transform hercules = new GameObject("Hercules").transform;
            // The tow bar sits between Hercules and its pivot, so the pivot's world position
            // follows Hercules's rotation.
            Transform towBar = new GameObject("TowBar").transform;
            towBar.SetParent(hercules, false);
            Transform herculesPivot = new GameObject("Pivot").transform;
            herculesPivot.SetParent(towBar, false);
            herculesPivot.localPosition = new Vector3(0, 0, 3);
            ClampAndFollow plane = new GameObject("Plane").AddComponent<ClampAndFollow>();
            Transform planePivot = new GameObject("Pivot").transform;
            planePivot.SetParent(plane.transform, false);
            // The pivot is 5 behind the plane's origin, and following places the plane so that
            // this point sits on Hercules's pivot.
            planePivot.localPosition = new Vector3(0, 0, -5);
            Transform stand = new GameObject("JumboOnAirfield").transform;
            stand.position = new Vector3(-20, 0, 0);
            Transform herculesStand = new GameObject("HerculesOnAirfield").transform;
            herculesStand.position = new Vector3(-20, 0, 8);

            // The arguments are the follower's pivot, the target's pivot, the follower's stand and
            // then the target's stand.
            plane.SetClampingProperties(planePivot, herculesPivot, stand, herculesStand);
            plane.StartFollowing(true);
            hercules.position = new Vector3(10, 0, 0);
            hercules.rotation = Quaternion.Euler(0, 40, 0);
            World.Wait(0.1f);
            // Only 0.1 s after Hercules moves, the pivots already coincide, while the turn below
            // is still partway.
            Assert.InRange(Vector3.Distance(planePivot.position, herculesPivot.position), 0f, 0.001f);
            // It turns a twentieth of the remaining angle each physics step.
            float yaw = plane.transform.eulerAngles.y;
            Assert.InRange(yaw, 1f, 39f);
            World.Wait(5);
            Assert.Equal(40f, plane.transform.eulerAngles.y, 0);
            Assert.InRange(Vector3.Distance(planePivot.position, herculesPivot.position), 0f, 0.001f);

            // The second flag releases the plane and sends both it and Hercules to their stands.
            plane.StartFollowing(false, true);
            World.Wait(15);
            Assert.InRange(Vector3.Distance(plane.transform.position, stand.position), 0f, 0.45f);
            Assert.InRange(Vector3.Distance(hercules.position, herculesStand.position), 0f, 1f);
            Vector3 parked = plane.transform.position;
            // Once the plane is parked, moving Hercules no longer moves it, because following has
            // stopped.
            hercules.position += new Vector3(5, 0, 0);
            World.Wait(0.5f);
            Assert.Equal(parked, plane.transform.position);
        }
    }
}
