// Stand-in for the PlayFab client SDK (PlayFab.ClientModels): the request and result classes of the
// legacy client API calls the game makes, with the members it reads and writes.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class PlayFabRequestCommon
    {
    }

    public class PlayFabResultCommon
    {
        /// <summary>The request this result answers (VersionManager tells its store replies apart by it).</summary>
        public PlayFabRequestCommon Request;
    }

    // ---- Login and session ----

    public class LoginWithCustomIDRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string CustomId;
        public bool? CreateAccount;
    }

    public class LoginWithGoogleAccountRequest : PlayFabRequestCommon
    {
        public string TitleId;
        public string AccessToken;
        public bool? CreateAccount;
    }

    /// <summary>
    /// PlayFab's LoginResult also carries fields such as NewlyCreated and LastLoginTime; here only
    /// the PlayFab ID and session ticket are present.
    /// </summary>
    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public string SessionTicket;
    }

    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon
    {
        public string PhotonApplicationId;
    }

    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon
    {
        public string PhotonCustomAuthenticationToken;
    }

    // ---- Account ----

    public enum UserOrigination
    {
        /// <summary>
        /// The enum here has only Google and CustomId, whereas PlayFab's UserOrigination also lists
        /// other origins such as Organic, Steam, Facebook and GameCenter, so an origin outside
        /// these two cannot be represented.
        /// </summary>
        Google,
        CustomId
    }

    public class UserTitleInfo
    {
        public string DisplayName;
        public DateTime Created;
        public UserOrigination? Origination;
    }

    public class UserAccountInfo
    {
        public string PlayFabId;
        public UserTitleInfo TitleInfo;
    }

    public class GetAccountInfoRequest : PlayFabRequestCommon
    {
        /// <summary>Looks the player up by display name; without it, the caller's own account.</summary>
        public string TitleDisplayName;
    }

    public class GetAccountInfoResult : PlayFabResultCommon
    {
        public UserAccountInfo AccountInfo;
    }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon
    {
        public string DisplayName;
    }

    public class LinkGoogleAccountRequest : PlayFabRequestCommon
    {
        public string AccessToken;
    }

    public class LinkGoogleAccountResult : PlayFabResultCommon
    {
    }

    public class GetPlayFabIDsFromGoogleIDsRequest : PlayFabRequestCommon
    {
        public List<string> GoogleIDs;
    }

    public class GooglePlayFabIdPair
    {
        public string GoogleId;
        public string PlayFabId;
    }

    public class GetPlayFabIDsFromGoogleIDsResult : PlayFabResultCommon
    {
        public List<GooglePlayFabIdPair> Data;
    }

    public class GameCenterPlayFabIdPair
    {
        public string GameCenterId;
        public string PlayFabId;
    }

    public class GetPlayFabIDsFromGameCenterIDsResult : PlayFabResultCommon
    {
        public List<GameCenterPlayFabIdPair> Data;
    }

    // ---- Player data ----

    public enum UserDataPermission
    {
        Private,
        Public
    }

    public class UserDataRecord
    {
        public string Value;
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
    }

    public class GetUserCombinedInfoRequest : PlayFabRequestCommon
    {
        public bool GetAccountInfo;
        public bool GetInventory;
        public bool GetVirtualCurrency;
        public bool GetUserData;
        public bool GetReadOnlyData;
    }

    public class GetUserCombinedInfoResult : PlayFabResultCommon
    {
        public string PlayFabId;
        public UserAccountInfo AccountInfo;
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
        public Dictionary<string, UserDataRecord> Data;
        public Dictionary<string, UserDataRecord> ReadOnlyData;
    }

    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        /// <summary>A key whose value is null is removed.</summary>
        public Dictionary<string, string> Data;
    }

    public class UpdateUserDataResult : PlayFabResultCommon
    {
    }

    // ---- Title data, catalog and stores ----

    public class GetTitleDataRequest : PlayFabRequestCommon
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult : PlayFabResultCommon
    {
        public Dictionary<string, string> Data;
    }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string DisplayName;
        public string CustomData;
    }

    public class GetCatalogItemsRequest : PlayFabRequestCommon
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult : PlayFabResultCommon
    {
        public List<CatalogItem> Catalog;
    }

    public class StoreItem
    {
        public string ItemId;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class GetStoreItemsRequest : PlayFabRequestCommon
    {
        public string StoreId;
        public string CatalogVersion;
    }

    public class GetStoreItemsResult : PlayFabResultCommon
    {
        public List<StoreItem> Store;
    }

    // ---- Inventory ----

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public string ItemClass;
        public int? RemainingUses;
        public uint UnitPrice;
    }

    public class PurchaseItemRequest : PlayFabRequestCommon
    {
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
        public string StoreId;
        public string CatalogVersion;
    }

    public class PurchaseItemResult : PlayFabResultCommon
    {
        public List<ItemInstance> Items;
    }

    public class ConsumeItemRequest : PlayFabRequestCommon
    {
        public string ItemInstanceId;
        public int ConsumeCount;
    }

    public class ConsumeItemResult : PlayFabResultCommon
    {
        public string ItemInstanceId;
        public int RemainingUses;
    }

    public class GetUserInventoryRequest : PlayFabRequestCommon
    {
    }

    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
    }

    // ---- Friends ----

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public string TitleDisplayName;
    }

    public class GetFriendsListRequest : PlayFabRequestCommon
    {
        public bool? IncludeSteamFriends;
        public bool? IncludeFacebookFriends;
    }

    public class GetFriendsListResult : PlayFabResultCommon
    {
        public List<FriendInfo> Friends;
    }

    public class AddFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class AddFriendResult : PlayFabResultCommon
    {
        public bool Created;
    }

    public class RemoveFriendRequest : PlayFabRequestCommon
    {
        public string FriendPlayFabId;
    }

    public class RemoveFriendResult : PlayFabResultCommon
    {
    }

    // ---- Cloud script (legacy) ----

    public class GetCloudScriptUrlRequest : PlayFabRequestCommon
    {
        public int? Version;
        public bool? Testing;
    }

    /// <summary>
    /// This result has an empty body here, while PlayFab's GetCloudScriptUrlResult carries the Url
    /// of the cloud script endpoint.
    /// </summary>
    public class GetCloudScriptUrlResult : PlayFabResultCommon
    {
    }

    public class RunCloudScriptRequest : PlayFabRequestCommon
    {
        public string ActionId;
        /// <summary>Sent as JSON, as the real call does.</summary>
        public object Params;
    }

    public class RunCloudScriptResult : PlayFabResultCommon
    {
        /// <summary>The handler's answer decoded from JSON: a bool, long, double or string, or a JObject/JArray.</summary>
        public object Results;
        public string ResultsEncoded;
        public string ActionLog;
    }
}
