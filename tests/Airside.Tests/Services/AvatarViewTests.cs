/*
 * Checks the avatar preview cameras through the game's own flow. On the logged-in screen, the
 * offscreen preview avatar's camera renders only its own layer into the view's RawImage and orbits
 * on drag. In a room, the player's face and lanyard cameras are set up, the lanyard produces a PNG
 * snapshot and turns, and a remote player's avatar gets no cameras. Each test boots the game after
 * a world reset and shuts it down in Dispose.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Services
{
    // The avatar previews: the offscreen preview avatar and its camera (TemporaryAvatarViewManager,
    // the logged-in view), and the player's own face and lanyard cameras (FaceAvatarView, LanyardAvatarView).
    [Collection("Engine")]
    public class AvatarViewTests : IDisposable
    {
        public AvatarViewTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        private static int Mask(LayerName layer)
        {
            // Returns a mask holding only that layer's bit, found by the enum member's name.
            return LayerMask.GetMask(layer.ToString());
        }

        [Fact]
        public void PreviewOnLoggedInScreenThenPlayerCamerasInRoom()
        {
            Game.Boot();
            Game.RegisterGuest();
            Game.CreateCharacter();

            GameObject preview = GameObject.Find("AvatarViewTemporaryAvatar");
            Camera previewCamera = preview.GetComponentInChildren<Camera>();
            LoggedInAvatarViewUI view = UIManager.Instance.LoggedInUIInstance.LoggedInAvatarView;
            // The preview sits at (-1000, -1000, -1000), away from anything the scene shows.
            Assert.Equal(Vector3.one * -1000f, preview.transform.position);
            Assert.Same(view.GetComponent<RawImage>().texture, previewCamera.targetTexture);
            Assert.Equal(Mask(LayerName.TemporaryAvatarUI), previewCamera.cullingMask);

            // A drag turns the preview 0.3 degrees a pixel around the avatar, and its release is no tap.
            Vector3 offset = previewCamera.transform.position - preview.transform.position;
            view.OnPointerDown(new PointerEventData(EventSystem.current));
            view.OnDrag(new PointerEventData(EventSystem.current) { delta = new Vector2(100f, 0f) });
            view.OnPointerUp(new PointerEventData(EventSystem.current));
            Vector3 turned = previewCamera.transform.position - preview.transform.position;
            // Atan2 of x over z is the camera's bearing around the vertical axis, so the
            // difference between the two bearings is the turn. A 100-pixel drag at 0.3 degrees a
            // pixel gives 30.
            double turn = Math.Atan2(turned.x, turned.z) - Math.Atan2(offset.x, offset.z);
            Assert.Equal(30.0, Math.Abs(turn * 180.0 / Math.PI), 2);
            // An equal distance means the camera orbits the avatar rather than moving away from
            // it.
            Assert.Equal(offset.magnitude, turned.magnitude, 3);
            Assert.True(UIManager.Instance.LoggedInUIInstance.LoggedInUIIsShowing);

            // A tap on the preview takes the player in, like Play.
            Game.Do("click LoggedInUI/LoggedInAvatarView");
            Assert.True(World.WaitUntil(() => ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels, 15f));
            // Once the player is in a room, the main camera no longer draws the preview layer.
            Assert.Equal(0, Camera.main.cullingMask & Mask(LayerName.TemporaryAvatarUI));

            Camera face = PlayerAPI.Instance.FaceAvatarView.Camera;
            Camera lanyard = PlayerAPI.Instance.LanyardAvatarView.Camera;
            Assert.Equal("FaceAvatarViewCamera", face.name);
            Assert.True(face.enabled);
            Assert.Equal(0f, face.backgroundColor.a);
            Assert.False(lanyard.enabled);
            Assert.Equal(Mask(LayerName.Avatar), lanyard.cullingMask);
        }

        [Fact]
        public void LanyardSnapshotIsA256PngAndOthersAvatarsGetNoCamera()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            LanyardAvatarView lanyard = PlayerAPI.Instance.LanyardAvatarView;

            RenderTexture screen = new RenderTexture(64, 32, 16);
            RenderTexture.active = screen;
            string png = null;
            lanyard.SaveImageToPNGBase64String(image => png = image);
            // Still null right after the call: the image arrives during the 0.1 s wait that
            // follows, not within the call.
            Assert.Null(png);
            World.Wait(0.1f);

            byte[] bytes = Convert.FromBase64String(png);
            // The first four bytes are the start of the PNG signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
            // Width comes from the IHDR chunk's big-endian bytes 16 to 19, so bytes 0, 0, 1, 0
            // give 256. Bytes 20 to 23 hold the height.
            Assert.Equal(256, (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19]);
            Assert.Equal(256, (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23]);
            // The snapshot leaves the screen's render texture active again.
            Assert.Same(screen, RenderTexture.active);

            // The lanyard spins its camera around the avatar, and resets it.
            Vector3 start = lanyard.Camera.transform.localPosition;
            lanyard.Rotate(100f);
            Assert.NotEqual(start, lanyard.Camera.transform.localPosition);
            lanyard.ResetCameraTransform();
            Assert.Equal(lanyard.CameraOffsetFromAvatar, lanyard.Camera.transform.localPosition);

            // Another player's avatar in the room gets no render camera.
            PhotonPlayer other = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Other", "other");
            GameObject otherAvatar = PhotonServer.InstantiateForRemotePlayer(other, "Avatar", Vector3.zero, Quaternion.identity);
            World.Wait(0.1f);
            // The remote avatar also has FaceAvatarView and LanyardAvatarView, but their Camera
            // stays null.
            Assert.Null(otherAvatar.GetComponent<FaceAvatarView>().Camera);
            Assert.Null(otherAvatar.GetComponent<LanyardAvatarView>().Camera);
        }
    }
}
