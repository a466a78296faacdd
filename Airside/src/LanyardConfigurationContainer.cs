/*
 * Keeps one lanyard configuration per LanyardConfigurationTabName value, plus the selected tab,
 * and persists them as one JSON string in PlayerPrefs. InitialiseConfigurations must run first: it
 * checks that player visual data, display name and default item ids are present, then loads saved
 * data or builds default configurations from the player's default items. Saved data whose player
 * name differs from the current display name, ignoring case, is deleted and replaced by defaults.
 * FinaliseConfigurations writes everything back, but only after a successful initialisation, so
 * saved data is never overwritten by an empty container.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

using PlayFab.Json;

public class LanyardConfigurationContainer
{
    //---------------------------------------------------------------------
    // Constants
    //---------------------------------------------------------------------

    private const string LANYARD_CONFIGURATION_CONTAINER_DATA_PREFS_KEY = "LanyardConfiguration_Container_Data";
    /// <summary>
    /// Top-level keys of the saved JSON object; each configuration in the Configurations array
    /// writes its own keys.
    /// </summary>
    private const string LANYARD_CONFIGURATION_CONTAINER_PLAYERNAME_JSON_KEY = "PlayerName";
    private const string LANYARD_CONFIGURATION_CONTAINER_TABNAME_JSON_KEY = "CurrentTabName";
    private const string LANYARD_CONFIGURATION_CONTAINER_CONFIGURATIONS_JSON_KEY = "Configurations";

    //---------------------------------------------------------------------
    // Private fields
    //---------------------------------------------------------------------

    private bool _initialized;
    /// <summary>
    /// Empty until InitialiseConfigurations loads or creates the configurations.
    /// </summary>
    private Dictionary<LanyardConfigurationTabName, LanyardConfiguration> _configurations;

    //---------------------------------------------------------------------
    // Public methods
    //---------------------------------------------------------------------

    public LanyardConfigurationContainer()
    {
        _initialized = false;

        CurrentTabName = LanyardConfigurationTabName.Tab1;
        _configurations = new Dictionary<LanyardConfigurationTabName, LanyardConfiguration>();
    }

    // Current tab name
    public LanyardConfigurationTabName CurrentTabName { get; set; }

    // Current configuration
    public LanyardConfiguration CurrentConfiguration
    {
        get
        {
            // Throws KeyNotFoundException before initialisation, or when the loaded data has no
            // entry for CurrentTabName.
            return _configurations[CurrentTabName];
        }
    }

    // --- Initialisation/Finalisation ---

    public void InitialiseConfigurations()
    {
        // Runs at most once successfully; when a check below fails, _initialized stays false, so a
        // later call tries again.
        if (_initialized)
        {
            return;
        }

        // Check player data exist
        if (PlayerDataManager.Instance.CharacterVisualDataInstance == null)
        {
            TORBENIADebug.LogError("LanyardConfigurationContainer.InitialiseConfigurations - Character Visual Data is missing! Cannot initialize lanyard configurations. Something is wrong with the flow.");
            return;
        }

        if (string.IsNullOrEmpty(PlayerDataManager.Instance.DisplayName))
        {
            TORBENIADebug.LogError("LanyardConfigurationContainer.InitialiseConfigurations - Player display name is missing! Cannot initialize lanyard configurations. Something is wrong with the flow.");
            return;
        }

        if (!PlayerDataManager.Instance.HasDefaultItemIds)
        {
            TORBENIADebug.LogError("LanyardConfigurationContainer.InitialiseConfigurations - Player default item ids are missing! Cannot initialize lanyard configurations. Something is wrong with the flow.");
            return;
        }

        // Reads PlayerDataManager's DefaultItemIds and the display name, which is why those were
        // checked first.
        LoadConfigurationContainerData();

        _initialized = true;
    }

    public void FinaliseConfigurations()
    {
        // Skipping the save here keeps data from a failed or skipped initialisation out of
        // PlayerPrefs.
        if (!_initialized)
        {
            return;
        }

        SaveConfigurationContainerData();
    }

    //---------------------------------------------------------------------
    // Private functions
    //---------------------------------------------------------------------

    // --- Load/Save ---

    private void LoadConfigurationContainerData()
    {
        // Populate initial items
        Dictionary<InventoryHelpers.InventoryItemClass, string> defaultItems = new Dictionary<InventoryHelpers.InventoryItemClass, string>();
        // Default items are keyed by item class, so two default ids of the same class make Add
        // throw, and an id missing from the proxies dictionary throws KeyNotFoundException.
        foreach (string itemId in PlayerDataManager.Instance.DefaultItemIds)
        {
            defaultItems.Add(CachedDataManager.Instance.InventoryItemProxiesDictionary[itemId].ItemClass, itemId);
        }

        // If key does not exist, no saved data, create a new initial config.
        if (!PlayerPrefs.HasKey(LANYARD_CONFIGURATION_CONTAINER_DATA_PREFS_KEY))
        {
            // Each tab receives the same defaultItems dictionary instance, so an in-place edit to
            // one tab's Items shows in every tab until that tab's Items is replaced.
            foreach (LanyardConfigurationTabName tabName in System.Enum.GetValues(typeof(LanyardConfigurationTabName)))
            {
                _configurations.Add(tabName, new LanyardConfiguration(tabName, defaultItems));
            }
            return;
        }

        // Otherwise, load saved configs
        string containerDataString = PlayerPrefs.GetString(LANYARD_CONFIGURATION_CONTAINER_DATA_PREFS_KEY);

        var dataDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(containerDataString);

        // Check player name. If it has changed, the the saved data is from another player so discard it.
        string playerName = dataDict[LANYARD_CONFIGURATION_CONTAINER_PLAYERNAME_JSON_KEY].ToString();
        // The comparison ignores case, so saved name "Pilot" and display name "PILOT" count as the
        // same player and the saved data is kept.
        if (string.Compare(playerName, PlayerDataManager.Instance.DisplayName, true) != 0)
        {
            // Deleting the key means the next save writes fresh data for the current player.
            PlayerPrefs.DeleteKey(LANYARD_CONFIGURATION_CONTAINER_DATA_PREFS_KEY);

            foreach (LanyardConfigurationTabName tabName in System.Enum.GetValues(typeof(LanyardConfigurationTabName)))
            {
                _configurations.Add(tabName, new LanyardConfiguration(tabName, defaultItems));
            }
            return;
        }

        // Current tab name
        string tabNameString = dataDict[LANYARD_CONFIGURATION_CONTAINER_TABNAME_JSON_KEY].ToString();
        // Enum.Parse accepts both a member name and a numeric string, so the tab loads whichever
        // form the writer produced for the enum.
        CurrentTabName = (LanyardConfigurationTabName)System.Enum.Parse(typeof(LanyardConfigurationTabName), tabNameString);

        string configurationsString = dataDict[LANYARD_CONFIGURATION_CONTAINER_CONFIGURATIONS_JSON_KEY].ToString();
        // Each array element is one configuration object written by
        // LanyardConfiguration.SerializeToJSON, and its string form is parsed again by
        // DeserializeFromJSON.
        var configurationsArray = JsonConvert.DeserializeObject<object[]>(configurationsString);

        foreach (object configurationStringObj in configurationsArray)
        {
            LanyardConfiguration configuration = new LanyardConfiguration();
            configuration.DeserializeFromJSON(configurationStringObj.ToString());

            // Add throws ArgumentException if two saved configurations share a TabName.
            _configurations.Add(configuration.TabName, configuration);
        }
    }

    private void SaveConfigurationContainerData()
    {
        StringBuilder containerDataStringBuilder = new StringBuilder();
        // The JSON text builds up in containerDataStringBuilder and is read back after the writer
        // block closes.
        TextWriter containerDataTextWriter = new StringWriter(containerDataStringBuilder);

        using (JsonWriter jsonWriter = new JsonTextWriter(containerDataTextWriter))
        {
            jsonWriter.WriteStartObject();

            jsonWriter.WritePropertyName(LANYARD_CONFIGURATION_CONTAINER_PLAYERNAME_JSON_KEY);
            // The player name is stored so a later load can reject data written for another
            // player.
            jsonWriter.WriteValue(PlayerDataManager.Instance.DisplayName);

            jsonWriter.WritePropertyName(LANYARD_CONFIGURATION_CONTAINER_TABNAME_JSON_KEY);
            jsonWriter.WriteValue(CurrentTabName);

            // Save configurations
            jsonWriter.WritePropertyName(LANYARD_CONFIGURATION_CONTAINER_CONFIGURATIONS_JSON_KEY);
            jsonWriter.WriteStartArray();
            foreach (LanyardConfiguration configuration in _configurations.Values)
            {
                // Each configuration writes its own object into the open array, with its preferred
                // slots and items as nested JSON strings.
                configuration.SerializeToJSON(jsonWriter);
            }
            jsonWriter.WriteEndArray();

            jsonWriter.WriteEndObject();
        }

        string containerDataString = containerDataStringBuilder.ToString();

        TORBENIADebug.LogFormat("LanyardConfigurationContainers.SaveConfigurationContainerData - Saved:\n{0}", containerDataString);

        // Stored under a single key; this method does not call PlayerPrefs.Save.
        PlayerPrefs.SetString(LANYARD_CONFIGURATION_CONTAINER_DATA_PREFS_KEY, containerDataString);
    }
}
