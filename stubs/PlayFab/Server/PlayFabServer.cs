// Stand-in for the PlayFab server (in memory, in this process): the title's accounts, player data,
// inventories, currencies, friends, catalog and stores, and the answers to the client API calls.
// PlayFabClientAPI calls it; tests and the host call its public members to reset, seed and read it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.Server
{
    public static partial class PlayFabServer
    {
        private const string TITLE_FILE = "PlayFabTitle.json";

        private static TitleConfig _title;
        private static readonly List<Account> _accounts = new List<Account>();
        private static readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        /// <summary>Google access tokens the Google sign-in service has handed out, with the Google id each stands for.</summary>
        private static readonly Dictionary<string, string> _googleTokens = new Dictionary<string, string>();
        private static long _lastId;

        /// <summary>The server's clock (UTC). Tests may replace it; Reset puts the real clock back.</summary>
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;

        // ---------------------------------------------------------------------------------------
        // Reset, seed and read (tests and host)
        // ---------------------------------------------------------------------------------------

        /// <summary>Forgets every account, session and cloud-script state (and the saved state file), reloads the title file, and logs the client out.</summary>
        public static void Reset()
        {
            ForgetSavedState();
            _accounts.Clear();
            _sessions.Clear();
            _googleTokens.Clear();
            _lastId = 0;
            UtcNow = () => DateTime.UtcNow;
            CloudScript.ResetTitleState();
            _title = TitleConfig.Load(TitlePath);
            PlayFabClientAPI.ForgetSession();
        }

        /// <summary>Records an access token the Google sign-in service issued for a Google account.</summary>
        public static void RegisterGoogleToken(string accessToken, string googleId)
        {
            _googleTokens[accessToken] = googleId;
        }

        /// <summary>Photon's custom authentication asks this: is the token the one PlayFab issued to that player?</summary>
        public static bool IsPhotonTokenValid(string playFabId, string token)
        {
            Account account = FindAccount(playFabId);
            return account != null && !string.IsNullOrEmpty(token) && account.PhotonToken == token;
        }

        /// <summary>Creates an account reached by LoginWithCustomID(customId), its display name taken; returns its PlayFab id.</summary>
        public static string SeedAccount(string customId, string displayName = null)
        {
            Account account = CreateAccount(UserOrigination.CustomId);
            account.CustomId = customId;
            account.DisplayName = displayName;
            if (displayName != null)
            {
                // As sign-up leaves it: the name is taken in the title's list of names.
                CloudScript.ClaimUsername(displayName);
            }
            return account.PlayFabId;
        }

        public static void SetUserReadOnlyData(string playFabId, string key, string value)
        {
            Account account = RequireAccount(playFabId);
            account.SetData(account.ReadOnlyData, key, value, UtcNow());
        }

        public static string GetUserData(string playFabId, string key)
        {
            Account account = RequireAccount(playFabId);
            return account.GetData(account.Data, key);
        }

        public static string GetUserReadOnlyData(string playFabId, string key)
        {
            Account account = RequireAccount(playFabId);
            return account.GetData(account.ReadOnlyData, key);
        }

        public static void AddVirtualCurrency(string playFabId, string currencyCode, int amount)
        {
            AddCurrency(RequireAccount(playFabId), currencyCode, amount);
        }

        public static int GetVirtualCurrency(string playFabId, string currencyCode)
        {
            int balance;
            return RequireAccount(playFabId).VirtualCurrency.TryGetValue(currencyCode, out balance) ? balance : 0;
        }

        /// <summary>Grants one catalog item as a purchase at no cost would; returns its item instance id.</summary>
        public static string GrantItem(string playFabId, string itemId)
        {
            return GrantCatalogItem(RequireAccount(playFabId), itemId, 0).ItemInstanceId;
        }

        /// <summary>The catalog item ids in the player's inventory, one entry per item instance.</summary>
        public static List<string> GetInventoryItemIds(string playFabId)
        {
            return RequireAccount(playFabId).Inventory.Select(item => item.ItemId).ToList();
        }

        /// <summary>Remaining uses of the player's instance of a consumable item; null when the player has none.</summary>
        public static int? GetRemainingUses(string playFabId, string itemId)
        {
            ItemInstance item = RequireAccount(playFabId).Inventory.Find(i => i.ItemId == itemId);
            return item == null ? null : item.RemainingUses;
        }

        public static List<string> GetFriendIds(string playFabId)
        {
            return new List<string>(RequireAccount(playFabId).Friends);
        }

        public static bool AccountExists(string playFabId)
        {
            return FindAccount(playFabId) != null;
        }

        public static void SetTitleData(string key, string value)
        {
            Title.TitleData[key] = value;
        }

        // ---------------------------------------------------------------------------------------
        // State shared with the cloud scripts
        // ---------------------------------------------------------------------------------------

        internal static TitleConfig Title
        {
            get
            {
                if (_title == null)
                {
                    _title = TitleConfig.Load(TitlePath);
                }
                return _title;
            }
        }

        private static string TitlePath
        {
            get
            {
                foreach (string directory in new[] { Path.GetDirectoryName(typeof(PlayFabServer).Assembly.Location), AppContext.BaseDirectory })
                {
                    string path = Path.Combine(directory ?? string.Empty, "Data", TITLE_FILE);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
                throw new FileNotFoundException("PlayFab server stand-in: title file Data/" + TITLE_FILE + " not found beside Stubs.dll");
            }
        }

        internal static Account FindAccount(string playFabId)
        {
            return _accounts.Find(a => string.Equals(a.PlayFabId, playFabId, StringComparison.OrdinalIgnoreCase));
        }

        internal static Account AccountOfSession(string sessionTicket)
        {
            string playFabId;
            if (sessionTicket == null || !_sessions.TryGetValue(sessionTicket, out playFabId))
            {
                return null;
            }
            return FindAccount(playFabId);
        }

        internal static void DeleteAccount(Account account)
        {
            _accounts.Remove(account);
            foreach (string ticket in _sessions.Where(s => s.Value == account.PlayFabId).Select(s => s.Key).ToList())
            {
                _sessions.Remove(ticket);
            }
        }

        internal static void AddCurrency(Account account, string currencyCode, int amount)
        {
            int balance;
            account.VirtualCurrency.TryGetValue(currencyCode, out balance);
            account.VirtualCurrency[currencyCode] = balance + amount;
        }

        internal static CatalogEntry RequireCatalogItem(string itemId)
        {
            CatalogEntry entry = Title.FindCatalogItem(itemId);
            if (entry == null)
            {
                throw new PlayFabServerException(PlayFabErrorCode.ItemNotFound, "No catalog item " + itemId);
            }
            return entry;
        }

        /// <summary>
        /// Puts a catalog item in the inventory. A stackable consumable already owned gains the item's
        /// uses; otherwise a new instance is made (with the item's uses if it is a consumable).
        /// </summary>
        internal static ItemInstance GrantCatalogItem(Account account, string itemId, uint price)
        {
            CatalogEntry entry = RequireCatalogItem(itemId);
            int? uses = entry.Consumable == null ? null : entry.Consumable.UsageCount;
            if (uses.HasValue && entry.IsStackable)
            {
                ItemInstance owned = account.Inventory.Find(i => i.ItemId == itemId);
                if (owned != null)
                {
                    owned.RemainingUses = owned.RemainingUses.GetValueOrDefault() + uses.Value;
                    return owned;
                }
            }

            var instance = new ItemInstance
            {
                ItemId = entry.ItemId,
                ItemInstanceId = NextId(),
                ItemClass = entry.ItemClass,
                RemainingUses = uses,
                UnitPrice = price
            };
            account.Inventory.Add(instance);
            return instance;
        }

        private static Account RequireAccount(string playFabId)
        {
            Account account = FindAccount(playFabId);
            if (account == null)
            {
                throw new ArgumentException("PlayFab server stand-in: no account " + playFabId);
            }
            return account;
        }

        private static string NextId()
        {
            _lastId++;
            return (0xA15D000000000000UL + (ulong)_lastId).ToString("X16");
        }

        private static Account CreateAccount(UserOrigination origination)
        {
            var account = new Account
            {
                PlayFabId = NextId(),
                Created = UtcNow(),
                Origination = origination
            };
            foreach (KeyValuePair<string, int> deposit in Title.InitialVirtualCurrency)
            {
                account.VirtualCurrency[deposit.Key] = deposit.Value;
            }
            _accounts.Add(account);
            return account;
        }

        // ---------------------------------------------------------------------------------------
        // Login
        // ---------------------------------------------------------------------------------------

        internal static LoginResult LoginWithCustomID(string titleId, string customId, bool createAccount)
        {
            CheckTitle(titleId);
            if (string.IsNullOrEmpty(customId))
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "CustomId is required");
            }
            Account account = _accounts.Find(a => a.CustomId == customId);
            if (account == null)
            {
                if (!createAccount)
                {
                    throw new PlayFabServerException(PlayFabErrorCode.AccountNotFound, "No account for this custom id");
                }
                account = CreateAccount(UserOrigination.CustomId);
                account.CustomId = customId;
            }
            return OpenSession(account);
        }

        internal static LoginResult LoginWithGoogleAccount(string titleId, string accessToken, bool createAccount)
        {
            CheckTitle(titleId);
            string googleId = GoogleIdOfToken(accessToken);
            Account account = _accounts.Find(a => a.GoogleId == googleId);
            if (account == null)
            {
                if (!createAccount)
                {
                    throw new PlayFabServerException(PlayFabErrorCode.AccountNotFound, "No account linked to this Google account");
                }
                account = CreateAccount(UserOrigination.Google);
                account.GoogleId = googleId;
            }
            return OpenSession(account);
        }

        private static void CheckTitle(string titleId)
        {
            if (string.IsNullOrEmpty(titleId) || titleId != Title.TitleId)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidTitleId, "Unknown title id '" + titleId + "'");
            }
        }

        private static string GoogleIdOfToken(string accessToken)
        {
            string googleId;
            if (accessToken == null || !_googleTokens.TryGetValue(accessToken, out googleId))
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidGoogleToken, "Google did not accept the access token");
            }
            return googleId;
        }

        private static LoginResult OpenSession(Account account)
        {
            string ticket = account.PlayFabId + "-" + Guid.NewGuid().ToString("N");
            // Nothing here ever expires a ticket: it lasts until Reset, until the account is
            // deleted, or until the process ends. A PlayFab session ticket expires 24 hours after
            // login.
            _sessions[ticket] = account.PlayFabId;
            // Only the id and the ticket are set; PlayFab's own login result also says whether the
            // account was newly created and when the player last logged in.
            return new LoginResult { PlayFabId = account.PlayFabId, SessionTicket = ticket };
        }

        internal static GetPhotonAuthenticationTokenResult GetPhotonAuthenticationToken(Account caller, GetPhotonAuthenticationTokenRequest request)
        {
            if (string.IsNullOrEmpty(request.PhotonApplicationId))
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "PhotonApplicationId is required");
            }
            caller.PhotonApplicationId = request.PhotonApplicationId;
            caller.PhotonToken = Guid.NewGuid().ToString("N");
            return new GetPhotonAuthenticationTokenResult { PhotonCustomAuthenticationToken = caller.PhotonToken };
        }

        // ---------------------------------------------------------------------------------------
        // Account
        // ---------------------------------------------------------------------------------------

        internal static GetAccountInfoResult GetAccountInfo(Account caller, GetAccountInfoRequest request)
        {
            Account account = caller;
            // Only TitleDisplayName picks out another player. PlayFab's GetAccountInfo can also
            // look a player up by PlayFabId, Username or Email; here any request without a display
            // name answers for the caller.
            if (!string.IsNullOrEmpty(request.TitleDisplayName))
            {
                account = _accounts.Find(a => string.Equals(a.DisplayName, request.TitleDisplayName, StringComparison.OrdinalIgnoreCase));
            }
            if (account == null)
            {
                throw new PlayFabServerException(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            return new GetAccountInfoResult { AccountInfo = AccountInfoOf(account) };
        }

        private static UserAccountInfo AccountInfoOf(Account account)
        {
            // Only the id and the title info are filled in. PlayFab's account info also lists the
            // player's linked logins, such as the custom id and the Google account, and those are
            // not reported here.
            return new UserAccountInfo
            {
                PlayFabId = account.PlayFabId,
                TitleInfo = new UserTitleInfo
                {
                    DisplayName = account.DisplayName,
                    Created = account.Created,
                    Origination = account.Origination
                }
            };
        }

        internal static UpdateUserTitleDisplayNameResult UpdateUserTitleDisplayName(Account caller, UpdateUserTitleDisplayNameRequest request)
        {
            string name = request.DisplayName;
            if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 25)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidDisplayName, "A display name has 3 to 25 characters");
            }
            if (_accounts.Any(a => a != caller && string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new PlayFabServerException(PlayFabErrorCode.NameNotAvailable, "Name not available");
            }
            caller.DisplayName = name;
            return new UpdateUserTitleDisplayNameResult { DisplayName = caller.DisplayName };
        }

        internal static LinkGoogleAccountResult LinkGoogleAccount(Account caller, LinkGoogleAccountRequest request)
        {
            // PlayFab's ForceLink option, which moves a Google account away from another player,
            // is not read here. A Google id already linked to someone else always fails.
            string googleId = GoogleIdOfToken(request.AccessToken);
            if (_accounts.Any(a => a != caller && a.GoogleId == googleId))
            {
                throw new PlayFabServerException(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This Google account is linked to another player");
            }
            if (caller.GoogleId != null && caller.GoogleId != googleId)
            {
                throw new PlayFabServerException(PlayFabErrorCode.AccountAlreadyLinked, "This player is linked to another Google account");
            }
            caller.GoogleId = googleId;
            return new LinkGoogleAccountResult();
        }

        internal static GetPlayFabIDsFromGoogleIDsResult GetPlayFabIDsFromGoogleIDs(Account caller, GetPlayFabIDsFromGoogleIDsRequest request)
        {
            var pairs = new List<GooglePlayFabIdPair>();
            foreach (string googleId in request.GoogleIDs ?? new List<string>())
            {
                Account account = _accounts.Find(a => a.GoogleId != null && a.GoogleId == googleId);
                pairs.Add(new GooglePlayFabIdPair { GoogleId = googleId, PlayFabId = account == null ? null : account.PlayFabId });
            }
            return new GetPlayFabIDsFromGoogleIDsResult { Data = pairs };
        }

        // ---------------------------------------------------------------------------------------
        // Player data
        // ---------------------------------------------------------------------------------------

        internal static GetUserCombinedInfoResult GetUserCombinedInfo(Account caller, GetUserCombinedInfoRequest request)
        {
            return new GetUserCombinedInfoResult
            {
                PlayFabId = caller.PlayFabId,
                AccountInfo = request.GetAccountInfo ? AccountInfoOf(caller) : null,
                Inventory = request.GetInventory ? InventoryOf(caller) : null,
                VirtualCurrency = request.GetVirtualCurrency ? new Dictionary<string, int>(caller.VirtualCurrency) : null,
                Data = request.GetUserData ? CopyData(caller.Data) : null,
                ReadOnlyData = request.GetReadOnlyData ? CopyData(caller.ReadOnlyData) : null
            };
        }

        internal static UpdateUserDataResult UpdateUserData(Account caller, UpdateUserDataRequest request)
        {
            // PlayFab's request also takes KeysToRemove and a Permission. This stub reads neither
            // and only writes the keys in Data.
            if (request.Data == null || request.Data.Count == 0)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "Data is required");
            }
            DateTime now = UtcNow();
            foreach (KeyValuePair<string, string> entry in request.Data)
            {
                caller.SetData(caller.Data, entry.Key, entry.Value, now);
            }
            return new UpdateUserDataResult();
        }

        private static Dictionary<string, UserDataRecord> CopyData(Dictionary<string, UserDataRecord> data)
        {
            return data.ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value.Value, LastUpdated = d.Value.LastUpdated, Permission = d.Value.Permission });
        }

        // ---------------------------------------------------------------------------------------
        // Title data, catalog and stores
        // ---------------------------------------------------------------------------------------

        internal static GetTitleDataResult GetTitleData(Account caller, GetTitleDataRequest request)
        {
            var data = new Dictionary<string, string>();
            foreach (KeyValuePair<string, JToken> entry in Title.TitleData)
            {
                if (request.Keys == null || request.Keys.Count == 0 || request.Keys.Contains(entry.Key))
                {
                    data[entry.Key] = TitleConfig.AsText(entry.Value);
                }
            }
            return new GetTitleDataResult { Data = data };
        }

        internal static GetCatalogItemsResult GetCatalogItems(Account caller, GetCatalogItemsRequest request)
        {
            CheckCatalogVersion(request.CatalogVersion);
            // Each item carries only its id, class, display name and custom data. PlayFab's
            // catalog items also carry their currency prices, consumable uses, stackability and
            // tags.
            List<CatalogItem> catalog = Title.Catalog.Select(entry => new CatalogItem
            {
                ItemId = entry.ItemId,
                ItemClass = entry.ItemClass,
                DisplayName = entry.DisplayName,
                CustomData = TitleConfig.AsText(entry.CustomData)
            }).ToList();
            return new GetCatalogItemsResult { Catalog = catalog };
        }

        internal static GetStoreItemsResult GetStoreItems(Account caller, GetStoreItemsRequest request)
        {
            CheckCatalogVersion(request.CatalogVersion);
            List<StoreEntry> store = RequireStore(request.StoreId);
            List<StoreItem> items = store.Select(entry => new StoreItem
            {
                ItemId = entry.ItemId,
                VirtualCurrencyPrices = StorePrices(entry)
            }).ToList();
            return new GetStoreItemsResult { Store = items };
        }

        private static void CheckCatalogVersion(string catalogVersion)
        {
            if (!string.IsNullOrEmpty(catalogVersion) && catalogVersion != Title.CatalogVersion)
            {
                throw new PlayFabServerException(PlayFabErrorCode.CatalogNotFound, "No catalog version '" + catalogVersion + "'");
            }
        }

        private static List<StoreEntry> RequireStore(string storeId)
        {
            List<StoreEntry> store;
            if (storeId == null || !Title.Stores.TryGetValue(storeId, out store))
            {
                throw new PlayFabServerException(PlayFabErrorCode.StoreNotFound, "No store '" + storeId + "'");
            }
            return store;
        }

        private static Dictionary<string, uint> StorePrices(StoreEntry entry)
        {
            var prices = new Dictionary<string, uint>(RequireCatalogItem(entry.ItemId).VirtualCurrencyPrices);
            foreach (KeyValuePair<string, uint> price in entry.VirtualCurrencyPrices)
            {
                prices[price.Key] = price.Value;
            }
            return prices;
        }

        // ---------------------------------------------------------------------------------------
        // Inventory
        // ---------------------------------------------------------------------------------------

        internal static PurchaseItemResult PurchaseItem(Account caller, PurchaseItemRequest request)
        {
            CheckCatalogVersion(request.CatalogVersion);
            Dictionary<string, uint> prices;
            if (string.IsNullOrEmpty(request.StoreId))
            {
                prices = RequireCatalogItem(request.ItemId).VirtualCurrencyPrices;
            }
            else
            {
                StoreEntry entry = RequireStore(request.StoreId).Find(e => e.ItemId == request.ItemId);
                if (entry == null)
                {
                    throw new PlayFabServerException(PlayFabErrorCode.ItemNotFound, "Store " + request.StoreId + " does not sell " + request.ItemId);
                }
                prices = StorePrices(entry);
            }

            uint price;
            if (request.VirtualCurrency == null || !prices.TryGetValue(request.VirtualCurrency, out price))
            {
                throw new PlayFabServerException(PlayFabErrorCode.WrongVirtualCurrency, request.ItemId + " is not sold for '" + request.VirtualCurrency + "'");
            }
            if (request.Price != price)
            {
                throw new PlayFabServerException(PlayFabErrorCode.WrongPrice, request.ItemId + " costs " + price + ", not " + request.Price);
            }
            int balance;
            caller.VirtualCurrency.TryGetValue(request.VirtualCurrency, out balance);
            if (balance < price)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
            }

            AddCurrency(caller, request.VirtualCurrency, -(int)price);
            ItemInstance granted = GrantCatalogItem(caller, request.ItemId, price);
            ItemInstance bought = Copy(granted);
            bought.UnitPrice = price;
            return new PurchaseItemResult { Items = new List<ItemInstance> { bought } };
        }

        internal static ConsumeItemResult ConsumeItem(Account caller, ConsumeItemRequest request)
        {
            ItemInstance item = caller.Inventory.Find(i => i.ItemInstanceId == request.ItemInstanceId);
            if (item == null)
            {
                throw new PlayFabServerException(PlayFabErrorCode.ItemNotFound, "No item instance " + request.ItemInstanceId);
            }
            if (request.ConsumeCount <= 0)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "ConsumeCount must be positive");
            }
            if (!item.RemainingUses.HasValue || item.RemainingUses.Value < request.ConsumeCount)
            {
                throw new PlayFabServerException(PlayFabErrorCode.NoRemainingUses, item.ItemId + " has not that many uses left");
            }

            item.RemainingUses -= request.ConsumeCount;
            if (item.RemainingUses.Value == 0)
            {
                caller.Inventory.Remove(item);
            }
            return new ConsumeItemResult { ItemInstanceId = item.ItemInstanceId, RemainingUses = item.RemainingUses.Value };
        }

        internal static GetUserInventoryResult GetUserInventory(Account caller, GetUserInventoryRequest request)
        {
            // PlayFab's answer also gives the recharge times of the currencies. None are given
            // here, and no balance ever recharges by itself.
            return new GetUserInventoryResult
            {
                Inventory = InventoryOf(caller),
                VirtualCurrency = new Dictionary<string, int>(caller.VirtualCurrency)
            };
        }

        private static List<ItemInstance> InventoryOf(Account account)
        {
            return account.Inventory.Select(Copy).ToList();
        }

        private static ItemInstance Copy(ItemInstance item)
        {
            return new ItemInstance
            {
                ItemId = item.ItemId,
                ItemInstanceId = item.ItemInstanceId,
                ItemClass = item.ItemClass,
                RemainingUses = item.RemainingUses,
                UnitPrice = item.UnitPrice
            };
        }

        // ---------------------------------------------------------------------------------------
        // Friends
        // ---------------------------------------------------------------------------------------

        internal static GetFriendsListResult GetFriendsList(Account caller, GetFriendsListRequest request)
        {
            var friends = new List<FriendInfo>();
            foreach (string friendId in caller.Friends)
            {
                Account friend = FindAccount(friendId);
                if (friend != null)
                {
                    friends.Add(new FriendInfo { FriendPlayFabId = friend.PlayFabId, TitleDisplayName = friend.DisplayName });
                }
            }
            return new GetFriendsListResult { Friends = friends };
        }

        internal static AddFriendResult AddFriend(Account caller, AddFriendRequest request)
        {
            // Only FriendPlayFabId finds the friend here. PlayFab's AddFriend can also find one by
            // username, email or title display name.
            Account friend = FindAccount(request.FriendPlayFabId);
            if (friend == null)
            {
                throw new PlayFabServerException(PlayFabErrorCode.AccountNotFound, "User not found");
            }
            if (friend == caller)
            {
                throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "A player cannot befriend himself");
            }
            if (caller.Friends.Contains(friend.PlayFabId))
            {
                throw new PlayFabServerException(PlayFabErrorCode.UsersAlreadyFriends, "Already friends");
            }
            caller.Friends.Add(friend.PlayFabId);
            return new AddFriendResult { Created = true };
        }

        internal static RemoveFriendResult RemoveFriend(Account caller, RemoveFriendRequest request)
        {
            string friendId = caller.Friends.Find(id => string.Equals(id, request.FriendPlayFabId, StringComparison.OrdinalIgnoreCase));
            if (friendId == null)
            {
                throw new PlayFabServerException(PlayFabErrorCode.FriendNotFound, "Not on the friends list");
            }
            caller.Friends.Remove(friendId);
            return new RemoveFriendResult();
        }
    }
}
