// Stand-in for the PlayFab server (in memory): the title's configuration (title id, catalog, stores,
// starting currency, title data and the cloud scripts' internal data), read from Data/PlayFabTitle.json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Server
{
    internal class TitleConfig
    {
        public string TitleId;
        public string CatalogVersion;
        public Dictionary<string, int> InitialVirtualCurrency = new Dictionary<string, int>();
        public List<CatalogEntry> Catalog = new List<CatalogEntry>();
        public Dictionary<string, List<StoreEntry>> Stores = new Dictionary<string, List<StoreEntry>>();
        /// <summary>Title data the client may read. Values may be written as JSON in the file; PlayFab hands each out as text.</summary>
        public Dictionary<string, JToken> TitleData = new Dictionary<string, JToken>();
        /// <summary>Title internal data: settings only the cloud scripts read.</summary>
        public JObject TitleInternalData = new JObject();

        public static TitleConfig Load(string path)
        {
            var settings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error };
            return JsonConvert.DeserializeObject<TitleConfig>(File.ReadAllText(path), settings);
        }

        public static string AsText(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }

        public CatalogEntry FindCatalogItem(string itemId)
        {
            return Catalog.Find(item => string.Equals(item.ItemId, itemId, StringComparison.Ordinal));
        }

        public JToken Internal(string key)
        {
            JToken value = TitleInternalData[key];
            if (value == null)
            {
                throw new PlayFabServerException(PlayFabErrorCode.CloudScriptError, "Title internal data has no key " + key);
            }
            return value;
        }
    }

    internal class CatalogEntry
    {
        public string ItemId;
        public string ItemClass;
        public string DisplayName;
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>();
        public JToken CustomData;
        public bool IsStackable;
        public ConsumableInfo Consumable;
    }

    internal class ConsumableInfo
    {
        public int? UsageCount;
    }

    internal class StoreEntry
    {
        public string ItemId;
        /// <summary>The store's own prices; a currency missing here takes the catalog price.</summary>
        public Dictionary<string, uint> VirtualCurrencyPrices = new Dictionary<string, uint>();
    }
}
