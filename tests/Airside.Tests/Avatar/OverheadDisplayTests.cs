/*
 * Tests the overhead display's timing by stepping time with World.Wait. A local chat message shows
 * at once and is relayed, holds at its initial alpha, fades, then deactivates. After that, RPCs
 * from a remote player's proxy show that proxy's chat bubble and the store bubble for the item it
 * looks at.
 */
using System;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// The display over an avatar: a chat bubble that shows what its player says, holds,
    /// then fades; the store bubble of the item a player looks at; all turned to the camera.
    /// </summary>
    [Collection("Engine")]
    public class OverheadDisplayTests : IDisposable
    {
        public OverheadDisplayTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void ChatBubbleShowsOverTheSpeakerHoldsThenFades()
        {
            Game.Boot();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            World.Wait(0.1f);
            PlayerOHD ohd = avatar.PlayerOHD;
            PlayerOHDUI ui = ohd.PlayerOhdui;

            // The bubble shows locally without any wait, and ReceiveChatMessage is sent to others.
            ohd.BroadcastChatMessage("Hello!");
            Assert.True(ui.ChatMessageCanvasGroup.gameObject.activeSelf);
            Assert.Equal("Hello!", ui.ChatMessageText.text);
            RelayedRpc sent = PhotonServer.SentToOthers[PhotonServer.SentToOthers.Count - 1];
            Assert.Equal("ReceiveChatMessage", sent.MethodName);
            Assert.Equal("Hello!", sent.Parameters[0]);

            // At 4.5 s the bubble still holds its initial alpha, and the UI matches the camera's
            // rotation.
            World.Wait(4.5f);
            Assert.Equal(ohd.InitialAlpha, ui.ChatMessageCanvasGroup.alpha);
            Assert.Equal(Camera.main.transform.rotation, ui.transform.rotation);
            // At 5.75 s the bubble is mid-fade, with alpha between 0.3 and 0.7.
            World.Wait(1.25f);
            Assert.InRange(ui.ChatMessageCanvasGroup.alpha, 0.3f, 0.7f);
            // At 7.25 s the fade has ended and the bubble is deactivated.
            World.Wait(1.5f);
            Assert.False(ui.ChatMessageCanvasGroup.gameObject.activeSelf);

            // The friend speaks: the bubble over their avatar; an item they look at in a store.
            GameObject proxy = PhotonServer.InstantiateForRemotePlayer(friend, "Avatar", new Vector3(2f, 0f, 2f), Quaternion.identity);
            World.Wait(0.1f);
            PlayerOHDUI friendUi = proxy.GetComponent<PlayerOHD>().PlayerOhdui;
            PhotonServer.RpcFromRemotePlayer(friend, proxy.GetComponent<PhotonView>(), "ReceiveChatMessage", "Hi there");
            World.Wait(0.1f);
            Assert.True(friendUi.ChatMessageCanvasGroup.gameObject.activeSelf);
            Assert.Equal("Hi there", friendUi.ChatMessageText.text);
            // The friend's bubble is separate, so the local bubble stays off.
            Assert.False(ui.ChatMessageCanvasGroup.gameObject.activeSelf);

            InventoryItem wrench = Resources.Load<InventoryItem>(InventoryHelpers.GetCustomisationResourcePath("Avatar_Props_Wrench"));
            // A new sprite gives the test its own instance to compare by reference with
            // Assert.Same.
            wrench.Icon = new Sprite();
            PhotonServer.RpcFromRemotePlayer(friend, proxy.GetComponent<PhotonView>(), "StoreBubbleState", true, "Avatar_Props_Wrench");
            Assert.True(friendUi.StoreBubbleImage.gameObject.activeSelf);
            Assert.Same(wrench.Icon, friendUi.StoreBubbleOverlayImage.sprite);
            // Sending false for the same item hides the store bubble again.
            PhotonServer.RpcFromRemotePlayer(friend, proxy.GetComponent<PhotonView>(), "StoreBubbleState", false, "Avatar_Props_Wrench");
            Assert.False(friendUi.StoreBubbleImage.gameObject.activeSelf);
        }
    }
}
