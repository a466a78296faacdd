/*
 * Boots the game, brings a guest into a room and checks the HUD against PlayerDataManager and the
 * PlayFab server calls the test makes. The first test drives a coin grant through the counter's
 * count-up and then reads the server balance; the second opens and closes the phone through
 * Game.Do commands and checks the avatar's movement lock, its hand prop and the RPCs sent to a
 * remote player. Each test starts from World.Reset and ends with Program.Shutdown, and the shared
 * Engine collection keeps xUnit from running these tests in parallel with the others in it.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using PlayFab.Server;
using TORBENIA.Airside.CommonCode;
using TORBENIA.MeshVR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// The HUD in the room: the coin and airport point counters (counting up what the
    /// player earns), the bar's buttons unlocked once the player's data is in, the spare-part
    /// indicator, and the phone menu.
    /// </summary>
    [Collection("Engine")]
    public class HudTests : IDisposable
    {
        /// <summary>
        /// Resets the shared world before each test so nothing from an earlier test carries over.
        /// </summary>
        public HudTests()
        {
            World.Reset();
        }

        /// <summary>
        /// xUnit calls Dispose after each test method, whether it passes or fails, so shutdown
        /// always runs.
        /// </summary>
        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void CountersCountUpWhatThePlayerEarnsAndTheBarIsReady()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // The short wait lets the HUD read the player's data before the counters and buttons
            // are checked.
            World.Wait(0.2f);
            PlayerHUDUI hud = UIManager.Instance.PlayerHUDUIInstance;
            Text coins = hud.TopBarPanelUI.CoinsFieldElementUI.CurrencyText;
            // Before any grant the counters show the stored values as plain integers, so each text
            // must equal the value's ToString.
            Assert.Equal(PlayerDataManager.Instance.Coins.ToString(), coins.text);
            Assert.Equal(PlayerDataManager.Instance.AirportPoints.ToString(), hud.TopBarPanelUI.AirportPointsElementUI.CurrencyText.text);
            PlayerHUDBottomBarPanelUI bar = hud.BottomBarPanelUI;
            // The button's name goes into the failure message so the button that is not ready can
            // be told apart.
            foreach (HUDBarButtonUI button in new HUDBarButtonUI[] { bar.SmartphoneButton, bar.EmotesButton, bar.LanyardButton, bar.MapButton, bar.ChatButton })
            {
                Assert.True(button.Button.interactable, button.name + " is ready");
            }
            // A new guest has no spare part, so the missing image is on and the available image
            // off.
            Assert.True(hud.TopBarPanelUI.SparePartUI.PartMissingImage.enabled);
            Assert.False(hud.TopBarPanelUI.SparePartUI.PartAvailableImage.enabled);

            // 50 coins earned: the counter climbs to the new sum over a second, to the coin sound.
            int before = PlayerDataManager.Instance.Coins;
            PlayerDataManager.Instance.GrantCoinsAndAPs(50, 0);
            World.Wait(0.6f);
            // Partway through the climb the text must lie strictly between the old and new sums,
            // so a counter that jumps straight to the end fails; for example, from 100 it must
            // read 101 to 149.
            Assert.InRange(int.Parse(coins.text), before + 1, before + 49);
            Assert.Contains(MasterAudio.History, sound => sound.Name == "AA_Coin_Get_Mario_Style");
            // 0.6 s plus 0.8 s is 1.4 s, past the one-second climb, so the full sum must now show.
            World.Wait(0.8f);
            Assert.Equal((before + 50).ToString(), coins.text);
            // The extra wait lets the grant reach the server before its balance is read.
            World.Wait(0.5f);
            Assert.Equal(before + 50, PlayFabServer.GetVirtualCurrency(PlayerDataManager.Instance.PlayFabId, "cn"));

            // A spare part bought for Tilly shows on the bar.
            PlayFabServer.GrantItem(PlayerDataManager.Instance.PlayFabId, "Consumable_TillyPart");
            // Granting the item on the server does not touch the HUD; the client has to fetch its
            // inventory again before the indicator can change.
            PlayerDataManager.Instance.GetUserInventory();
            World.Wait(0.2f);
            Assert.True(hud.TopBarPanelUI.SparePartUI.PartAvailableImage.enabled);
            Assert.False(hud.TopBarPanelUI.SparePartUI.PartMissingImage.enabled);
        }

        [Fact]
        public void PhoneInHandWhileItsMenuIsOpenAndItsTabsShowOneAtATime()
        {
            Game.Boot();
            // The controller has to be on the avatar asset before the guest spawns, because the
            // avatar is made from that asset.
            Play.UseAvatarController();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            // A remote player is needed so that RPCs sent to others are recorded in SentToOthers.
            PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            World.Wait(0.1f);
            SmartphoneUI phone = UIManager.Instance.SmartphoneUIInstance;

            Game.Do("click SmartphoneButtonUI");
            World.Wait(0.1f);
            Assert.True(phone.SmartPhoneParentRectTransform.gameObject.activeSelf);
            Assert.False(avatar.PlayerMovement.CanMove);
            Assert.Equal("Avatar_Props_Phone", avatar.SkinnedMeshCombiner.equippedBodyItems[InventoryHelpers.InventoryItemClass.RightHandProp]);
            PropItem prop = avatar.GetComponentInChildren<PropItem>();
            // The prop hangs from the rig's right-hand bone; a trigger collider and a kinematic
            // rigidbody keep physics from pushing it or being pushed by it.
            Assert.Equal("mixamorig:RightHand", prop.transform.parent.name);
            Assert.True(prop.GetComponentInChildren<BoxCollider>().isTrigger);
            Assert.True(prop.GetComponentInChildren<Rigidbody>().isKinematic);
            // Others are told to play the device animation and receive the new customization.
            Assert.Contains(PhotonServer.SentToOthers, rpc => rpc.MethodName == "PlayAnimationLogic" && (int)rpc.Parameters[0] == (int)AnimationHelper.AnimationType.UseDevice);
            Assert.Contains(PhotonServer.SentToOthers, rpc => rpc.MethodName == "UpdateCustomizationSharedNetworkData");
            // Friends opens first; before the parent approves, it says how many days are left instead.
            Assert.True(phone.FriendsToggle.isOn);
            Assert.False(phone.FriendsRectTransform.gameObject.activeSelf);
            Assert.True(phone.FeatureUnavailableInSmartphoneInstance.gameObject.activeSelf);
            Assert.Equal("FeatureRequiresParentApprovalDaysLeft", phone.FeatureUnavailableInSmartphoneInstance.DaysLeftToApproveText.LocalisationTerm);

            // Switching to another tab hides the approval notice.
            Game.Do("toggle OptionsToggle");
            Assert.False(phone.FeatureUnavailableInSmartphoneInstance.gameObject.activeSelf);

            // Closing reverses the opening: movement is unlocked, the hand slot is emptied and the
            // bottom bar shows again.
            Game.Do("click SmartphoneUI/CloseButton");
            World.Wait(0.1f);
            Assert.False(phone.SmartPhoneParentRectTransform.gameObject.activeSelf);
            Assert.True(avatar.PlayerMovement.CanMove);
            Assert.Null(avatar.SkinnedMeshCombiner.equippedBodyItems[InventoryHelpers.InventoryItemClass.RightHandProp]);
            Assert.True(UIManager.Instance.PlayerHUDUIInstance.BottomBarPanelUI.gameObject.activeSelf);

            // Approved: Friends opens; going to another tab hides it.
            Game.ApprovedByParent();
            Game.Do("click SmartphoneButtonUI");
            Game.Do("toggle FriendsToggle");
            Assert.True(phone.FriendsRectTransform.gameObject.activeSelf);
            // Tabs are exclusive: turning Lobby on deactivates Friends.
            Game.Do("toggle LobbyToggle");
            Assert.True(phone.LobbyRectTransform.gameObject.activeSelf);
            Assert.False(phone.FriendsRectTransform.gameObject.activeSelf);
        }
    }
}
