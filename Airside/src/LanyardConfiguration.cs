using System.Collections.Generic;

using PlayFab.Json;

/// <summary>
/// One saved equipment loadout for a single tab: which item is equipped per item class, plus an
/// ordered list of item ids whose list positions are the slot indices shown for that tab.
/// </summary>
public class LanyardConfiguration
{
    //---------------------------------------------------------------------
    // Constants
    //---------------------------------------------------------------------

    private const string LANYARD_CONFIGURATION_TABNAME_JSON_KEY = "TabName";
    private const string LANYARD_CONFIGURATION_PREFERREDSLOTS_JSON_KEY = "PreferredSlots";
    private const string LANYARD_CONFIGURATION_ITEMS_JSON_KEY = "Items";

    //---------------------------------------------------------------------
    // Private fields
    //---------------------------------------------------------------------

    private List<string> _preferredSlots;

    //---------------------------------------------------------------------
    // Public methods
    //---------------------------------------------------------------------

    public LanyardConfiguration(LanyardConfigurationTabName tabName, Dictionary<InventoryHelpers.InventoryItemClass, string> defaultItems)
    {
        // The dictionary is stored by reference, so a caller that passes one dictionary to several
        // configurations shares it between them.
        TabName = tabName;
        Items = defaultItems;
        _preferredSlots = new List<string>();
    }

    /// <summary>
    /// Parameterless form used before DeserializeFromJSON, which overwrites every field.
    /// </summary>
    public LanyardConfiguration() : this(LanyardConfigurationTabName.Tab1, new Dictionary<InventoryHelpers.InventoryItemClass, string>())
    {

    }

    public LanyardConfigurationTabName TabName { get; private set; }
    public Dictionary<InventoryHelpers.InventoryItemClass, string> Items { get; set; }

    // This is to verify that the preferred slots are in a sensible state after changes have been
    // processed in the shop that potentially change the available slots (e.g. because items have 
    // been removed and there are fewer configurable items as a result). Why can't I use the Reset 
    // method for this? Because that can't iterate the available items in the shop and then compare 
    // with the preferred slots for eligibility - those are one-and-the-same operation.
    public void ValidatePreferredSlotIndices(List<string> equippedItems, List<string> unequippedItems)
    {
        // Equipped items never hold a preferred slot, so they are dropped first; removing an id
        // that is absent does nothing.
        foreach (string itemId in equippedItems)
        {
            _preferredSlots.Remove(itemId);
        }

        // We don't need to check owned items as we are relying on theme being ordered in the inventory sensibly, so the phrase "preferred slot" 
        // may be an incorrect one. It ain't a ranking.

        // If the preferred slots contains an item that is not in the new list of unequipped items, it's no longer available and so should be removed from preferred slots.
        foreach (string itemId in new List<string>(_preferredSlots))
        {
            // Iterating over a copy lets entries be removed from the live list inside the loop
            // without invalidating the enumerator.
            if (unequippedItems.Contains(itemId) == false)
            {
                _preferredSlots.Remove(itemId);
            }
        }
    }

    /// <summary>
    /// Returns a stable slot index for an item, appending it to the end when it has none; e.g. with
    /// three entries an unknown item gets index 3.
    /// </summary>
    public int FindOrAppendPreferredSlotIndex(string itemId)
    {
        int index = FindPreferredSlotIndex(itemId);

        if (index == -1)
        {
            index = AppendPreferredSlotIndex(itemId);

            TORBENIADebug.LogFormat("LanyardConfiguration.FindOrAppendPreferredSlotIndex - missing index for '{0}', appending at index: {1}", itemId, index);
        }

        return index;
    }

    public void ReplacePreferredSlotIndex(string oldItemId, string newItemId)
    {
        // Keeps the old item's position, so the new item takes over the same slot index.
        int index = FindPreferredSlotIndex(oldItemId);

        if (index != -1)
        {
            _preferredSlots[index] = newItemId;
        }
        else
        {
            TORBENIADebug.LogError("LanyardConfiguration.ReplacePreferredSlotIndex - this should not happen if we are just replacing indices");
        }
    }

    /// <summary>
    /// Removal shifts every later entry down by one, so indices handed out earlier for those items
    /// change.
    /// </summary>
    public void RemovePreferredSlotIndex(string itemId)
    {
        _preferredSlots.Remove(itemId);
    }

    public void SwapPreferredSlotIndex(string oldItemId, string newItemId)
    {
        // Both items must already hold slots; if either is missing nothing is changed and an error
        // is logged.
        int index = FindPreferredSlotIndex(oldItemId);
        int otherIndex = FindPreferredSlotIndex(newItemId);

        if (index != -1 && otherIndex != -1)
        {
            _preferredSlots[index] = newItemId;
            _preferredSlots[otherIndex] = oldItemId;
        }
        else
        {
            TORBENIADebug.LogError("LanyardConfiguration.SwapPreferredSlotIndex - this should not happen if we are just swapping indices");
        }
    }

    public int AppendPreferredSlotIndex(string itemId)
    {
        _preferredSlots.Add(itemId);

        // The new entry is always last, so its index is Count - 1.
        return _preferredSlots.Count - 1;
    }

    public int FindPreferredSlotIndex(string itemId)
    {
        // Returns -1 when the item has no slot; callers test for that value.
        return _preferredSlots.IndexOf(itemId);
    }

    // --- Serialisation ---

    public void SerializeToJSON(JsonWriter jsonWriter)
    {
        jsonWriter.WriteStartObject();

        jsonWriter.WritePropertyName(LANYARD_CONFIGURATION_TABNAME_JSON_KEY);
        jsonWriter.WriteValue(TabName);

        jsonWriter.WritePropertyName(LANYARD_CONFIGURATION_PREFERREDSLOTS_JSON_KEY);
        // The slot list and the item map are written as JSON strings nested inside string values,
        // so the reader can load the whole object as a string-to-string dictionary.
        jsonWriter.WriteValue(JsonConvert.SerializeObject(_preferredSlots));

        jsonWriter.WritePropertyName(LANYARD_CONFIGURATION_ITEMS_JSON_KEY);
        jsonWriter.WriteValue(JsonConvert.SerializeObject(Items));

        jsonWriter.WriteEndObject();
    }

    public void DeserializeFromJSON(string jsonString)
    {
        // Each value is itself a JSON string; a missing key throws KeyNotFoundException.
        var dataDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);

        string tabNameString = dataDict[LANYARD_CONFIGURATION_TABNAME_JSON_KEY];
        // The tab is read back by enum name, so renaming an enum member makes older saved data
        // fail to parse.
        TabName = (LanyardConfigurationTabName)System.Enum.Parse(typeof(LanyardConfigurationTabName), tabNameString);

        string preferredSlotsString = dataDict[LANYARD_CONFIGURATION_PREFERREDSLOTS_JSON_KEY];
        _preferredSlots = JsonConvert.DeserializeObject<List<string>>(preferredSlotsString);

        string itemsString = dataDict[LANYARD_CONFIGURATION_ITEMS_JSON_KEY];
        Items = JsonConvert.DeserializeObject<Dictionary<InventoryHelpers.InventoryItemClass, string>>(itemsString);
    }
}
