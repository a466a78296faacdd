// Stand-in for the PlayFab server (in memory): one player account of the title, and the error a
// server call answers with.
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab.Server
{
    internal class Account
    {
        public string PlayFabId;
        public DateTime Created;
        public UserOrigination Origination;
        public string CustomId;
        public string GoogleId;
        public string DisplayName;

        public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
        public readonly Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
        public readonly List<ItemInstance> Inventory = new List<ItemInstance>();
        public readonly Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
        /// <summary>PlayFab ids on this player's friends list.</summary>
        public readonly List<string> Friends = new List<string>();

        public string PhotonApplicationId;
        public string PhotonToken;

        // State the title's cloud scripts keep for the player.
        public DateTime? MembershipEnds;
        public readonly HashSet<string> ProcessedStoreOrders = new HashSet<string>();
        public DateTime? LastMonthlyCoins;
        public DateTime? LastGoodieBag;
        public int GoodieBagsGiven;
        public DateTime GrantDay;
        public readonly Dictionary<string, int> GrantedOnDay = new Dictionary<string, int>();

        public void SetData(Dictionary<string, UserDataRecord> data, string key, string value, DateTime now)
        {
            if (value == null)
            {
                data.Remove(key);
                return;
            }
            data[key] = new UserDataRecord { Value = value, LastUpdated = now, Permission = UserDataPermission.Private };
        }

        public string GetData(Dictionary<string, UserDataRecord> data, string key)
        {
            UserDataRecord record;
            return data.TryGetValue(key, out record) ? record.Value : null;
        }
    }

    internal class PlayFabServerException : Exception
    {
        public readonly PlayFabErrorCode Code;

        public PlayFabServerException(PlayFabErrorCode code, string message) : base(message)
        {
            Code = code;
        }

        public PlayFabError ToError()
        {
            return new PlayFabError
            {
                HttpCode = Code == PlayFabErrorCode.NotAuthenticated ? 401 : 400,
                Error = Code,
                ErrorMessage = Message,
                ErrorDetails = null
            };
        }
    }
}
