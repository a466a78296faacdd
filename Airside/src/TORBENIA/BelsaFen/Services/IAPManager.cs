using System;
using System.Collections.Generic;
using Billing;
using UnityEngine;

namespace TORBENIA.BelsaFen.Services
{
    /// <summary>
    /// The game's wrapper of the app store's billing: prices, purchases and the player's store
    /// subscriptions. A paid coin or airport point pack is granted through PlayerDataManager with
    /// the amounts of its IAPItem; a paid membership goes to the server as a membership purchase,
    /// whose answer comes back through CustomPurchaseCallback.
    /// </summary>
    public class IAPManager : MonoBehaviour
    {
        private static IAPManager _instance;
        public static IAPManager Instance { get { return _instance; } }

        /// <summary>
        /// Called by PlayerDataManager with the server's answer to a membership purchase; set only
        /// while a membership bought here is waiting for that answer.
        /// </summary>
        public Action<bool> CustomPurchaseCallback { get; set; }

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// The store's price text for the SKU; empty for a product the store does not sell.
        /// </summary>
        public string GetPrice(string sku)
        {
            BillingProduct product = BillingStore.GetProduct(sku);
            if (product == null)
            {
                TORBENIADebug.LogWarningFormat("IAPManager.GetPrice - The store does not sell {0}", sku);
                return string.Empty;
            }
            return product.Price;
        }

        public void Purchase(string sku, Action<bool> onComplete)
        {
            TORBENIADebug.LogFormat("IAPManager.Purchase - {0}", sku);
            // The store's screen pauses the app; Photon and chat do not reconnect by themselves
            // meanwhile (ShardManager, CommManager), until the result's Ok clears this.
            PlayerDataManager.Instance.IAPPurchaseAttempt = true;
            BillingStore.Purchase(sku, (response, purchase) => OnStorePurchaseFinished(sku, response, purchase, onComplete));
        }

        public bool CheckIfHasActiveSubscription()
        {
            return GetCurrentSubscriptionOrderIdByProductId().Count > 0;
        }

        /// <summary>
        /// One (product id, order id) pair per subscription the store says the player has.
        /// </summary>
        public List<KeyValuePair<string, string>> GetCurrentSubscriptionOrderIdByProductId()
        {
            List<KeyValuePair<string, string>> subscriptions = new List<KeyValuePair<string, string>>();
            foreach (BillingPurchase purchase in BillingStore.GetOwnedPurchases())
            {
                if (purchase.Type == BillingProductType.Subscription)
                {
                    subscriptions.Add(new KeyValuePair<string, string>(purchase.Sku, purchase.OrderId));
                }
            }
            return subscriptions;
        }

        private void OnStorePurchaseFinished(string sku, BillingResponse response, BillingPurchase purchase, Action<bool> onComplete)
        {
            if (response != BillingResponse.Ok)
            {
                TORBENIADebug.LogWarningFormat("IAPManager.OnStorePurchaseFinished - {0} not bought: {1}", sku, response);
                onComplete(false);
                return;
            }

            // A membership is a store subscription, the one-time one a subscription that does not
            // renew: PlayerDataManager sends every subscription the store lists to the server as
            // membership time, and cancels a membership the store no longer lists. Subscriptions are
            // not consumed.
            if (purchase.Type == BillingProductType.Subscription)
            {
                TORBENIADebug.LogFormat("IAPManager.OnStorePurchaseFinished - Membership {0} paid, order {1}", sku, purchase.OrderId);
                CustomPurchaseCallback = granted =>
                {
                    CustomPurchaseCallback = null;
                    onComplete(granted);
                };
                // The same pairs as PlayerDataManager.CheckIfNeedAdditionalTime sends.
                PlayerDataManager.Instance.PurchaseMembership(new List<object> { purchase.Sku.ToLower(), purchase.OrderId });
                return;
            }

            IAPItem item = Resources.Load<IAPItem>(InventoryHelpers.GetIapResourcePath(sku));
            if (item == null)
            {
                TORBENIADebug.LogErrorFormat("IAPManager.OnStorePurchaseFinished - No IAP item for {0}, order {1}", sku, purchase.OrderId);
                onComplete(false);
                return;
            }

            TORBENIADebug.LogFormat("IAPManager.OnStorePurchaseFinished - {0} paid, order {1}: {2} coins, {3} airport points",
                sku, purchase.OrderId, item.Coins, item.AirportPoints);
            PlayerDataManager.Instance.GrantCoinsAndAPs((int)item.Coins, (int)item.AirportPoints);
            BillingStore.Consume(purchase.OrderId);
            onComplete(true);
        }
    }
}
