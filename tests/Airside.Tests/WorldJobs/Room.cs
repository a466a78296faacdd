using System;
using UnityEngine;

namespace Airside.Tests.WorldJobs
{
    /// <summary>
    /// A room of the shard as the host builds it, its camera posed as a room's scene holds it (above
    /// and behind the spawn point, looking down on it), with a test's own objects on top; where the
    /// room's camera shows a point, for a finger to tap it.
    /// </summary>
    static class Room
    {
        public static readonly Vector3 CameraPosition = new Vector3(0, 6, -8);

        public static void Register(SceneConstants.Scene scene, Action build)
        {
            Game.AddToRoom(scene, () =>
            {
                Transform camera = GameObject.Find("Main Camera").transform;
                camera.position = CameraPosition;
                camera.rotation = Quaternion.LookRotation(Vector3.zero - CameraPosition);
                // The rig's editor stand-in for the avatar stands where the avatar spawns.
                camera.GetComponent<CameraManager>().targetPlayer.position = Vector3.zero;
                build();
            });
        }

        /// <summary>The screen point where the main camera (60° high view, the screen's aspect) shows a world point.</summary>
        public static Vector2 ScreenPoint(Vector3 world)
        {
            Transform camera = Camera.main.transform;
            Vector3 offset = world - camera.position;
            float depth = Vector3.Dot(offset, camera.forward);
            float tan = (float)Math.Tan(30 * Math.PI / 180);
            float aspect = (float)Screen.width / Screen.height;
            float x = Vector3.Dot(offset, camera.right) / depth / (tan * aspect);
            float y = Vector3.Dot(offset, camera.rotation * Vector3.up) / depth / tan;
            return new Vector2((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height);
        }

        /// <summary>A short tap where the camera shows the point.</summary>
        public static void Tap(Vector3 world)
        {
            Game.Tap(ScreenPoint(world));
        }
    }
}
