// Stand-in for the app store's billing service (Google Play Billing / App Store in-app purchases),
// which the game's own IAPManager wraps: the products this app sells with their prices (the store
// listing, read from Data/Products.json beside the program), purchases (the store's screen
// pauses the app meanwhile), and the purchases the player owns (subscriptions until cancelled, a
// non-renewing one as well, whose time the app's server counts; one-off products until consumed).
// In memory.
// Every purchase comes back as not paid. Only a test's own call to SetNextPurchasePaidForTests
// makes the next purchase paid; no setting, start option or environment variable does.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Billing
{
    public enum BillingProductType
    {
        InApp,
        Subscription,
    }

    public enum BillingResponse
    {
        Ok,
        NotPaid,
        ItemUnavailable,
    }

    public class BillingProduct
    {
        public string Sku;
        public BillingProductType Type;
        public string Price;
    }

    public class BillingPurchase
    {
        public string Sku;
        public string OrderId;
        public BillingProductType Type;
        public DateTime PurchaseTime;
    }

    public static class BillingStore
    {
        private const string PRODUCTS_FILE = "Data/Products.json";

        private static Dictionary<string, BillingProduct> _products;
        private static readonly List<BillingPurchase> _ownedPurchases = new List<BillingPurchase>();
        private static bool _nextPurchasePaid;
        private static int _orderCount;

        /// <summary>
        /// For tests only: the next purchase of a listed product is paid. Nothing else sets this.
        /// </summary>
        public static void SetNextPurchasePaidForTests()
        {
            _nextPurchasePaid = true;
        }

        /// <summary>
        /// Forgets owned purchases and a pending paid answer (tests call it between tests).
        /// </summary>
        public static void Reset()
        {
            _ownedPurchases.Clear();
            _nextPurchasePaid = false;
            _orderCount = 0;
        }

        /// <summary>Null for a product the store does not list.</summary>
        public static BillingProduct GetProduct(string sku)
        {
            BillingProduct product;
            Products.TryGetValue(sku ?? string.Empty, out product);
            return product;
        }

        /// <summary>
        /// Starts a purchase. The store's own screen covers the app meanwhile, so the app is paused
        /// (OnApplicationPause) until the answer comes, on a later frame.
        /// </summary>
        public static void Purchase(string sku, Action<BillingResponse, BillingPurchase> onFinished)
        {
            BillingProduct product = GetProduct(sku);
            bool paid = _nextPurchasePaid;
            _nextPurchasePaid = false;

            UnityRuntime.Broadcast("OnApplicationPause", true);
            UnityRuntime.RunLater(() =>
            {
                UnityRuntime.Broadcast("OnApplicationPause", false);
                if (product == null)
                {
                    Debug.Log(string.Format("[Billing] Purchase {0}: item unavailable", sku));
                    onFinished(BillingResponse.ItemUnavailable, null);
                    return;
                }

                if (!paid)
                {
                    Debug.Log(string.Format("[Billing] Purchase {0}: not paid", sku));
                    onFinished(BillingResponse.NotPaid, null);
                    return;
                }

                _orderCount++;
                BillingPurchase purchase = new BillingPurchase()
                {
                    Sku = product.Sku,
                    OrderId = string.Format("GPA.{0:D4}", _orderCount),
                    Type = product.Type,
                    PurchaseTime = DateTime.UtcNow,
                };
                _ownedPurchases.Add(purchase);
                Debug.Log(string.Format("[Billing] Purchase {0}: paid, order {1}", sku, purchase.OrderId));
                onFinished(BillingResponse.Ok, purchase);
            });
        }

        /// <summary>Purchases the player owns: subscriptions, and products not consumed yet.</summary>
        public static List<BillingPurchase> GetOwnedPurchases()
        {
            return new List<BillingPurchase>(_ownedPurchases);
        }

        /// <summary>A consumed product may be bought again.</summary>
        public static void Consume(string orderId)
        {
            _ownedPurchases.RemoveAll(purchase => purchase.OrderId == orderId && purchase.Type == BillingProductType.InApp);
        }

        private static Dictionary<string, BillingProduct> Products
        {
            get
            {
                if (_products == null)
                {
                    _products = new Dictionary<string, BillingProduct>();
                    string path = Path.Combine(AppContext.BaseDirectory, PRODUCTS_FILE);
                    if (File.Exists(path))
                    {
                        foreach (BillingProduct product in JsonConvert.DeserializeObject<List<BillingProduct>>(File.ReadAllText(path)))
                        {
                            _products[product.Sku] = product;
                        }
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("[Billing] No store listing at {0}: no product is sold", path));
                    }
                }
                return _products;
            }
        }
    }
}
