/*
 * Tests the lanyard's outfit tabs, called loadouts. Each tab keeps its own outfit, and after
 * closing the loadouts can be read back from PlayerPrefs and the worn item from the PlayFabServer
 * user data. The constructor brings a new guest into a room, and the helpers open the lanyard, put
 * the phone prop on from the first inventory cell and close it again. Worn reads a slot from the
 * avatar's customisation data. One test restores the loadouts with a new
 * LanyardConfigurationContainer, which is how a later session would read them.
 */
using PlayFab.Server;
using UnityEngine;
using Xunit;
using ItemClass = InventoryHelpers.InventoryItemClass;

namespace Airside.Tests.Store
{
    /// <summary>
    /// The lanyard's outfit loadouts. Each tab keeps an outfit; switching tabs dresses the
    /// avatar in the tab's outfit; closing saves the loadouts on the device and the worn outfit on
    /// the server.
    /// </summary>
    [Collection("Engine")]
    public class LanyardTests : GameTest
    {
        const string Phone = "Avatar_Props_Phone";

        public LanyardTests()
        {
            Game.NewGuestIntoRoom();
        }

        static LanyardUI Lanyard { get { return UIManager.Instance.LanyardUIInstance; } }
        /// <summary>
        /// This returns the item in the slot, or an empty string when the slot has none, because
        /// TryGetValue leaves itemId null for a missing key.
        /// </summary>
        static string Worn(ItemClass slot)
        {
            string itemId;
            PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds.TryGetValue(slot, out itemId);
            return itemId ?? string.Empty;
        }

        static void OpenLanyardAndWearPhone()
        {
            Game.Do("click LanyardButtonUI");
            Game.Until(() => Lanyard.LanyardsUIIsShowing);
            // The first inventory cell has to hold the phone before it can be clicked on.
            LanyardInventoryViewItemUI first = GameObject.Find("ViewItem_0").GetComponent<LanyardInventoryViewItemUI>();
            Assert.Equal(Phone, first.ItemInstance.ItemId);
            Game.Do("click ViewItem_0");
            Assert.Equal(Phone, Worn(ItemClass.RightHandProp));
        }

        static void CloseLanyard()
        {
            Game.Do("click LanyardUI/CloseButton");
            // The test waits until the lanyard is closed and the player is back in the room.
            Game.Until(() => !Lanyard.LanyardsUIIsShowing && Game.InRoom);
        }

        [Fact]
        public void EachTabKeepsItsOutfit()
        {
            Game.BecomeMember();
            OpenLanyardAndWearPhone();
            // For a member, the image shown on the members' tab is hidden.
            Assert.False(Lanyard.TabForMembersImage.gameObject.activeSelf);

            Game.Do("toggle Tab2");
            // Tab2 starts with its own outfit: no prop, and Avatar_Torso_1 on the torso.
            Assert.Equal(string.Empty, Worn(ItemClass.RightHandProp));
            Assert.Equal("Avatar_Torso_1", Worn(ItemClass.Torso));
            Game.Do("toggle Tab1");
            Assert.Equal(Phone, Worn(ItemClass.RightHandProp));

            CloseLanyard();
            // After closing, the worn prop reaches the server's user data under RightHandProp.
            Game.Until(() => PlayFabServer.GetUserData(PlayerDataManager.Instance.PlayFabId, "RightHandProp") == Phone);
        }

        [Fact]
        public void LoadoutsAreSavedOnTheDeviceForThisPlayerOnly()
        {
            OpenLanyardAndWearPhone();
            // A player who is not a member sees the members-only image.
            Assert.True(Lanyard.TabForMembersImage.gameObject.activeSelf);
            CloseLanyard();

            // The next session reads the loadouts back.
            LanyardConfigurationContainer next = new LanyardConfigurationContainer();
            // A new container reads the stored loadouts back.
            next.InitialiseConfigurations();
            Assert.Equal(LanyardConfigurationTabName.Tab1, next.CurrentTabName);
            Assert.Equal(Phone, next.CurrentConfiguration.Items[ItemClass.RightHandProp]);
            // Changing CurrentTabName also changes CurrentConfiguration, which now shows Tab2's
            // outfit without the phone.
            next.CurrentTabName = LanyardConfigurationTabName.Tab2;
            Assert.False(next.CurrentConfiguration.Items.ContainsKey(ItemClass.RightHandProp));

            // Loadouts another player saved on this device are dropped.
            const string Key = "LanyardConfiguration_Container_Data";
            // The stored text holds the player's display name. Swapping it for another name makes
            // the data look as though a different player saved it.
            PlayerPrefs.SetString(Key, PlayerPrefs.GetString(Key).Replace(PlayerDataManager.Instance.DisplayName, "SomeoneElse"));
            LanyardConfigurationContainer other = new LanyardConfigurationContainer();
            other.InitialiseConfigurations();
            // Data that does not match the player is ignored and its key is deleted.
            Assert.False(other.CurrentConfiguration.Items.ContainsKey(ItemClass.RightHandProp));
            Assert.False(PlayerPrefs.HasKey(Key));
        }
    }
}
