/*
 * Base MonoBehaviour for a catalog item that can write itself out as one JSON object. ToJSON first
 * calls the virtual Verify, which subclasses override to fill in stackability, prices, consumable
 * and bundle dictionaries. It then writes the identity fields, the price dictionaries, a
 * CustomData string holding the version, and the bundle. Awake only logs an error when the id or
 * class is unset.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using PlayFab;
using UnityEngine;
using PlayFab.Json;

public class InventoryItem : MonoBehaviour
{
    /// <summary>
    /// Key that subclasses use in their Consumable dictionaries.
    /// </summary>
    public const string USAGE_COUNT_KEY = "UsageCount";
    public Sprite Icon;
    public string itemId;
    public string ItemInstanceId { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public InventoryHelpers.InventoryItemClass itemClass = InventoryHelpers.InventoryItemClass.None;
    public bool IsStackable { get; set; }
    public bool ShowInUI = true;
    // increment the version of the item when structural changes that make previous save data unusable are made
    public int itemVersionNumber = 1;
    public Dictionary<string, uint> VirtualCurrencyPrices { get; set; }
    public Dictionary<string, uint> RealCurrencyPrices { get; set; }
    public Dictionary<string, uint> VCAmount { get; set; }
    public Dictionary<string, uint> Consumable { get; set; }
    public Dictionary<string, uint> BundleVirtualCurrencies { get; set; }

    protected virtual void Awake()
    {
        if (string.IsNullOrEmpty(itemId) || itemClass == InventoryHelpers.InventoryItemClass.None)
        {
            TORBENIADebug.LogErrorFormat("InventoryItem.Awake - Item id or item class are null on {0}.", gameObject.name);
        }
    }

    public void ToJSON(JsonWriter writer)
    {
        // Verify runs on every export, so subclass dictionaries are rebuilt from their inspector
        // fields before anything is written.
        Verify();
        writer.WriteStartObject();
        // Generic item
        writer.WritePropertyName("ItemId");
        writer.WriteValue(itemId);
        writer.WritePropertyName("ItemClass");
        writer.WriteValue(itemClass);
        writer.WritePropertyName("ItemInstanceId");
        writer.WriteValue(ItemInstanceId);
        writer.WritePropertyName("DisplayName");
        writer.WriteValue(DisplayName);
        writer.WritePropertyName("Description");
        writer.WriteValue(Description);
        writer.WritePropertyName("VirtualCurrencyPrices");
        ExportDictionary<uint>(writer, VirtualCurrencyPrices);
        writer.WritePropertyName("RealCurrencyPrices");
        ExportDictionary<uint>(writer, RealCurrencyPrices);
        writer.WritePropertyName("CustomData");
        // WriteRawValue inserts text as it is, and StringifyVersion returns text that is already a
        // quoted JSON string, so CustomData is a string containing JSON rather than a nested
        // object.
        writer.WriteRawValue(StringifyVersion());
        writer.WritePropertyName("VCAmount");
        // A null here is written as null rather than
        // {}.
        if (VCAmount == null) writer.WriteNull(); else ExportDictionary<uint>(writer, VCAmount);
        writer.WritePropertyName("IsStackable");
        writer.WriteValue(IsStackable);
        writer.WritePropertyName("Consumable");
        ExportDictionary<uint>(writer, Consumable);
        // Bundle is an object that wraps BundledVirtualCurrencies.
        writer.WritePropertyName("Bundle");
        writer.WriteStartObject();
        writer.WritePropertyName("BundledVirtualCurrencies");
        ExportDictionary<uint>(writer, BundleVirtualCurrencies);
        writer.WriteEndObject();
        writer.WriteEndObject();

    }

    protected virtual void Verify()
    {
        // Base items are never stackable; overrides call this first and may then set IsStackable
        // to true.
        IsStackable = false;
    }

    /// <summary>
    /// For version 1 this builds {"Version":1} and serializes it again into the JSON string
    /// "{\"Version\":1}".
    /// </summary>
    private string StringifyVersion()
    {
        var sb = new StringBuilder();
        var stringWriter = new StringWriter(sb);
        using (JsonWriter writer = new JsonTextWriter(stringWriter))
        {
            writer.WriteStartObject();
            writer.WritePropertyName("Version");
            writer.WriteValue(itemVersionNumber);
            writer.WriteEndObject();
        }
        return JsonConvert.SerializeObject(sb.ToString());
    }

    /// <summary>
    /// Writes the dictionary as a flat object of key/value pairs; a null dictionary is written as
    /// an empty {}.
    /// </summary>
    private void ExportDictionary<T>(JsonWriter writer, Dictionary<string, T> dict)
    {
        writer.WriteStartObject();
        if (dict != null)
        {
            foreach (var kv in dict)
            {
                writer.WritePropertyName(kv.Key);
                writer.WriteValue(kv.Value);
            }
        }
        writer.WriteEndObject();
    }

}
