// Stand-in for the title's legacy cloud script on the PlayFab server (in memory): the player actions
// (first items, membership, currency grants, goodie bag, usernames, account deletion).
using System;
using System.Collections.Generic;
using System.Linq;
using Billing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Server
{
    internal static partial class CloudScript
    {
        // The title's virtual currencies.
        private const string COINS = "cn";
        private const string AIRPORT_POINTS = "AP";

        private const string INITIAL_ITEMS_KEY = "InitialCustomizationItems";
        private const string ACCOUNT_STATUS_KEY = "AccountStatus";
        private const string UNAPPROVED_STATUS = "Unapproved";
        private const string USERNAMES_KEY = "allUserNamesSharedKey";

        /// <summary>GiveFirstItems' keys that are not avatar slots.</summary>
        private static readonly string[] FirstItemsSettingKeys = { "ContentVersion", "Gender", "HairColorItemId", "SkinColorItemId", "ParentEmail" };

        // [ { ContentVersion, Gender, HairColorItemId, SkinColorItemId, ParentEmail, <slot class>: itemId... } ] → bool
        private static object GiveFirstItems(Call c)
        {
            Account player = c.Caller;
            JObject choice = (JObject)c.Arg(0);
            if (player.GetData(player.ReadOnlyData, INITIAL_ITEMS_KEY) != null)
            {
                c.Write("First items were given already");
                return false;
            }
            if ((string)choice["ContentVersion"] != c.Title.CatalogVersion)
            {
                c.Write("Unknown content version {0}", choice["ContentVersion"]);
                return false;
            }

            List<string> slotItems = choice.Properties()
                .Where(p => !FirstItemsSettingKeys.Contains(p.Name) && !string.IsNullOrEmpty((string)p.Value))
                .Select(p => (string)p.Value).ToList();
            var grants = new List<string>(slotItems) { (string)choice["HairColorItemId"], (string)choice["SkinColorItemId"] };
            grants.AddRange(c.Title.Internal("FirstItems").Values<string>());
            foreach (string itemId in grants)
            {
                if (string.IsNullOrEmpty(itemId) || c.Title.FindCatalogItem(itemId) == null)
                {
                    c.Write("Not in the catalog: '{0}'", itemId);
                    return false;
                }
            }

            foreach (string itemId in grants.Distinct())
            {
                PlayFabServer.GrantCatalogItem(player, itemId, 0);
            }
            foreach (JProperty setting in choice.Properties().Where(p => p.Name != "ContentVersion"))
            {
                player.SetData(player.Data, setting.Name, (string)setting.Value, c.Now);
            }
            player.SetData(player.ReadOnlyData, INITIAL_ITEMS_KEY, JsonConvert.SerializeObject(slotItems), c.Now);
            player.SetData(player.ReadOnlyData, ACCOUNT_STATUS_KEY, UNAPPROVED_STATUS, c.Now);
            c.Write("Gave {0} items", grants.Distinct().Count());
            return true;
        }

        // ---- Membership ----

        private static bool IsMember(Call c)
        {
            return c.Caller.MembershipEnds.HasValue && c.Caller.MembershipEnds.Value > c.Now;
        }

        // null → bool (membership active)
        private static object CheckIfMemberStatusChanged(Call c)
        {
            c.Write("Membership ends {0}", c.Caller.MembershipEnds);
            return IsMember(c);
        }

        // null → bool (a membership was cancelled)
        private static object CancelSubscription(Call c)
        {
            if (!IsMember(c))
            {
                c.Write("No membership to cancel");
                return false;
            }
            c.Caller.MembershipEnds = c.Now;
            c.Write("Membership cancelled");
            return true;
        }

        // [contentVersion, [productId, orderId, productId, orderId...]] → bool (membership active)
        private static object HandleMembershipPurchase(Call c)
        {
            string[] orders = Strings(c.Arg(1));
            JToken productDays = c.Title.Internal("MembershipProductDays");
            for (int i = 0; i + 1 < orders.Length; i += 2)
            {
                string productId = orders[i];
                string orderId = orders[i + 1];
                if (productDays[productId] == null)
                {
                    c.Write("Not a membership product: {0}", productId);
                }
                else if (c.Caller.ProcessedStoreOrders.Contains(orderId))
                {
                    c.Write("Order {0} was counted already", orderId);
                }
                else if (!StoreConfirmsOrder(productId, orderId))
                {
                    c.Write("The store does not confirm order {0}", orderId);
                }
                else
                {
                    DateTime from = IsMember(c) ? c.Caller.MembershipEnds.Value : c.Now;
                    c.Caller.MembershipEnds = from.AddDays((int)productDays[productId]);
                    c.Caller.ProcessedStoreOrders.Add(orderId);
                    c.Write("Order {0}: membership until {1:u}", orderId, c.Caller.MembershipEnds);
                }
            }
            return IsMember(c);
        }

        /// <summary>Asks the app store (the billing stand-in) whether the player owns this paid order.</summary>
        private static bool StoreConfirmsOrder(string productId, string orderId)
        {
            return BillingStore.GetOwnedPurchases().Any(p => p.OrderId == orderId && string.Equals(p.Sku, productId, StringComparison.OrdinalIgnoreCase));
        }

        // [contentVersion] → bool (coins were granted)
        private static object CheckIfMonthlyCoinsNeeded(Call c)
        {
            JToken monthly = c.Title.Internal("MemberMonthlyCoins");
            DateTime? last = c.Caller.LastMonthlyCoins;
            if (!IsMember(c) || (last.HasValue && c.Now - last.Value < TimeSpan.FromDays((int)monthly["IntervalDays"])))
            {
                c.Write("No monthly coins due (last {0})", last);
                return false;
            }
            PlayFabServer.AddCurrency(c.Caller, COINS, (int)monthly["Amount"]);
            c.Caller.LastMonthlyCoins = c.Now;
            c.Write("Granted {0} monthly coins", monthly["Amount"]);
            return true;
        }

        // ---- Currency ----

        // [coins, airportPoints] → { "cn": total, "AP": total, ["ErrorGrantingMaxCoins"], ["ErrorGrantingMaxAirportPoints"] }
        private static object GrantCurrency(Call c)
        {
            if (c.Caller.GrantDay != c.Now.Date)
            {
                c.Caller.GrantDay = c.Now.Date;
                c.Caller.GrantedOnDay.Clear();
            }
            JToken dailyMax = c.Title.Internal("MaxDailyGrant");
            var answer = new JObject();
            GrantUpToDailyMax(c, COINS, (int)c.Arg(0), (int)dailyMax[COINS], answer, "ErrorGrantingMaxCoins");
            GrantUpToDailyMax(c, AIRPORT_POINTS, (int)c.Arg(1), (int)dailyMax[AIRPORT_POINTS], answer, "ErrorGrantingMaxAirportPoints");
            return answer;
        }

        private static void GrantUpToDailyMax(Call c, string code, int amount, int dailyMax, JObject answer, string errorKey)
        {
            if (amount < 0)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "A grant cannot be negative");
            }
            int grantedToday;
            c.Caller.GrantedOnDay.TryGetValue(code, out grantedToday);
            int allowed = Math.Min(amount, Math.Max(0, dailyMax - grantedToday));
            PlayFabServer.AddCurrency(c.Caller, code, allowed);
            c.Caller.GrantedOnDay[code] = grantedToday + allowed;
            answer[code] = Currency(c.Caller, code);
            if (allowed < amount)
            {
                answer[errorKey] = amount - allowed;
                c.Write("{0}: {1} over today's maximum of {2}", code, amount - allowed, dailyMax);
            }
        }

        // ---- Goodie bag (one every GoodieBagIntervalDays) ----

        private static double GoodieBagDaysLeft(Call c)
        {
            if (!c.Caller.LastGoodieBag.HasValue)
            {
                return 0;
            }
            DateTime next = c.Caller.LastGoodieBag.Value.AddDays((double)c.Title.Internal("GoodieBagIntervalDays"));
            return Math.Max(0, (next - c.Now).TotalDays);
        }

        // null → double (days until the next bag; 0 when one is due)
        private static object GetRemainingGoodieBagDays(Call c)
        {
            double left = GoodieBagDaysLeft(c);
            c.Write("Next goodie bag in {0:0.00} days", left);
            return left;
        }

        // [contentVersion] → [what, amount]: a currency code or a catalog item id, and how many
        private static object GiveGoodieBag(Call c)
        {
            double left = GoodieBagDaysLeft(c);
            if (left > 0)
            {
                throw new PlayFabServerException(PlayFabErrorCode.CloudScriptError, string.Format("The next goodie bag is due in {0:0.00} days", left));
            }
            JArray rewards = (JArray)c.Title.Internal("GoodieBagRewards");
            JArray reward = (JArray)rewards[c.Caller.GoodieBagsGiven % rewards.Count];
            string what = (string)reward[0];
            int amount = (int)reward[1];
            if (what == COINS || what == AIRPORT_POINTS)
            {
                PlayFabServer.AddCurrency(c.Caller, what, amount);
            }
            else
            {
                for (int i = 0; i < amount; i++)
                {
                    PlayFabServer.GrantCatalogItem(c.Caller, what, 0);
                }
            }
            c.Caller.LastGoodieBag = c.Now;
            c.Caller.GoodieBagsGiven++;
            c.Write("Goodie bag: {0} x{1}", what, amount);
            return new[] { what, amount.ToString() };
        }

        // ---- Usernames (kept lower-case in the title's shared group data) ----

        private static List<string> Usernames()
        {
            string json;
            return SharedGroupData.TryGetValue(USERNAMES_KEY, out json) ? JsonConvert.DeserializeObject<List<string>>(json) : new List<string>();
        }

        private static void SaveUsernames(List<string> names)
        {
            SharedGroupData[USERNAMES_KEY] = JsonConvert.SerializeObject(names);
        }

        /// <summary>Takes a name in the list, as AddNewUsername does (PlayFabServer.SeedAccount).</summary>
        internal static void ClaimUsername(string name)
        {
            List<string> names = Usernames();
            names.Add(name.ToLowerInvariant());
            SaveUsernames(names);
        }

        // [] → string[]
        private static object GetAllUsernames(Call c)
        {
            return Usernames();
        }

        // [name] → bool (the name was free and is now taken)
        private static object AddNewUsername(Call c)
        {
            string name = ((string)c.Arg(0)).ToLowerInvariant();
            List<string> names = Usernames();
            if (names.Contains(name))
            {
                c.Write("Name taken: {0}", name);
                return false;
            }
            names.Add(name);
            SaveUsernames(names);
            return true;
        }

        // [oldName, newName] → bool
        private static object UpdateUsername(Call c)
        {
            string oldName = ((string)c.Arg(0) ?? string.Empty).ToLowerInvariant();
            string newName = ((string)c.Arg(1)).ToLowerInvariant();
            List<string> names = Usernames();
            if (names.Contains(newName) && newName != oldName)
            {
                c.Write("Name taken: {0}", newName);
                return false;
            }
            names.Remove(oldName);
            names.Add(newName);
            SaveUsernames(names);
            return true;
        }

        // [key] → bool
        private static object ClearSharedGroupData(Call c)
        {
            string key = (string)c.Arg(0);
            c.Write(SharedGroupData.Remove(key) ? "Cleared {0}" : "Nothing stored under {0}", key);
            return true;
        }

        // [debug flag] → bool (deleted). An account a parent has answered for is kept.
        private static object DeleteUser(Call c)
        {
            Account player = c.Caller;
            string status = player.GetData(player.ReadOnlyData, ACCOUNT_STATUS_KEY);
            if (status != null && status != UNAPPROVED_STATUS)
            {
                c.Write("Account status is {0}: not deleted", status);
                return false;
            }
            if (player.DisplayName != null)
            {
                List<string> names = Usernames();
                names.Remove(player.DisplayName.ToLowerInvariant());
                SaveUsernames(names);
            }
            PlayFabServer.DeleteAccount(player);
            c.Write("Deleted {0}", player.PlayFabId);
            return true;
        }
    }
}
