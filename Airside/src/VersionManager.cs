/*
 * Runs a startup pipeline against PlayFab as a state machine stepped by Update. The public
 * GetTitleData stores the caller's callbacks and starts it. The pipeline fetches title data and
 * checks the remote application version against Application.version, fetches the catalog and
 * writes it to a text file, then requests every listed store at once into a cache. Each request
 * step moves to a waiting state before sending, and the PlayFab callbacks set the next state for
 * Update to run. Failures set Error and report a VersionManagerError; success returns to Idle and
 * hands the catalog to the caller.
 */
using TORBENIA.GeneralExtensions;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class VersionManager : MonoBehaviour
{
    // ----------------------------------------------
    // Constants
    // ----------------------------------------------
    public enum VersionManagerError
    {
        None,
        MissingTitleDataKey,
        MissingCachedTitleData,
        InvalidRemoteApplicationVersion,
        InvalidLocalApplicationVersion,
        GetTitleDataRequestFailed,
        WrongApplicationVersion,
        InvalidRemoteContentVersion,
        InvalidLocalContentVersion,
        GetCatalogDataRequestFailed,
        MissingCachedCatalogData,
        GetStoreDataRequestFailed,
    }

    /// <summary>
    /// Request, Check, Update and Save states do work on the next Update; the Getting states only
    /// wait for a PlayFab callback; Idle and Error mean no run is active.
    /// </summary>
    private enum VersionManagerState
    {
        Idle,
        RequestTitleData,
        RequestCatalogData,
        GettingPlayFabData,
        CheckApplicationVersion,
        UpdateTitle,
        SaveCatalogData,
        RequestStoreData,
        GettingStoreData,
        Error,
    }

    // PlayFab title data stored in local struct
    private readonly List<string> TITLE_DATA = new List<string>()
    {
        "ApplicationVersion"
    };

    // Playfab Store names
    private readonly List<string> STORE_NAMES = new List<string>()
    {
        "Store_Shirts",
        "Store_Pants",
        "Store_Props",
        "Store_Crowns",
        "Store_Feet",
        "Store_Gloves",
        "Store_Costume",
        "Store_VendingMachine01",
        "Generic_Store"
    };

    // Catalog constants
    private const string CATALOG_FILE_NAME = "Catalog.txt";
    /// <summary>
    /// One catalog file line holds the item id, item class, display name and version, separated by
    /// pipes, for example Hat01|Hat|Red Hat|3.
    /// </summary>
    private const string CATALOG_FILE_ENTRY_FORMAT_STRING = "{0}|{1}|{2}|{3}";

    // Catalog custom data keys
    private const string VERSION_CATALOG_CUSTOM_DATA_STRING = "Version";

    // ----------------------------------------------
    // Instance Variables
    // ----------------------------------------------
    private VersionManagerState _state;
    /// <summary>
    /// Filled from the title-data response only after every key in TITLE_DATA has been confirmed
    /// present.
    /// </summary>
    private Dictionary<string, string> _cachedTitleData;
    private List<CatalogItem> _cachedCatalogData;
    private string _catalogSavepath;
    /// <summary>
    /// Maps a store id to its items; it is cleared at the start of each store fetch and filled as
    /// the responses arrive.
    /// </summary>
    private Dictionary<string, List<StoreItem>> _cachedStores;

    /// <summary>
    /// Only one pair of callbacks is kept; a later GetTitleData call replaces them, and they are
    /// not cleared after use.
    /// </summary>
    private Action<VersionManagerError> _onGetDataFailCallback;
    private Action<List<CatalogItem>> _onGetDataSuccessCallback;

    private static VersionManager _instance;

    // ----------------------------------------------
    // Properties
    // ----------------------------------------------
    public bool IsProcessing
    {
        // True while any step is pending or in flight, so callers can tell that a run is still
        // going.
        get
        {
            return _state != VersionManagerState.Idle &&
                _state != VersionManagerState.Error;
        }
    }

    public List<CatalogItem> CachedCatalogData
    {
        get { return _cachedCatalogData; }
    }

    public static VersionManager Instance { get { return _instance; } }

    // ----------------------------------------------
    // Events
    // ----------------------------------------------
    public event Action OnVersionManagerReady;

    // ----------------------------------------------
    // Functions
    // ----------------------------------------------
    void Awake()
    {
        _instance = this;
        _state = VersionManagerState.Idle;
        _cachedTitleData = null;
        _cachedCatalogData = null;
        _cachedStores = new Dictionary<string, List<StoreItem>>();
        // The catalog file lives in the platform's persistent data folder; ResetData deletes this
        // same path.
        _catalogSavepath = string.Format("{0}/{1}",
                                        Application.persistentDataPath,
                                        CATALOG_FILE_NAME);
    }

    /// <summary>
    /// Dispatches the current state's work once per frame. States with an empty case are waiting
    /// for a callback or have finished.
    /// </summary>
    void Update()
    {
        switch (_state)
        {
            case VersionManagerState.Idle:
                break;
            case VersionManagerState.RequestTitleData:
                GetTitleData();
                break;
            case VersionManagerState.RequestCatalogData:
                GetCatalogData();
                break;
            case VersionManagerState.GettingPlayFabData:
                break;
            case VersionManagerState.CheckApplicationVersion:
                CheckApplicationVersion();
                break;
            case VersionManagerState.UpdateTitle:
                UpdateTitle();
                break;
            case VersionManagerState.SaveCatalogData:
                SaveCatalogData();
                break;
            case VersionManagerState.Error:
                break;
            case VersionManagerState.RequestStoreData:
                GetStoreData();
                break;
            case VersionManagerState.GettingStoreData:
                break;
        }

    }

    /// <summary>
    /// Removes the saved catalog file; File.Delete does not fail when the file is absent. The
    /// in-memory caches are left as they are.
    /// </summary>
    public void ResetData()
    {
        File.Delete(_catalogSavepath);
    }

    /// <summary>
    /// Only stores the callbacks and sets the first state; the next Update begins the pipeline. A
    /// run already in progress is not checked for, and the new callbacks serve whichever run
    /// finishes.
    /// </summary>
    public void GetTitleData(Action<List<CatalogItem>> onGetDataSuccessCallback,
                             Action<VersionManagerError> onGetDataFailCallback)
    {
        _onGetDataSuccessCallback = onGetDataSuccessCallback;
        _onGetDataFailCallback = onGetDataFailCallback;
        _state = VersionManagerState.RequestTitleData;
    }

    /// <summary>
    /// Returns null for a store id that has no cache entry, such as before the store fetch has
    /// finished.
    /// </summary>
    public List<StoreItem> GetCachedStoreInfo(string storeId)
    {
        List<StoreItem> storeItems;
        _cachedStores.TryGetValue(storeId, out storeItems);

        return storeItems;
    }

    /// <summary>
    /// Case-insensitive linear search over the cached catalog; returns null when nothing matches.
    /// The catalog must have been fetched first, since CachedCatalogData is null until then.
    /// </summary>
    public CatalogItem GetCatalogItemById(string itemId)
    {
        foreach (CatalogItem item in CachedCatalogData)
        {
            if (string.Compare(item.ItemId, itemId, true) == 0)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Get server title data
    /// </summary>
    private void GetTitleData()
    {
        // Switching to the waiting state before sending stops Update from issuing the same request
        // again on the next frame.
        _state = VersionManagerState.GettingPlayFabData;
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest()
        {
            Keys = TITLE_DATA
        },
        result => OnGetTitleDataRequestSuccess(result),
        error => OnGetTitleDataRequestFail(error));
    }

    /// <summary>
    /// Get all catalog data
    /// </summary>
    private void GetCatalogData()
    {
        // Follows the same wait-first order as the title request; the catalog version comes from
        // GameSettings.
        _state = VersionManagerState.GettingPlayFabData;
        PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest()
        {
            CatalogVersion = GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE
        },
        result => OnGetCatalogItemsSuccess(result),
        error => OnGetCatalogRequestFail(error));
    }

    /// <summary>
    /// Check if application needs update, if it is the lastest version
    /// change to state Request Catalog
    /// if it is an update change to state Update!
    /// </summary>
    private void CheckApplicationVersion()
    {
        // if there is no cached title data return a error.
        if (_cachedTitleData == null)
        {
            TORBENIADebug.LogError("VersionManager.CheckApplicationVersion - Required title data was not cached");
            _state = VersionManagerState.Error;

            if (_onGetDataFailCallback != null)
            {
                _onGetDataFailCallback(VersionManagerError.MissingCachedTitleData);
            }
            return;
        }

        // Obtain version numbers to compare
        string localApplicationVersion = Application.version;
        // The indexer cannot miss here, because OnGetTitleDataRequestSuccess only caches the data
        // after confirming this key exists.
        string remoteApplicationVersion = _cachedTitleData["ApplicationVersion"];
        TORBENIADebug.LogFormat("VersionManager.CheckApplicationVersion - Key: {0}, Local:{1}, Remote:{2}",
            "ApplicationVersion", localApplicationVersion, remoteApplicationVersion);

        int[] remoteAppVersionNumbers;
        int[] localAppVersionNumbers;
        // Both strings are parsed into integer arrays; a false result means that string could not
        // be read as a version.
        bool hasRemoteAppVersion = remoteApplicationVersion.GetVersionNumbers(out remoteAppVersionNumbers);
        bool hasLocalAppVersion = localApplicationVersion.GetVersionNumbers(out localAppVersionNumbers);
        if (!hasRemoteAppVersion)
        {
            // There was an error parsing the remote (PlayFab) application data
            TORBENIADebug.LogErrorFormat("VersionManager.CheckApplicationVersion - Error " +
                "obtaining application version. Key '{0}' is invalidly formatted '{1}'",
                "ApplicationVersion",
                remoteApplicationVersion);
            _state = VersionManagerState.Error;

            if (_onGetDataFailCallback != null)
            {
                _onGetDataFailCallback(VersionManagerError.InvalidRemoteApplicationVersion);
            }
            return;
        }

        if (!hasLocalAppVersion)
        {
            // There was an error parsing the saved application version
            TORBENIADebug.LogErrorFormat("VersionManager.CheckApplicationVersion - Error " +
                "parsing saved application version. Key '{0}' is invalidly formatted '{1}'",
                "ApplicationVersion",
                localApplicationVersion);
            _state = VersionManagerState.Error;

            if (_onGetDataFailCallback != null)
            {
                _onGetDataFailCallback(VersionManagerError.InvalidLocalApplicationVersion);
            }
            return;
        }

        // Compare app versions
        if (GameSettings.VERSION_MANAGER_PERFORM_LATEST_APPLICATION_VERSION_CHECK &&
            remoteAppVersionNumbers.IsANewerVersionNumber(localAppVersionNumbers))
        {
            // Reached only when the settings flag enables the check and the extension reports the
            // remote numbers as newer than the local ones; with the flag off, any parseable
            // version goes on to the catalog.
            TORBENIADebug.LogFormat("VersionManager.CheckApplicationVersion - Invalid key {0}:{1}",
                "ApplicationVersion", remoteApplicationVersion);
            _state = VersionManagerState.UpdateTitle;
        }
        else
        {
            // If not a new version the file is the latest
            TORBENIADebug.LogFormat("VersionManager.CheckApplicationVersion - " +
                "Application version is up-to-date");
            _state = VersionManagerState.RequestCatalogData;
        }
    }

    private void UpdateTitle()
    {
        // Reaching this state ends the run: it always reports WrongApplicationVersion and stays in
        // Error.
        _state = VersionManagerState.Error;

        if (_onGetDataFailCallback != null)
        {
            _onGetDataFailCallback(VersionManagerError.WrongApplicationVersion);
        }

    }

    /// <summary>
    /// Save catalog data from playfab server
    /// </summary>
    private void SaveCatalogData()
    {
        if (_cachedCatalogData == null)
        {
            TORBENIADebug.LogError("VersionManager.SaveCatalogData - Required catalog data was not cached");
            _state = VersionManagerState.Error;

            if (_onGetDataFailCallback != null)
            {
                _onGetDataFailCallback(VersionManagerError.MissingCachedCatalogData);
            }
            return;
        }

        TORBENIADebug.LogFormat("VersionManager.SaveCatalogData - Catalog Filepath: {0}", _catalogSavepath);
        // File.CreateText replaces any existing catalog file, so the file reflects only the latest
        // fetch.
        using (StreamWriter localFile = File.CreateText(_catalogSavepath))
        {
            foreach (CatalogItem item in _cachedCatalogData)
            {
                string line = string.Empty;
                // Version has to be in the custom data to be saved.
                Dictionary<string, string> itemCustomData = string.IsNullOrEmpty(item.CustomData) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(item.CustomData);
                // Custom data is parsed as a flat string map. An item whose custom data is empty,
                // or has no Version key, takes the else branch.
                if (itemCustomData != null && itemCustomData.ContainsKey(VERSION_CATALOG_CUSTOM_DATA_STRING))
                {
                    line = string.Format(CATALOG_FILE_ENTRY_FORMAT_STRING, item.ItemId, item.ItemClass,
                                item.DisplayName, itemCustomData[VERSION_CATALOG_CUSTOM_DATA_STRING]);
                }
                else
                {
                    // The raw custom data string becomes the fourth field instead, so an item
                    // without custom data is written as Hat01|Hat|Red Hat| with an empty last
                    // field.
                    TORBENIADebug.LogWarningFormat("VersionManager.SaveCatalogData - " +
                        "Missing custom catalog data '{0}' for item '{1}'",
                        VERSION_CATALOG_CUSTOM_DATA_STRING, item.ItemId);
                    // Save it anyway but with no custom data
                    line = string.Format(CATALOG_FILE_ENTRY_FORMAT_STRING, item.ItemId, item.ItemClass,
                                    item.DisplayName, item.CustomData);
                }
                localFile.WriteLine(line);
            }
        }
        // Request store list next
        _state = VersionManagerState.RequestStoreData;
    }

    /// <summary>
    /// Get Store Data from playfab
    /// </summary>
    private void GetStoreData()
    {
        _state = VersionManagerState.GettingStoreData;
        // Clearing first makes the completion count in OnGetStoreItemsSuccess reflect only
        // responses from this run.
        _cachedStores.Clear();

        for (int i = 0; i < STORE_NAMES.Count; i++)
        {
            GetStoreItemsRequest StoreResquest = new GetStoreItemsRequest();
            StoreResquest.CatalogVersion = GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE;
            StoreResquest.StoreId = STORE_NAMES[i];

            TORBENIADebug.LogFormat("VersionManager.GetStoreData - For store: {0}", STORE_NAMES[i]);
            // All nine store requests go out in the same frame. Their responses can arrive in any
            // order, and each is matched to its store by the StoreId on its original request.
            PlayFabClientAPI.GetStoreItems(StoreResquest,
            result => OnGetStoreItemsSuccess(result),
            error => OnGetStoreRequestFail(error));
        }
    }

    /// <summary>
    /// Returns to Idle first, then passes the cached catalog to the success callback, then raises
    /// OnVersionManagerReady.
    /// </summary>
    private void Ready()
    {
        _state = VersionManagerState.Idle;

        if (_onGetDataSuccessCallback != null)
        {
            _onGetDataSuccessCallback(_cachedCatalogData);
        }

        if (OnVersionManagerReady != null)
        {
            OnVersionManagerReady();
        }

    }

    /// <summary>
    /// A failed title request ends the run before any version check or catalog fetch.
    /// </summary>
    private void OnGetTitleDataRequestFail(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("VersionManager.OnGetTitleDataRequestFail - Error obtaining title data. Error is: {0}",
            error.ErrorMessage);
        _state = VersionManagerState.Error;

        if (_onGetDataFailCallback != null)
        {
            _onGetDataFailCallback(VersionManagerError.GetTitleDataRequestFailed);
        }
    }


    /// <summary>
    /// Every key in TITLE_DATA must be present. The first missing key reports MissingTitleDataKey
    /// and leaves the cache untouched.
    /// </summary>
    private void OnGetTitleDataRequestSuccess(GetTitleDataResult result)
    {
        foreach (string key in TITLE_DATA)
        {
            if (result.Data.ContainsKey(key) == false)
            {
                TORBENIADebug.LogErrorFormat("VersionManager.OnGetTitleDataRequestSuccess - Error obtaining title data. Key {0} is missing", key);
                _state = VersionManagerState.Error;

                if (_onGetDataFailCallback != null)
                {
                    _onGetDataFailCallback(VersionManagerError.MissingTitleDataKey);
                }
                return;
            }
            TORBENIADebug.LogFormat("VersionManager.OnGetTitleDataRequestSuccess - Obtained {0}:{1}", key, result.Data[key]);
        }
        // Go to next step
        _state = VersionManagerState.CheckApplicationVersion;
        _cachedTitleData = result.Data;
    }

    private void OnGetCatalogRequestFail(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("VersionManager.OnGetTitleDataRequestFail - Error obtaining catalog data. Error is: {0}",
            error.ErrorMessage);
        _state = VersionManagerState.Error;

        if (_onGetDataFailCallback != null)
        {
            _onGetDataFailCallback(VersionManagerError.GetCatalogDataRequestFailed);
        }
    }

    /// <summary>
    /// An empty catalog is accepted here; only a null one is rejected later, in SaveCatalogData.
    /// </summary>
    private void OnGetCatalogItemsSuccess(GetCatalogItemsResult result)
    {
        _cachedCatalogData = result.Catalog;
        _state = VersionManagerState.SaveCatalogData;
    }

    private void OnGetStoreItemsSuccess(GetStoreItemsResult result)
    {
        GetStoreItemsRequest request = result.Request as GetStoreItemsRequest;

        // A second response for a store that is already cached is ignored, so duplicates cannot
        // push the count up to the total.
        if (_cachedStores.ContainsKey(request.StoreId))
        {
            TORBENIADebug.LogFormat("VersionManager.OnGetStoreItemsSuccess - Multiple info for : {0}", request.StoreId);
            return;
        }

        TORBENIADebug.LogFormat("VersionManager.OnGetStoreItemsSuccess - Success obtaining store {1} data. Amount of items is: {0}",
            result.Store.Count, request.StoreId);
        _cachedStores.Add(request.StoreId, result.Store);
        
        // Ready runs only when every name in STORE_NAMES has an entry; with nine names, the ninth
        // distinct success finishes the run.
        if(_cachedStores.Count != STORE_NAMES.Count)
        {
            TORBENIADebug.Log("VersionManager.OnGetStoreItemsSuccess - More need to be get");
        }
        else
        {
            // Finished!
            TORBENIADebug.Log("VersionManager.OnGetStoreItemsSuccess - Finished");
            Ready();
        }
    }

    /// <summary>
    /// Each failed store reports once and moves to Error. A failed store never gets a cache entry,
    /// so the count check never reaches Ready, even when all the other stores succeed.
    /// </summary>
    private void OnGetStoreRequestFail(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("VersionManager.OnGetStoreRequestFail - Error obtaining store data. Error is: {0}",
            error.ErrorMessage);
        _state = VersionManagerState.Error;

        if (_onGetDataFailCallback != null)
        {
            _onGetDataFailCallback(VersionManagerError.GetStoreDataRequestFailed);
        }
    }

}
