/*
 * Tests real-money purchases: coin packs, airport points, one-time and recurring memberships. Each
 * purchase goes from the shop's tabs and buttons through the parental math gate to the store's
 * answer. Every test brings a new guest into a room, and most first mark it as approved by a
 * parent. They then use OpenShopAt to open a tab and AwaitAnswerThenOk to wait for the answer,
 * dismiss it and return to the room. Only a purchase that follows
 * BillingStore.SetNextPurchasePaidForTests is paid. The results are compared in PlayerDataManager
 * and in PlayFabServer.
 */
using System;
using Billing;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Store
{
    /// <summary>
    /// Real-money purchases from the shop's buttons, through the parental math
    /// gate, to IAPManager and the app store, which answers unpaid unless the test says otherwise.
    /// </summary>
    [Collection("Engine")]
    public class IAPPurchaseTests : IDisposable
    {
        public IAPPurchaseTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            // World.Reset runs a second time after Shutdown, so state from these tests is cleared
            // when the class finishes.
            Program.Shutdown();
            World.Reset();
        }

        static WarningScreensUI Warnings { get { return UIManager.Instance.WarningScreensInstance; } }
        static IAPUI Shop { get { return UIManager.Instance.IAPUIInstance; } }

        /// <summary>The shop opens on the tab last shown; a tab already on stays on.</summary>
        static void OpenShopAt(string tab)
        {
            Game.Do("click BuyButton");
            // Because isOn is checked first, the helper works whichever tab the shop opened on.
            if (!GameObject.Find(tab).GetComponent<Toggle>().isOn)
            {
                Game.Do("toggle " + tab);
            }
            Assert.True(Shop.MainPanelBg.gameObject.activeInHierarchy);
        }

        /// <summary>The store's answer is shown; the player presses OK and the game reconnects.</summary>
        static void AwaitAnswerThenOk(WarningScreensUI.WarningTitles expected)
        {
            Game.Until(() => Warnings.IsShowing);
            // The screen must be exactly the expected one, not just any warning.
            Assert.Equal(expected, Warnings.CurrentScreenName);
            // The please-wait text is hidden once the answer arrives.
            Assert.False(Shop.PleaseWaitText.gameObject.activeSelf);
            Game.Do("click WarningScreensUI/firstButton");
            // Pressing OK closes the shop and clears the purchase-attempt flag.
            Assert.False(Shop.MainPanelBg.gameObject.activeInHierarchy);
            Assert.False(PlayerDataManager.Instance.IAPPurchaseAttempt);
            // The next purchase only starts once the player is back in a room.
            Game.Until(() => Game.InRoom);
        }

        [Fact]
        public void CoinPackGoesThroughTheMathGateToTheStoresUnpaidAnswer()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Game.ApprovedByParent();
            OpenShopAt("CoinsTab");

            Game.Do("click CoinsPack");
            // The pack button opens the math gate first, and a right answer closes it.
            Assert.True(UIManager.Instance.MathGateUIInstance.Background.activeInHierarchy);
            Game.AnswerMathGate();
            Assert.False(UIManager.Instance.MathGateUIInstance.Background.activeInHierarchy);

            AwaitAnswerThenOk(WarningScreensUI.WarningTitles.IAPPurchaseFailed);
            // With the purchase unpaid, the balance stays at 200 on the client and on the server
            // alike.
            Assert.Equal(200, PlayerDataManager.Instance.Coins);
            Assert.Equal(200, PlayFabServer.GetVirtualCurrency(PlayerDataManager.Instance.PlayFabId, "cn"));
        }

        [Fact]
        public void UnapprovedAccountAndWrongSumBuyNothing()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Game.Do("click BuyButton");
            // A player whose parent has not approved the account gets FeatureUnavailable instead
            // of the shop.
            Assert.True(Warnings.IsShowingScreen(WarningScreensUI.WarningTitles.FeatureUnavailable));
            Assert.False(Shop.MainPanelBg.gameObject.activeInHierarchy);
            Game.Do("click WarningScreensUI/firstButton");

            Game.ApprovedByParent();
            OpenShopAt("CoinsTab");
            Game.Do("click CoinsPack");
            Game.AnswerMathGate(right: false);
            // After a wrong sum the gate stays open and shows feedback. No purchase starts, no
            // panel opens and no warning appears.
            World.Wait(1);
            Assert.True(UIManager.Instance.MathGateUIInstance.FeedbackText.gameObject.activeInHierarchy);
            Assert.True(UIManager.Instance.MathGateUIInstance.Background.activeInHierarchy);
            Assert.False(PlayerDataManager.Instance.IAPPurchaseAttempt);
            Assert.False(Shop.PurchaseFlowPanel.gameObject.activeInHierarchy);
            Assert.False(Warnings.IsShowing);
        }

        [Fact]
        public void AirportPointsAndBothMembershipsEndAtTheUnpaidAnswer()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Game.ApprovedByParent();

            // Each button is its own class (AirportPointsIAPUIButton, MembershipIAPButton).
            foreach (string[] pack in new[] { new[] { "AirportPointsTab", "AirportPointsPack" }, new[] { "MembershipTab", "Membership" } })
            {
                OpenShopAt(pack[0]);
                Game.Do("click " + pack[1]);
                Game.AnswerMathGate();
                AwaitAnswerThenOk(WarningScreensUI.WarningTitles.IAPPurchaseFailed);
            }

            // Recurring: after the gate, the three consents before Confirm buys.
            OpenShopAt("MembershipTab");
            // RecurringToggle has to be switched on before Membership is pressed, because that is
            // what picks the recurring kind.
            Game.Do("toggle RecurringToggle", "click Membership");
            Game.AnswerMathGate();
            RecurringMembershipPanelUI consent = Shop.RecurringMembershipPanelUI;
            // After the gate, the recurring kind shows the consent panel instead of the purchase
            // panel.
            Assert.True(consent.gameObject.activeInHierarchy);
            Assert.False(Shop.PurchasePanelRectTransform.gameObject.activeInHierarchy);
            Game.Do("toggle RecurringMembershipPanelUI/TermsOfUseToggle", "toggle RecurringMembershipPanelUI/AirportRulesToggle");
            // With two of the three consents ticked, Confirm is still disabled.
            Assert.False(consent.ConfirmButton.interactable);
            Game.Do("toggle RecurringMembershipPanelUI/PrivacyPracticesToggle", "click RecurringMembershipPanelUI/ConfirmButton");
            AwaitAnswerThenOk(WarningScreensUI.WarningTitles.IAPPurchaseFailed);
            // An unpaid recurring membership leaves the player without membership.
            Assert.False(PlayerDataManager.Instance.IsMember);
        }

        [Fact]
        public void PaidCoinPackAndMembershipAreGrantedThroughPlayerData()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Game.ApprovedByParent();
            string id = PlayerDataManager.Instance.PlayFabId;

            // The store is told to answer paid for the next purchase.
            BillingStore.SetNextPurchasePaidForTests();
            OpenShopAt("CoinsTab");
            Game.Do("click CoinsPack");
            Game.AnswerMathGate();
            AwaitAnswerThenOk(WarningScreensUI.WarningTitles.IAPPurchaseSuccessful);
            // 200 before plus the pack makes 700, on the server and in the client's copy alike.
            Assert.Equal(700, PlayFabServer.GetVirtualCurrency(id, "cn"));
            Assert.Equal(700, PlayerDataManager.Instance.Coins);

            // The one-time membership: granted, and still there after the reconnect's membership check.
            BillingStore.SetNextPurchasePaidForTests();
            OpenShopAt("MembershipTab");
            Game.Do("click Membership");
            Game.AnswerMathGate();
            AwaitAnswerThenOk(WarningScreensUI.WarningTitles.IAPPurchaseSuccessful);
            Game.Until(() => PlayerDataManager.Instance.IsMember);
            // After IsMember first turns true, two more seconds show that the membership check on
            // reconnect does not take it away again.
            World.Wait(2);
            Assert.True(PlayerDataManager.Instance.IsMember);
        }
    }
}
