using System;
using UnityEngine;
using Xunit;

namespace Airside.Tests.WorldJobs
{
    /// <summary>
    /// The room camera: it follows the avatar inside its strafing bounds, zooms and pans
    /// under the fingers (InputManager), glides to a view and back; Escape asks whether to quit.
    /// </summary>
    [Collection("Engine")]
    public class CameraTests : IDisposable
    {
        public CameraTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        static Transform InRoomCamera()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Room.Register(SceneConstants.Scene.Office, () => { });
            Game.TravelTo(SceneConstants.Scene.Office);
            World.Wait(1);
            return Camera.main.transform;
        }

        static void Walk(Vector3 destination)
        {
            PlayerAPI.Instance.PlayerMovement.SetTargetPosition(destination);
            Game.Until(() => Vector3.Distance(PlayerAPI.Instance.transform.position, destination) < 0.2f);
        }

        // Two fingers moving apart (or together) by the given pixels each, one frame.
        public static void Pinch(float spread)
        {
            Input.SetTouches(new Touch { position = new Vector2(700 - spread, 540), deltaPosition = new Vector2(-spread, 0), phase = TouchPhase.Moved },
                             new Touch { position = new Vector2(1220 + spread, 540), deltaPosition = new Vector2(spread, 0), phase = TouchPhase.Moved });
            UnityRuntime.Step(World.FrameTime);
            Input.SetTouches();
            World.Wait(1.5f);
        }

        /// <summary>A finger held past the tap window, then dragged right in steps of the given pixels.</summary>
        public static void DragRight(float step, int steps)
        {
            Vector2 finger = new Vector2(960, 540);
            Game.Touch(TouchPhase.Began, finger);
            Input.SetTouches(new Touch { position = finger, phase = TouchPhase.Stationary });
            World.Wait(0.3f);
            for (int i = 0; i < steps; i++)
            {
                finger.x += step;
                Game.Touch(TouchPhase.Moved, finger);
            }
            Game.Touch(TouchPhase.Ended, finger);
        }

        [Fact]
        public void CameraFollowsTheAvatarOnlyOutOfItsZoneAndNoFurtherThanItsBounds()
        {
            Transform camera = InRoomCamera();
            Assert.Equal(Room.CameraPosition, camera.position);

            // Inside the snap zone (15 either way) the camera holds still.
            Walk(new Vector3(10, 0, 0));
            World.Wait(1);
            Assert.Equal(0f, camera.position.x, 2);

            // Past its edge the zone moves along with the avatar, and the camera strafes after it up
            // to its strafing bound (20), turning toward it by no more than its bound (15 degrees).
            Walk(new Vector3(50, 0, 0));
            World.Wait(4);
            Assert.Equal(20f, camera.position.x, 2);
            Assert.Equal(15f, camera.eulerAngles.y, 1);
        }

        [Fact]
        public void PinchZoomsInAndADragPansTheZoomedView()
        {
            Transform camera = InRoomCamera();
            Vector3 rest = camera.position;

            Pinch(100);
            Assert.Equal(5f, Vector3.Distance(rest, camera.position), 2);
            Assert.Equal(0f, camera.position.x, 2);

            // Dragging right moves the view left: a tenth of the screen is a tenth of the 5 m pan range.
            DragRight(192, 1);
            Assert.Equal(-0.5f, camera.position.x, 2);
        }

        [Fact]
        public void CameraGlidesToAViewIgnoringZoomAndBackToTheAvatar()
        {
            Transform camera = InRoomCamera();
            CameraManager rig = camera.GetComponent<CameraManager>();
            Quaternion restRotation = camera.rotation;
            Transform view = new GameObject("StoreView").transform;
            view.position = new Vector3(5, 2, 0);
            view.rotation = Quaternion.LookRotation(new Vector3(-5, -1, 0));

            rig.SwitchToGoToTransformMode(view);
            World.Wait(8);
            Assert.Equal(CameraManager.CameraMode.GoToTransform, rig.Mode);
            Assert.InRange(Vector3.Distance(camera.position, view.position), 0f, 0.05f);
            Pinch(100);
            Assert.InRange(Vector3.Distance(camera.position, view.position), 0f, 0.05f);

            rig.SwitchToFollowPlayerMode();
            Game.Until(() => rig.Mode == CameraManager.CameraMode.FollowPlayer, 10);
            World.Wait(1);
            Assert.InRange(Vector3.Distance(camera.position, Room.CameraPosition), 0f, 0.1f);
            Assert.InRange(Quaternion.Angle(camera.rotation, restRotation), 0f, 0.1f);
        }

        [Fact]
        public void EscapeAsksWhetherToQuitAndCancelKeepsPlaying()
        {
            Game.Boot();
            WarningScreensUI warnings = UIManager.Instance.WarningScreensInstance;
            Input.SetKey(KeyCode.Escape, true);
            Input.SetKey(KeyCode.Escape, false);
            World.Wait(1.5f);
            Assert.True(warnings.IsShowingScreen(WarningScreensUI.WarningTitles.DoYouWantToQuit));

            // Cancel hides it; Escape shows it again.
            Game.Do("click WarningScreensUI/secondButton");
            World.Wait(1.5f);
            Assert.False(warnings.IsShowing);
            Input.SetKey(KeyCode.Escape, true);
            Input.SetKey(KeyCode.Escape, false);
            World.Wait(1.5f);
            Assert.True(warnings.IsShowingScreen(WarningScreensUI.WarningTitles.DoYouWantToQuit));
            Assert.False(Application.isQuitting);
        }
    }
}
