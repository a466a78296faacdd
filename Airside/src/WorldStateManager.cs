/*
 * Loads the world state from a cloud script and applies building states to scene objects.
 * GetWorldStateData starts an asynchronous request. On success, unless the reply contains the
 * server's handled-error marker, the JSON is parsed into a dictionary of building entries keyed by
 * item ID. Whenever ShardManager activates a room, every WorldStateSceneItem in the scene gets the
 * state and finish time stored under its ID. A room activated before data arrives finds only what
 * the dictionary held at that moment.
 */
using System;
using System.Collections.Generic;
using TORBENIA.Airside.CommonCode;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

/// <summary>
/// One building's parsed entry; timetoEnable is always set in UTC, either converted from the server
/// time or taken from UtcNow.
/// </summary>
public class BuildingStateItem
{
    public string itemId;
    public DateTime timetoEnable;
    public BuildingStates buildingState;

    public enum BuildingStates
    {
        Enabled,
        Disabled,
        InProgress
    }
}

public class WorldStateManager : MonoBehaviour
{
    /// <summary>
    /// Field names read inside each building entry of the decoded JSON.
    /// </summary>
    const string BUILDING_STATE_KEY = "BuildingState";
    const string BUILDING_TIME_TO_ENABLE_KEY = "TimeToEnable";

    const string WORLDSTATE_BUILDINGS_KEY = "Buildings";
    const string WORLDSTATE_PLANES_KEY = "Planes";
    const string WORLDSTATE_VEHICLES_KEY = "Vehicles";

    const string PLANE_SCHEDULE_KEY = "Schedule";
    const string PLANE_START_TIME_OFFSET_KEY = "StartTimeOffset";
    const string PLANE_SCHEDULE_ENTRY_PLANE_KEY = "Name";
    const string PLANE_SCHEDULE_ENTRY_FLOW_KEY = "Flow";

    const string VEHICLE_PATH_KEY = "Path";
    const string VEHICLE_WAYPOINT_KEY = "Waypoint";
    const string VEHICLE_HEALTH_KEY = "Health";
    const string VEHICLE_FUEL_KEY = "Fuel";

    static WorldStateManager _instance;

    /// <summary>
    /// Replaced with a new dictionary on every parse, so entries from an earlier reply never mix
    /// with a newer one.
    /// </summary>
    Dictionary<string, BuildingStateItem> _buildingsStateData = new Dictionary<string, BuildingStateItem>();

    public static WorldStateManager Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Each Awake overwrites the instance, so the most recently woken manager is the one reached
    /// through Instance.
    /// </summary>
    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// The event is static, so the handler is removed in OnDestroy and a destroyed manager is not
    /// called on later room activations.
    /// </summary>
    void Start()
    {
        ShardManager.OnRoomActivated += OnRoomActivated;
    }

    void OnDestroy()
    {
        ShardManager.OnRoomActivated -= OnRoomActivated;
    }

    /// <summary>
    /// Scene items whose ID has no entry are warned about and keep whatever state they already had.
    /// An empty dictionary therefore makes every item warn.
    /// </summary>
    void OnRoomActivated()
    {
        TORBENIADebug.Log(string.Format("WorldStateManager.OnRoomActivated() - Room: {0} loaded.", ShardManager.Instance.DestinationScene));
        var sceneItems = FindObjectsOfType<WorldStateSceneItem>();
        foreach (var item in sceneItems)
        {
            if (!_buildingsStateData.ContainsKey(item.worldItemId))
            {
                TORBENIADebug.LogWarning(string.Format("World state scene item with ID: {0} is not part of world ", item.worldItemId));
                continue;
            }
            var stateItem = _buildingsStateData[item.worldItemId];
            item.SetState(stateItem.buildingState);
            item.timeToFinishBuilding = stateItem.timetoEnable;
        }
    }

    public void GetWorldStateData()
    {
        PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.GetWorldState, null, SuccessGettingWorldStateServerData, FailGettingWorldStateServerData);
    }

    /// <summary>
    /// Only logs the message and any per-field details; the dictionary keeps its previous contents.
    /// </summary>
    void FailGettingWorldStateServerData(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("WorldStateManager.FailGettingWorldStateServerData() - Error getting world state data: {0}.", error.ErrorMessage);
        if (error.ErrorDetails != null)
        {
            foreach (var keyValue in error.ErrorDetails)
            {
                TORBENIADebug.LogErrorFormat("WorldStateManager.FailGettingWorldStateServerData() - Error: {0} - {1}", keyValue.Key, keyValue.Value);
            }
        }
    }

    void SuccessGettingWorldStateServerData(RunCloudScriptResult result)
    {
        TORBENIADebug.LogFormat("WorldStateManager.SuccessGettingWorldStateServerData() - Success getting world state data.  Results are: {0}.", result.ResultsEncoded);
        TORBENIADebug.LogFormat("WorldStateManager.SuccessGettingWorldStateServerData() - Server logs: {0}", result.ActionLog);
        // A reply containing this marker is treated as already handled on the server: nothing is
        // parsed and the earlier data stays in place.
        if (result.ResultsEncoded.Contains("ErrorCode01"))
        {
            TORBENIADebug.LogWarning(string.Format("WorldStateManager.SuccessGettingWorldStateServerData() - Error {0} was handled server side.", result.ResultsEncoded));
            return;
        }
        ParseWorldStateData(result.ResultsEncoded);
    }

    void ParseWorldStateData(string resultsEncoded)
    {
        // Created before the try block, so if a later entry throws, the entries added before it
        // remain and are applied on room activation.
        _buildingsStateData = new Dictionary<string, BuildingStateItem>();
        try {
            // Any exception from here on (malformed JSON, an unknown state name, a bad date, a
            // missing state field) is caught below, and the remaining parsing is skipped.
            var rawData = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultsEncoded);
            ParseBuildingStateData(rawData);
            ParsePlanesStateData(rawData);
        } catch (Exception e) {
            TORBENIADebug.LogError(string.Format("WorldStateManager.ParseWorldStateData() - Error deserialize/parsing data. Error: {0}.", e));
        }
    }

    void ParseBuildingStateData(Dictionary<string, object> rawData)
    {
        if (!rawData.ContainsKey(WORLDSTATE_BUILDINGS_KEY))
        {
            TORBENIADebug.LogErrorFormat("WorldStateManager.ParseBuildingStateData - Missing Building State Data");
            return;
        }
        // The nested value is turned back into text with ToString and decoded again as its own
        // dictionary; the same is done for each building entry below.
        var buildingsStateRawData = JsonConvert.DeserializeObject<Dictionary<string, object>>(rawData[WORLDSTATE_BUILDINGS_KEY].ToString());
        foreach (var keyValue in buildingsStateRawData)
        {
            var stateItemData = JsonConvert.DeserializeObject<Dictionary<string, object>>(keyValue.Value.ToString());
            // The name must match an enum member such as "InProgress"; a numeric string like "2"
            // also parses, to InProgress.
            var state = (BuildingStateItem.BuildingStates)Enum.Parse(typeof(BuildingStateItem.BuildingStates), stateItemData[BUILDING_STATE_KEY].ToString());
            // With no time given, the finish time is now, so an InProgress building is drawn at
            // full scale on the first frame.
            var timeToEnableUtc = DateTime.UtcNow;
            if (stateItemData.ContainsKey(BUILDING_TIME_TO_ENABLE_KEY))
            {
                var timeToEnableData = stateItemData[BUILDING_TIME_TO_ENABLE_KEY].ToString();
                // DateTime.Parse uses the current culture. A value without a zone offset is
                // treated as local time and shifted to UTC by the machine's offset.
                var parsedTimeToEnable = DateTime.Parse(timeToEnableData);
                timeToEnableUtc = parsedTimeToEnable.ToUniversalTime();
            }
            var item = new BuildingStateItem()
            {
                itemId = keyValue.Key,
                buildingState = state,
                timetoEnable = timeToEnableUtc
            };
            // Add throws on a repeated key, which ends parsing through the catch above.
            _buildingsStateData.Add(keyValue.Key, item);
        }
    }

    /// <summary>
    /// Logs when the planes section is absent; nothing from it is stored.
    /// </summary>
    void ParsePlanesStateData(Dictionary<string, object> rawData)
    {
        if (!rawData.ContainsKey(WORLDSTATE_PLANES_KEY))
        {
            TORBENIADebug.LogErrorFormat("WorldStateManager.ParsePlanesStateData - Missing Planes State Data");
            return;
        }
    }
}
