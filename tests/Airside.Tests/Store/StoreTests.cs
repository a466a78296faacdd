/*
 * Drives the coin store and the vending machine end to end through UI clicks. The constructor puts
 * a new guest in a room. WalkInto places a store and opens its panel. Buy taps a button and waits
 * for the please-wait warning to close. Each test then compares local PlayerDataManager state with
 * the server's coins, inventory and user data. The helpers read shared singletons, so they are
 * only meaningful after the constructor has run.
 */
using PlayFab.Server;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Store
{
    /// <summary>
    /// The coin store and the vending machine, in the room the player stands in: walk up,
    /// pick an item, buy it with coins through PlayerDataManager and the PlayFab stand-in.
    /// </summary>
    [Collection("Engine")]
    public class StoreTests : GameTest
    {
        /// <summary>
        /// xUnit builds a new instance for every Fact, so each test starts with a freshly joined
        /// guest.
        /// </summary>
        public StoreTests()
        {
            Game.NewGuestIntoRoom();
        }

        static WarningScreensUI Warnings { get { return UIManager.Instance.WarningScreensInstance; } }
        /// <summary>
        /// Reads the balance from the server side under the currency code "cn", so a match proves
        /// the purchase reached the server and not only PlayerDataManager.Coins.
        /// </summary>
        static int ServerCoins { get { return PlayFabServer.GetVirtualCurrency(PlayerDataManager.Instance.PlayFabId, "cn"); } }
        /// <summary>
        /// Checks only the local inventory list, not the server's.
        /// </summary>
        static bool Owns(string itemId) { return PlayerDataManager.Instance.AllInventoryItems.Exists(i => i.ItemId == itemId); }

        static StoreManager WalkInto(string storeId, bool isVendingMachine)
        {
            StoreManager store = StoreRoom.Store(storeId, isVendingMachine, 3);
            // Gives the engine one frame with the newly placed store before its panel is clicked.
            UnityRuntime.Step(World.FrameTime);
            Game.Do("click " + storeId + "/ZoomedOutPanel");
            // The cast gives the conditional operator a common type for the two different UI
            // singletons.
            BaseStoreUIManager screen = isVendingMachine ? (BaseStoreUIManager)VendingMachineUIManager.Instance : StoreUIManager.Instance;
            Game.Until(() => screen.StorePanel.activeInHierarchy);
            // Same, not Equal: the panel must have opened for this exact store instance.
            Assert.Same(store, screen.SelectedStore);
            return store;
        }

        /// <summary>Taps Buy and waits for the store's answer to be shown.</summary>
        static void Buy(string button)
        {
            Game.Do("click " + button);
            // The wait ends when the please-wait screen is gone, whatever the outcome, so callers
            // assert success or refusal themselves.
            Game.Until(() => !Warnings.IsShowingScreen(WarningScreensUI.WarningTitles.Store_PleaseWait));
        }

        [Fact]
        public void ClothesAreBoughtWithCoinsAndWorn()
        {
            WalkInto("Store_Gloves", false);
            Game.Do("click Store_Gloves/Avatar_Hands_1");
            // Starting balance traced: 80 paid leaves 120 (line below), so the guest starts with
            // 200.
            Assert.Equal("80", StoreUIManager.Instance.PriceText.text);

            Buy("StoreUI/BuyButton");
            Assert.True(Owns("Avatar_Hands_1"));
            Assert.Equal(120, PlayerDataManager.Instance.Coins);
            Assert.Equal(120, ServerCoins);
            // Buying clothes also equips them in the character's customisation data.
            Assert.Equal("Avatar_Hands_1", PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds[InventoryHelpers.InventoryItemClass.Hands]);
            // Polled, because the mesh combiner applies the equipped item later than the purchase
            // completes.
            Game.Until(() => PlayerAPI.Instance.SkinnedMeshCombiner.equippedBodyItems[InventoryHelpers.InventoryItemClass.Hands] == "Avatar_Hands_1");
            // The server copy under the "Hands" key is also written asynchronously, hence the
            // poll.
            Game.Until(() => PlayFabServer.GetUserData(PlayerDataManager.Instance.PlayFabId, "Hands") == "Avatar_Hands_1");
        }

        [Fact]
        public void OwnedItemAndTooFewCoinsBuyNothing()
        {
            WalkInto("Store_Shirts", false);
            Game.Do("click Store_Shirts/Avatar_Torso_3");
            // Buys Avatar_Torso_3 so the next click finds it owned; with a 200 start and 50 left
            // (asserted below), it costs 150.
            Buy("StoreUI/BuyButton");

            // Owned: shown as owned, Buy takes no tap.
            Game.Do("click Store_Shirts/Avatar_Torso_3");
            Assert.False(StoreUIManager.Instance.BuyButton.interactable);
            Assert.Equal("Owned", StoreUIManager.Instance.PriceText.text);

            // 250 coins with 50: the warning's Buy leads an unapproved player to the parent's approval.
            Game.Do("click Store_Shirts/Avatar_Torso_5", "click StoreUI/BuyButton");
            Assert.True(Warnings.IsShowingScreen(WarningScreensUI.WarningTitles.Store_NotEnoughCoinsTitle));
            Game.Do("click WarningScreensUI/secondButton");
            Assert.True(Warnings.IsShowingScreen(WarningScreensUI.WarningTitles.FeatureUnavailable));
            Assert.False(Owns("Avatar_Torso_5"));
            // The refused purchase left the server balance untouched at 50.
            Assert.Equal(50, ServerCoins);
        }

        [Fact]
        public void VendingMachineSellsUpToTheMostAPlayerMayHold()
        {
            StoreManager machine = WalkInto("Store_VendingMachine01", true);
            Game.Do("click Store_VendingMachine01/Consumable_Small");
            // Worked number: 200 - 50 = 150, the balance asserted a few lines down.
            Assert.Equal("50", VendingMachineUIManager.Instance.PurchaseButtonText.text);
            Buy("VendingMachineUI/BuyButton");
            // A successful vending purchase closes the machine's panel.
            Assert.False(VendingMachineUIManager.Instance.VendingMachineParentObject.gameObject.activeSelf);
            Assert.Equal(3, PlayFabServer.GetRemainingUses(PlayerDataManager.Instance.PlayFabId, "Consumable_Small"));
            Assert.Equal(150, ServerCoins);

            // Three held, three the most: the shelf ticks it, and Buy says so.
            StoreItemHandler slot = machine.SpawnPoints[0];
            // The first shelf slot's tick marks the item as already at its limit.
            Assert.True(slot.GetComponentInChildren<StoreDisplayHandler>().AlreadyPurchasedTick.gameObject.activeSelf);
            Game.Do("click Store_VendingMachine01/Consumable_Small", "click VendingMachineUI/BuyButton");
            Assert.True(Warnings.IsShowingScreen(WarningScreensUI.WarningTitles.Store_MaxPurchasedTitle));
            // The refusal at the limit takes no coins.
            Assert.Equal(150, ServerCoins);
        }
    }
}
