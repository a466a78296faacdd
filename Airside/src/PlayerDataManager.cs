/*
 * Keeps the logged-in player's PlayFab state in a Unity singleton: currency balances, inventory,
 * read-only and user data, avatar slot choices, parent-consent status and the avatar image. Login
 * calls GetUserCombinedInfo and ExtractAllPlayerData, which fills the fields that most other
 * members read, so it has to finish before they are used. Server-side logic goes through
 * RunCloudScript, which fetches the cloud script URL once and queues requests until it arrives.
 * Equip, unequip and colour changes edit CharacterVisualDataInstance in memory, rebuild and
 * broadcast the avatar, and raise a dirty flag that SaveUserCustomizationData turns into one
 * UpdateUserData call. Parent consent chains ParentViewManager requests, cloud scripts and
 * reminder state kept in PlayerPrefs; currency grants change local balances first and then take
 * the numbers the server returns.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PlayFab;
using PlayFab.Json;
using PlayFab.ClientModels;

using TORBENIA.Airside.CommonCode;
using TORBENIA.Airside.UnityCommonCode.Managers;
using TORBENIA.Airside.UnityCommonCode.Model;
using TORBENIA.BelsaFen.Services;

using UnityEngine;

/// <summary>
/// Class that holds data pertaining to the player when the game is running.
/// Used for handling login, player data
/// </summary>
public class PlayerDataManager : MonoBehaviour
{
    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// CONST VARIABLES ///////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    private const string    INITIAL_CUSTOMIZATION_ITEMS_READONLY_DATA_SERVER_KEY    = "InitialCustomizationItems";
    /// <summary>
    /// PlayerPrefs key for the JSON map of reminder offsets to sent flags. The key is fixed, so it
    /// belongs to the device rather than to one account, and the PlayerPrefs.DeleteAll in
    /// DeleteUserAfterTimeUp removes it too.
    /// </summary>
    private const string    ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY        = "AccountStatusParentEmailData";
    private const string    AVATAR_IMAGE_KEY                                        = "AvatarImage";
    /// <summary>
    /// PlayerPrefs key that holds DateTime.UtcNow.Ticks, as a string, from the last time
    /// SaveUserCustomizationData added the avatar image to an upload; ShouldUpdateAvatarImage
    /// parses it back.
    /// </summary>
    private const string    AVATAR_IMAGE_LAST_SAVE_KEY                              = "AvatarImageLastSave";
    /// <summary>
    /// Hours, minutes, seconds: two minutes must pass after the stored save time before the avatar
    /// image is sent again.
    /// </summary>
    private static readonly TimeSpan AVATAR_IMAGE_COOLDOWN_TIMESPAN                 = new TimeSpan(0, 2, 0);

    /// <summary>
    /// Both goodie bag scheduling paths, GrantGoodieBag and OnGoodieBagNeededSuccess, pass this
    /// same notification key to LocalNotificationManager.
    /// </summary>
    private const string    GOODIEBAG_NOTIFICATION_KEY                              = "GoodieBag";
    /// <summary>
    /// These three are localisation term keys, not display text; LocalisationManager translates
    /// them when the notification is scheduled.
    /// </summary>
    private const string    GOODIEBAG_NOTIFICATION_TITLE                            = "LocalNotification_GoodieBag_Title";
    private const string    GOODIEBAG_NOTIFICATION_SUBTITLE                         = "LocalNotification_GoodieBag_SubTitle";
    private const string    GOODIEBAG_NOTIFICATION_TICKER                           = "LocalNotification_GoodieBag_Ticker";

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// STATIC VARIABLES //////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    private static PlayerDataManager     _instance;

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// PUBLIC VARIABLES //////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    public event Action                     OnItemEquipChange;
    /// <summary>
    /// Raised after OnGetUserInventorySuccess has replaced AllInventoryItems and both balances with
    /// the server's values.
    /// </summary>
    public event Action                     OnInventoryChanged;
    /// <summary>
    /// Raised at the end of ExtractAllPlayerData and again after each successful
    /// GetVirtualCurrency, so a listener can run more than once per session.
    /// </summary>
    public event Action                     OnGetUserDataObtained;
    /// <summary>
    /// NeedsGoodieBag assigns to this event from inside the class, which replaces earlier
    /// subscribers; both the success and the failure handler of the check raise it.
    /// </summary>
    public event Action                     OnGoodieBagFinishedCallback;

    /// <summary>
    /// Null until GetAllUsernames succeeds, after which it holds lower-cased names.
    /// AddUsernameToServer and UpdateUsernameOnServer add to it in their success paths, so
    /// GetAllUsernames has to have succeeded before either runs.
    /// </summary>
    public List<string>                     UsedUpNames;

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// PRIVATE VARIABLES /////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    private int     _coins;
    private int     _airportPoints;
    private bool     _isMember;
    /// <summary>
    /// Count of goodie bag units; it is multiplied by the seconds in
    /// GameSettings.LOCALNOTIFICATION_GOODIEBACKTIMER_TIMESPAN to get the notification delay.
    /// </summary>
    private int      _goodieBagDurationLeft;

    /// <summary>
    /// Together with _cloudScriptUrlIsBeingObtained this gives three states: URL known (run at
    /// once), URL being fetched (queue), or neither (queue and start a fetch). A failed fetch
    /// returns to the third state.
    /// </summary>
    private bool                    _cloudScriptUrlObtained;
    private bool                    _cloudScriptUrlIsBeingObtained;
    /// <summary>
    /// Requests waiting for the cloud script URL, in call order. PerformDelayedCloudScriptRequests
    /// sends them in order and empties the list.
    /// </summary>
    private List<PlayerDataCloudScriptRequest>  _delayedCloudScriptRequests;
    /// <summary>
    /// Each pending-callback pair here holds one slot per request kind: a second
    /// GetVirtualCurrency, UseConsumableItem or PurchaseItem issued before the first response
    /// overwrites the stored callbacks, so both responses reach the latest ones.
    /// </summary>
    private PlayFabClientAPI.ProcessApiCallback<GetUserCombinedInfoResult>   _getVirtualCurrencyOnSuccess;
    private ErrorCallback                                   _getVirtualCurrencyOnError;
    
    private PlayFabClientAPI.ProcessApiCallback<ConsumeItemResult>           _consumeItemOnSuccess;
    private ErrorCallback                                   _consumeItemOnError;
    
    private PlayFabClientAPI.ProcessApiCallback<PurchaseItemResult>          _purchaseItemOnSuccess;
    private ErrorCallback                                   _purchaseItemOnError;

    // SAVE PLAYER DATA STUFF
    private bool                        _needsDataSave;

    // PARRENTAL CONSENT:
    private LanyardConfigurationContainer _lanyardConfigurationContainer;
	/// <summary>
	/// Reminder offsets from account creation in ticks, copied from GameSettings in order.
	/// PlayerApprovalMaxTimespan and NeedsToSendParentReminder read the last entry as the longest,
	/// so the settings list has to be non-empty with its largest span last.
	/// </summary>
	private List<long>				      _reminderTimespansTicks;
    /// <summary>
    /// Extra span after the last reminder; last reminder plus this span is the approval deadline.
    /// </summary>
    private long                          _timeUpTimespanTicks;

    // PROFILE PICTURE:
    private string _avatarImagePNGBase64String;

    // MONETIZATION
    private int                                 _apBatchToGrant;
    /// <summary>
    /// With _apBatchToGrant, amounts already added to the displayed balances by
    /// BatchToGrantCoinsAndAP but not yet sent to the server; GrantBatchedCoinsAndAP sends and
    /// resets them.
    /// </summary>
    private int                                 _coinsBatchToGrant;

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// PRIVATE CLASS /////////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    private class PlayerDataCloudScriptRequest
    {
        /// <summary>
        /// A cloud script call captured while the URL is unknown; the four fields are exactly the
        /// arguments PerformCloudScriptRequest needs when the queue is flushed.
        /// </summary>
        public CloudScriptRequestType                       type;
        public List<object>                                 parameters;
        public PlayFabClientAPI.ProcessApiCallback<RunCloudScriptResult>     onSuccess;
        public ErrorCallback                                onError;
    }

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// PUBLIC PROPERTIES /////////////////////////////
    /////////////////////////////////////////////////////////////////////////

    #region Properties
    // Static properties
    public static PlayerDataManager   Instance { get { return _instance; } }

    // Static Inventory Properties
	public int AirportPoints{
		// Each assignment, including the temporary ones in GrantBatchedCoinsAndAP, makes
		// UIManager.Instance redraw the balances, so UIManager must exist before the first
		// assignment.
		get { return _airportPoints; }
		set {
			_airportPoints = value;
			UIManager.Instance.RefreshCoinAndPoints ();
		}
	}

	/// <summary>
	/// Same UI refresh on set as AirportPoints; code that changes balances locally relies on this
	/// to keep the display current.
	/// </summary>
	public int Coins {
		get { return _coins; }
		set {
			_coins = value;
			UIManager.Instance.RefreshCoinAndPoints ();
		}
	}

	/// <summary>
	/// Set from the server result in OnHasMembershipActiveSuccess and cleared in
	/// OnCancelMembershipSuccess when the server reports the cancellation.
	/// </summary>
	public bool IsMember
	{
		get { return _isMember; }
		set { _isMember = value; }
	}

    /// <summary>
    /// Read-only outside the class; OnGoodieBagNeededSuccess writes the server's value and
    /// GrantGoodieBag sets a fixed value.
    /// </summary>
    public int GoodieBagDurationLeft
    {
        get { return _goodieBagDurationLeft; }
    }
    
    public string DisplayName { get; set; }
    public DateTime PlayerSince { get; set; }
    public UserOrigination? Origination { get; set;}
    public string PlayFabId { get; set; }

    public string PhotonAuthenticationToken { get; set; }
    
    public Texture2D PlayerPhoto { get; set; }

    /// <summary>
    /// The parent's email supplied to us at sign-up
    /// </summary>
    public string ParentEmail { get; set; }

    /// <summary>
    /// Replaced as a whole by ExtractAllPlayerData and by OnGetUserInventorySuccess. The filtered
    /// inventory properties, GetInventoryItemById and OnConsumeItemSuccess iterate it, so they need
    /// it set first.
    /// </summary>
    public List<ItemInstance> AllInventoryItems { get; set; }

    public bool HasDefaultItemIds
    {
        get
        {
            // True only when read-only data has been loaded and the default item list from it has
            // at least one entry; ExtractAllPlayerData sends the player to character creation when
            // this is false.
            return ReadOnlyData != null && DefaultItemIds != null && DefaultItemIds.Count > 0;
        }
    }

    /// <summary>
    /// Written only by ExtractPlayerDefaultItemIdsFromPlayerData when the read-only key is present;
    /// otherwise it keeps its previous value, which is null before the first successful extraction.
    /// </summary>
    public List<string> DefaultItemIds { get; private set;}
    public Dictionary<string, UserDataRecord> ReadOnlyData { get; set; }
    public Dictionary<string, UserDataRecord> UserData { get; set; }
    /// <summary>
    /// Recreated on each ExtractAllPlayerData. Its CustomisationItemIds maps a slot class to an
    /// item id; unequip code stores an empty string rather than removing the key, and the equip
    /// queries treat that as an empty slot.
    /// </summary>
    public CharacterVisualData CharacterVisualDataInstance { get; set; } // not sure if this is the best way to set this
    public bool GoogleLoginAttempt { get; set; } // used to check if there was an attempt to connect google services
    public bool GoogleLinkingAttempt { get; set; } // used to check if the player does not want to link to a google account anymore
    public bool IAPPurchaseAttempt { get; set; } // used to check if there was an attempt to purchase a coin pack

    public List<ItemInstance> AllCustomisationInventoryItems
    {
        get
        {
            // Builds a new list on each read from the classes InventoryHelpers lists as
            // customisation items, so callers can modify the result without touching
            // AllInventoryItems.
            return GetFilteredInventoryItems(InventoryHelpers.CustomisationItemValues);
        }
    }

    public List<ItemInstance> EquippedCustomisationInventoryItems
    {
        get
        {
            // An item counts as equipped when its catalog ItemId matches any slot value, ignoring
            // case. Matching is by catalog id, so two instances of the same catalog item would
            // both be listed.
            List<ItemInstance> equippedItems = new List<ItemInstance>();
            foreach(ItemInstance inventoryItem in AllCustomisationInventoryItems)
            {
                // Reads CustomisationItemIds.Values for each inventory item, so the cost grows
                // with items times slots and CharacterVisualDataInstance must be set.
                foreach (string itemId in CharacterVisualDataInstance.CustomisationItemIds.Values)
                {
                    if (String.Compare(inventoryItem.ItemId, itemId, true) == 0)
                    {
                        equippedItems.Add(inventoryItem);
                        // Stops at the first matching slot so one inventory item is added at most
                        // once.
                        break;
                    }
                }
            }
            return equippedItems;
        }
    }

    public List<ItemInstance> NonEquippedCustomisationInventoryItems
    {
        get
        {
            // Exact complement of EquippedCustomisationInventoryItems over the same customisation
            // list and the same case-insensitive match; CheckEquipItem and CheckUnequipItem query
            // both.
            List<ItemInstance> nonEquippedItems = new List<ItemInstance>();
            foreach (ItemInstance inventoryItem in AllCustomisationInventoryItems)
            {
                bool itemIsEquipped = false;
                foreach (string itemId in CharacterVisualDataInstance.CustomisationItemIds.Values)
                {
                    if (String.Compare(inventoryItem.ItemId, itemId, true) == 0)
                    {
                        itemIsEquipped = true;
                        break;
                    }
                }

                if (!itemIsEquipped)
                {
                    nonEquippedItems.Add(inventoryItem);
                }
            }
            return nonEquippedItems;
        }
    }

    /// <summary>
    /// Same as NonEquippedCustomisationInventoryItems, but first drops items whose proxy in
    /// CachedDataManager has ShowInUI false.
    /// </summary>
    public List<ItemInstance> UIShownNonEquippedCustomisationInventoryItems
    {
        get
        {
            List<ItemInstance> uiShownNonEquippedItems = new List<ItemInstance>();
            foreach (ItemInstance inventoryItem in AllCustomisationInventoryItems)
            {
                // The dictionary indexer throws KeyNotFoundException for an inventory item that
                // has no proxy entry, so every customisation item owned must be present in
                // InventoryItemProxiesDictionary before this is read.
                if(!CachedDataManager.Instance.InventoryItemProxiesDictionary[inventoryItem.ItemId].ShowInUI)
                {
                    continue;
                }
                bool itemIsEquipped = false;
                foreach (string itemId in CharacterVisualDataInstance.CustomisationItemIds.Values)
                {
                    if (String.Compare(inventoryItem.ItemId, itemId, true) == 0)
                    {
                        itemIsEquipped = true;
                        break;
                    }
                }

                if (!itemIsEquipped)
                {
                    uiShownNonEquippedItems.Add(inventoryItem);
                }
            }
            return uiShownNonEquippedItems;
        }
    }

    public List<ItemInstance> ColorCustomizationInventoryItems
    {
        get
        {
            // Items whose class InventoryHelpers lists as colour customisation values.
            return GetFilteredInventoryItems(InventoryHelpers.ColorCustomizationInventoryItemValues);
        }
    }
    
    public List<ItemInstance> ChatPackInventoryItems
    {
        get
        {
            // Items whose class InventoryHelpers lists as chat pack values.
            return GetFilteredInventoryItems(InventoryHelpers.ChatPackInventoryItemValues);
        }
    }
    
    public List<ItemInstance> ConsumableInventoryItems
    {
        get
        {
            // Items whose class InventoryHelpers lists as consumable values; HasSparePart and
            // ConsumableSortedInventoryItems start from this.
            return GetFilteredInventoryItems(InventoryHelpers.ConsumableInventoryItemValues);
        }
    }

    public List<ItemInstance> ConsumableSortedInventoryItems
    {
        get
        {
            // ConsumableInventoryItems returns a new list, so sorting it in place leaves
            // AllInventoryItems in its own order.
            List<ItemInstance> sortedItems = ConsumableInventoryItems;
            sortedItems.Sort(delegate( ItemInstance item1, ItemInstance item2 )
            {
                // Descending by remaining uses: uses 3, 1, 5 come out as 5, 3, 1. The comparer
                // reads RemainingUses.Value, so each consumable here needs RemainingUses set.
                return item2.RemainingUses.Value.CompareTo(item1.RemainingUses.Value);
            });
            
            return sortedItems;

        }
    }

    #region Parent Consent and account statuses
    /// <summary>
    /// Null until ObtainAccountStatusData finds the AccountStatus read-only key. IsTimeUp,
    /// PlayerRequiresNameChange, TimeElapsedSinceAccountCreation and the reminder methods
    /// dereference it.
    /// </summary>
    public AccountStatusData AccountStatusData { get; private set; }
    #endregion
    #endregion

    // used to know if reward should be received by user
    private bool HasBatchedRewardToGrant
    {
        get
        {
            // True when either batch counter is above zero; GrantBatchedCoinsAndAP uses it to skip
            // the server call when nothing has been batched.
            return _apBatchToGrant > 0 || _coinsBatchToGrant > 0;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// UNITY METHODS /////////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    void Awake ()
    {
        // The most recently awakened component becomes Instance; Instance is null until some
        // PlayerDataManager has run Awake.
        _instance = this;
        _cloudScriptUrlObtained = false;
        _cloudScriptUrlIsBeingObtained = false;
        _delayedCloudScriptRequests = new List<PlayerDataCloudScriptRequest>();
        _needsDataSave = false;
        _lanyardConfigurationContainer = new LanyardConfigurationContainer();
        _reminderTimespansTicks = new List<long>();
        
        // Converts each configured reminder TimeSpan to ticks in the same order; the long values
        // are the keys of the reminder map saved in PlayerPrefs.
        foreach(TimeSpan remindedTimespan in GameSettings.PLAYERDATA_MANAGER_PARENTEMAIL_REMINDER_TIMESPANS)
        {
            _reminderTimespansTicks.Add(remindedTimespan.Ticks);
        }

        _timeUpTimespanTicks = GameSettings.PLAYERDATA_MANAGER_PARENTEMAIL_TIMEUP_TIMESPAN.Ticks;
        // Starts empty so the AvatarImage setter sees no prior image and raises the save flag on
        // the first assignment.
        _avatarImagePNGBase64String = string.Empty;

        GoogleLoginAttempt = false;
        GoogleLinkingAttempt = false;
        IAPPurchaseAttempt = false;
    }

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// PUBLIC METHODS ////////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    #region Public Methods
    /// <summary>
    /// Requests a Custom Cloud Script to be performed, retrievew the url if it hasnt already been done, and caches any calls until the 
    /// url is retrieved.
    /// </summary>
    /// <param name="request">The cloud script to perform</param>
    /// <param name="parameters">Optional parameters to be passed into the cloud script</param>
    /// <param name="onSuccess">Callback to process once Cloudscript completes successfully</param>
    /// <param name="onError">Callback to process if any Cloudscript errors occur</param>
    public void RunCloudScript(CloudScriptRequestType request, List<object> parameters, PlayFabClientAPI.ProcessApiCallback<RunCloudScriptResult> onSuccess, ErrorCallback onError)
    {
        // Example: the first call finds both flags false, queues itself and starts the URL
        // request; a second call before the URL arrives only queues; calls after
        // OnGetCloudScriptUrlSuccess go out directly.
        if(_cloudScriptUrlObtained)
        // if cloudscript URL has already been obtained, just run the cloud script
        {
            PerformCloudScriptRequest(request, parameters, onSuccess, onError);
        }
        else if (_cloudScriptUrlIsBeingObtained)
        // if cloudscript URL is being obtained, queue up the cloud script for when it is obtained
        {
            QueueCloudScriptRequest(request, parameters, onSuccess, onError);
        }
        else
        // obtain the url then queue up the task
        {
            // Queued before the URL request starts, so the flush in OnGetCloudScriptUrlSuccess
            // includes this call even if the response arrives at once.
            QueueCloudScriptRequest(request, parameters, onSuccess, onError);
            PerformGetCloudScriptUrlRequest();
        }
    }

    /// <summary>
    /// Gets the data that is stored on the server for the player and pokulate the member variables
    /// Also make sure that there are already a selection of user names in the cache
    /// </summary>
    public void GetUserDataOnLogin(Action onSuccess, Action onError)
    {
        // All five data groups are requested because ExtractAllPlayerData reads account info,
        // inventory, read-only data, user data and both currencies.
        GetUserCombinedInfoRequest getDataRequest = new GetUserCombinedInfoRequest()
        {
            GetAccountInfo = true,
            GetInventory = true,
            GetReadOnlyData = true,
            GetUserData = true,
            GetVirtualCurrency = true
        };
        
        PlayFabClientAPI.GetUserCombinedInfo(getDataRequest,
            (result) =>
            {
                // ExtractAllPlayerData stores everything, invokes onSuccess and then raises
                // OnGetUserDataObtained.
                ExtractAllPlayerData(result, onSuccess);
            },
            (error) =>
            {
                // The error path leaves all stored fields untouched and only reports through
                // onError.
                TORBENIADebug.LogErrorFormat("PlayerDataManager.GetUserDataLogin - Error obtaining user data on login");
                if (onError != null)
                {
                    onError();
                }
            });
    }

    public void GiveFirstItems(string parentEmail, Action onSuccess, Action onFailure)
    {
        // Needs CharacterVisualDataInstance already set, since the gender, colours and slot
        // choices are read from it; ParentEmail is forwarded as given.
        Dictionary<string, string> parameterValues = new Dictionary<string, string>()
        {
            {"ContentVersion", GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE},
            {"Gender", CharacterVisualDataInstance.characterGender.ToString()},
            {"HairColorItemId", CharacterVisualDataInstance.HairColorItemId},
            {"SkinColorItemId", CharacterVisualDataInstance.SkinColorItemId},
            {"ParentEmail", parentEmail}
        };

        // Each slot, including one cleared to an empty string, becomes an entry keyed by the slot
        // class name.
        foreach (KeyValuePair<InventoryHelpers.InventoryItemClass, string> item in CharacterVisualDataInstance.CustomisationItemIds)
        {
            parameterValues.Add(item.Key.ToString(), item.Value);
        }

        // The whole dictionary is the single element of the parameter list, so the cloud script
        // gets one object argument.
        List<object> parameters = new List<object>()
        {
            parameterValues
        };

        RunCloudScript( CloudScriptRequestType.GiveFirstItems,
                        parameters,
                        (giveFirstItemsResult) =>
                        {
                            // Results is cast straight to bool; a false value means the server
                            // refused and leads to the else branch.
                            if((bool)giveFirstItemsResult.Results)
                            {
                                // After a successful grant the whole profile is fetched again,
                                // because the server changed inventory and data that were loaded
                                // before.
                                GetUserCombinedInfoRequest getUserDataRequest = new GetUserCombinedInfoRequest()
                                {
                                    GetAccountInfo = true,
                                    GetInventory = true,
                                    GetReadOnlyData = true,
                                    GetUserData = true,
                                    GetVirtualCurrency = true
                                };
                                
                                PlayFabClientAPI.GetUserCombinedInfo(getUserDataRequest,
                                    (getUserDataResult) =>
                                    {
                                        TORBENIADebug.Log("PlayerDataManager.GiveFirstItems - Extracting user information");
                                        // Reuses the login extraction, so onSuccess runs only once
                                        // the refreshed state is stored.
                                        ExtractAllPlayerData(getUserDataResult, onSuccess);
                                    },
                                    (getUserDataError) =>
                                    {
                                        TORBENIADebug.LogErrorFormat("PlayerDataManager.GiveFirstItems - Failed refreshing data after awarding first items: {0}", getUserDataError.ErrorMessage);
                                        if (onFailure != null)
                                        {
                                            onFailure();
                                        }
                                    });
                            }
                            else
                            {
                                // Refused grants are logged at normal level with the server's
                                // action log, then reported through onFailure like the other
                                // failures.
                                TORBENIADebug.LogFormat("PlayerDataManager.GiveFirstItems - Error while attempting to give first items: Value returned: '{0}', log: '{1}'",
                                                    giveFirstItemsResult.Results,
                                                    giveFirstItemsResult.ActionLog);

                                if (onFailure != null)
                                {
                                    onFailure();
                                }
                            }
                        },
                        (giveFirstItemsError) =>
                        {
                            TORBENIADebug.LogErrorFormat("PlayerDataManager.GiveFirstItems - Error while attempting to give first items: {0}", giveFirstItemsError.ErrorMessage);
                            if (onFailure != null)
                            {
                                onFailure();
                            }
                        });
    }

    public bool EquipItem(string itemId, out ItemInstance unequippedItem, bool saveDataFlag = true, bool rebuildAvatar = true)
    {
        // Returns whether CheckEquipItem accepted the id. When accepted, the item's slot gets its
        // id; unequippedItem receives the inventory item that held the slot before, or stays null
        // when the slot did not exist.
        unequippedItem = null;

        KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>? equippedItemData;
        // CheckEquipItem requires the id to be owned, a customisation item and of a valid slot
        // class; it also accepts an item that is already equipped.
        bool itemExists = CheckEquipItem(itemId, out equippedItemData);
        if (itemExists)
        {
            InventoryHelpers.InventoryItemClass currentInventoryClass = equippedItemData.Value.Key;
            ItemInstance equippedItem = equippedItemData.Value.Value;

            // Replace real data
            if (CharacterVisualDataInstance.CustomisationItemIds.ContainsKey(currentInventoryClass))
            {
                // remove old inventory type if need be
                string unequippedItemId = CharacterVisualDataInstance.CustomisationItemIds[currentInventoryClass];
                TORBENIADebug.LogFormat("PlayerDataManager.EquipItem - Replacing '{0}' with '{1}' for {2} slot", unequippedItemId, equippedItem.ItemId, currentInventoryClass);
                // GetInventoryItemById returns null when the old slot value matches no owned item,
                // so callers must handle a null unequippedItem.
                unequippedItem = GetInventoryItemById(unequippedItemId);    // Get the inventory item that we replace so we may unequip it if needed.
                CharacterVisualDataInstance.CustomisationItemIds[currentInventoryClass] = equippedItem.ItemId;
            }
            else
            {
                // First item ever placed in this slot class; the key is created rather than
                // replaced.
                CharacterVisualDataInstance.CustomisationItemIds.Add(currentInventoryClass, equippedItem.ItemId);
            }

            // Passing false lets callers change several slots and rebuild and broadcast once
            // themselves.
            if(rebuildAvatar)
            {
                PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
                PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();
            }

            // Assigned, not combined: calling with saveDataFlag false clears a save that an
            // earlier change had requested.
            _needsDataSave = saveDataFlag;

            if(OnItemEquipChange != null)
            {
                OnItemEquipChange();
            }
        }
        
        return itemExists;
    }

    public bool EquipItems(List<string> itemIds, out List<ItemInstance> unequippedItems, bool saveDataFlag = true)
    {
        // All-or-nothing: CheckEquipItems must accept every id before any slot changes; on refusal
        // unequippedItems stays null.
        unequippedItems = null;

        Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance> equippedItemsData;

        // The returned dictionary is keyed by slot class, so two ids of the same class make
        // Dictionary.Add throw ArgumentException; pass at most one item per slot.
        bool itemsExist = CheckEquipItems(itemIds, out equippedItemsData);

        if (itemsExist)
        {
            // Gets one entry per slot that already existed, in the dictionary's order; slots
            // created for the first time add nothing.
            unequippedItems = new List<ItemInstance>();   // Used to keep track of unequipped items if we replace them with news ones of the same class.
            foreach (KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance> pair in equippedItemsData)
            {
                InventoryHelpers.InventoryItemClass currentInventoryClass = pair.Key;
                ItemInstance equippedItem = pair.Value;

                // Replace real data
                if (CharacterVisualDataInstance.CustomisationItemIds.ContainsKey(currentInventoryClass))
                {
                    // remove old inventory type if need be
                    string unequippedItemId = CharacterVisualDataInstance.CustomisationItemIds[currentInventoryClass];
                    TORBENIADebug.LogFormat("PlayerDataManager.EquipItems - Replacing '{0}' with '{1}' for {2} slot", unequippedItemId, equippedItem.ItemId, currentInventoryClass);
                    unequippedItems.Add(GetInventoryItemById(unequippedItemId));    // Get the inventory item that we replace so we may unequip it if needed.
                    CharacterVisualDataInstance.CustomisationItemIds[currentInventoryClass] = equippedItem.ItemId;
                }
                else
                {
                    CharacterVisualDataInstance.CustomisationItemIds.Add(currentInventoryClass, equippedItem.ItemId);
                }
            }

            // Unlike EquipItem there is no option to skip the rebuild; the avatar is rebuilt and
            // broadcast once after all slots are set.
            PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
            PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();
            _needsDataSave = saveDataFlag;

            if (OnItemEquipChange != null)
            {
                OnItemEquipChange();
            }
        }
        
        return itemsExist;
    }

	public bool  UnequipItem(string itemId, bool saveDataFlag = true, bool rebuildAvatar = true)
	{
        // Returns whether CheckUnequipItem accepted the id. Accepted ids include owned items that
        // are not equipped; those change no slot but still lead to a rebuild, the save flag
        // assignment and the event.
        KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>? unequippedItemData;
        bool itemExists = CheckUnequipItem(itemId, out unequippedItemData);
        if (itemExists)
        {
            InventoryHelpers.InventoryItemClass unequippedItemInventoryClass = unequippedItemData.Value.Key;

            // Unequip item. One that is already unequipped leaves its slot, and whatever fills it
            // now, alone.
            if (EquippedCustomisationInventoryItems.Contains(unequippedItemData.Value.Value))
            {
                // The slot keeps its key with an empty value, so SaveUserCustomizationData still
                // writes it and the server sees the slot cleared.
                CharacterVisualDataInstance.CustomisationItemIds[unequippedItemInventoryClass] = string.Empty;
            }

            // Passing false skips the rebuild and broadcast so a caller can group several changes.
            if(rebuildAvatar)
            {
                PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
                PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();
            }
            
            _needsDataSave = saveDataFlag;

            if(OnItemEquipChange != null)
            {
                OnItemEquipChange();
            }
        }

        return itemExists;
    }

    public bool UnequipItems(List<string> itemIds, bool saveDataFlag = true)
    {
        Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance> unequippedItemsData;
        // All ids are checked before any slot is cleared; one refusal leaves every slot as it was
        // and returns false.
        bool itemsExist = CheckUnequipItems(itemIds, out unequippedItemsData);
        if (itemsExist)
        {
            foreach(KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance> keyValue in unequippedItemsData)
            {
                InventoryHelpers.InventoryItemClass unequippedItemInventoryClass = keyValue.Key;

                // Unequip item. One that is already unequipped leaves its slot, and whatever fills it
                // now, alone.
                if (EquippedCustomisationInventoryItems.Contains(keyValue.Value))
                {
                    CharacterVisualDataInstance.CustomisationItemIds[unequippedItemInventoryClass] = string.Empty;
                }
            }

            // A single rebuild and broadcast after all slots are processed.
            PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
            PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();

            _needsDataSave = saveDataFlag;
            
            if(OnItemEquipChange != null)
            {
                OnItemEquipChange();
            }
        }

        return itemsExist;
    }

    public void ChangeHairColor(string itemId)
    {
        // Ordinal, case-sensitive comparison, unlike the case-insensitive item matching used for
        // slots; an identical id returns before any rebuild or save flag.
        if (String.Compare(itemId, CharacterVisualDataInstance.HairColorItemId) == 0)
        {
            return;
        }
        
        CharacterVisualDataInstance.HairColorItemId = itemId;

        PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
        PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();
        // Raises the save flag, but SaveUserCustomizationData writes HairColorItemId only when
        // called with saveHair true.
        _needsDataSave = true;
    }

    public void  ChangeSkinColor(string itemId)
    {
        // Same early return as ChangeHairColor for an unchanged id.
        if(String.Compare(itemId, CharacterVisualDataInstance.SkinColorItemId) == 0)
        {
            return;
        }

        CharacterVisualDataInstance.SkinColorItemId = itemId;

        PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
        PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();
        // Raises the save flag; SaveUserCustomizationData writes SkinColorItemId only when called
        // with saveSkin true.
        _needsDataSave = true;
    }

    public void UseConsumableItem(string itemId, PlayFabClientAPI.ProcessApiCallback<ConsumeItemResult> onSuccess = null, ErrorCallback onError = null, int amount = 1)
    {
        // Stored in single fields, so only the latest caller's callbacks run when the consume
        // response arrives.
        _consumeItemOnSuccess = onSuccess;
        _consumeItemOnError = onError;
        
        // The itemId argument is sent as ItemInstanceId, so callers pass an instance id, not a
        // catalog id; OnConsumeItemSuccess finds the local item by that instance id.
        ConsumeItemRequest consumeRequest = new ConsumeItemRequest()
        {
            ItemInstanceId = itemId,
            ConsumeCount =amount
        };
        
        PlayFabClientAPI.ConsumeItem(consumeRequest, OnConsumeItemSuccess, OnConsumeItemError);
    }

    public void PurchaseItem(string itemId, string currency, int price, PlayFabClientAPI.ProcessApiCallback<PurchaseItemResult> onSuccess = null, ErrorCallback onError = null, string storeId = null)
    {
        // Stored in single fields; a second purchase started before the first response arrives
        // replaces these callbacks.
        _purchaseItemOnSuccess = onSuccess;
        _purchaseItemOnError = onError;
        
        // CatalogVersion comes from the content version setting, the same value GiveFirstItems and
        // the membership scripts send.
        PurchaseItemRequest purchaseRequest = new PurchaseItemRequest()
        {
            Price = price,
            ItemId = itemId,
            VirtualCurrency = currency,
            StoreId = storeId,
            CatalogVersion = GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE
        };

        PlayFabClientAPI.PurchaseItem(purchaseRequest, OnPurchaseItemSuccess, OnPurchaseItemError);
        TORBENIADebug.Log("[PuchaseFlow:c] PlayerDataManager.PurchaseItem" );
    }

    public void GetUserInventory()
    {
        GetUserInventoryRequest request = new GetUserInventoryRequest();
        // OnGetUserInventorySuccess replaces AllInventoryItems and both balances and raises
        // OnInventoryChanged; a failure is only logged.
        PlayFabClientAPI.GetUserInventory(request, OnGetUserInventorySuccess, OnGetUserInventoryError);
    }

    public bool HasSparePart()
    {
        foreach (ItemInstance item in ConsumableInventoryItems)
        {
            // Exact, case-sensitive match on this catalog id; the first instance with
            // RemainingUses above zero makes the result true.
            if (item.ItemId == "Consumable_TillyPart")
            {
                if (item.RemainingUses.HasValue && item.RemainingUses > 0)
                {
                    TORBENIADebug.Log (string.Format ("Yes I have {0} spare part/s.", item.RemainingUses));
                    return true;
                }
            }
        }

        return false;
    }

    public void HasMembershipActive() 
	{
		TORBENIADebug.Log ("[PDM:r] PDM.HasMembershipActive");
		// Sends no parameters; OnHasMembershipActiveSuccess compares the server's answer with the
		// store subscription state and may chain further requests.
		RunCloudScript (CloudScriptRequestType.CheckIfMemberStatusChanged, null, OnHasMembershipActiveSuccess, OnHasMembershipActiveError);
    }

    public void CheckIfNeedAdditionalTime()
    {
        TORBENIADebug.Log ("[PDM:r] PDM.CheckIfNeedAdditionalTime");
        List<object> purchaseInfo = new List<object> ();

        // Example: two store subscriptions give a four-entry list, product id lower-cased then
        // order id for each. With none, nothing is sent.
        List<KeyValuePair<string, string>> currentSubscriptionPurchases = IAPManager.Instance.GetCurrentSubscriptionOrderIdByProductId();
        if (null != currentSubscriptionPurchases && currentSubscriptionPurchases.Count > 0) {
            for (int i = 0; i < currentSubscriptionPurchases.Count; i++) {
                purchaseInfo.Add (currentSubscriptionPurchases[i].Key.ToLower());
                purchaseInfo.Add (currentSubscriptionPurchases[i].Value);
            }

            TORBENIADebug.LogFormat ("[PDM:r] PDM.AddMembershipTime - PurchaseMembership : {0}", currentSubscriptionPurchases.Count);
            // Sends the flattened list through HandleMembershipPurchase; the result reaches
            // IAPManager's CustomPurchaseCallback.
            PurchaseMembership (purchaseInfo);
        }
    }

    public void CancelMembership()
    {
        TORBENIADebug.Log ("[PDM:r] PDM.CancelMembership");
        // OnCancelMembershipSuccess clears the member flag only when the server confirms.
        RunCloudScript (CloudScriptRequestType.CancelSubscription, null, OnCancelMembershipSuccess, OnCancelMembershipFail);
    }

    public void PurchaseMembership(List<object> purchaseInfo)
    {
        StringBuilder stringMessage = new StringBuilder ();

        // Builds a log line with each entry's text followed by a comma; the request itself does
        // not use it.
        purchaseInfo.ForEach (delegate(object purchase) {
            stringMessage.AppendFormat (" {0},", purchase.ToString ());
        });
        TORBENIADebug.LogFormat("[PDM:r] PDM.PurchaseMembership {0}", stringMessage.ToString ());

        // Two parameters: content version first, then the purchase list as one nested element.
        List<object> parameters = new List<object>
            {
            GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE,
            purchaseInfo
            };
        
        RunCloudScript (CloudScriptRequestType.HandleMembershipPurchase, parameters, OnPurchaseMembershipSuccess, OnPurchaseMembershipFail);
    }


	public void CheckIfMonthlyCoinsNeeded() 
	{
		TORBENIADebug.Log("[PDM:r] PDM.CheckIfMonthlyCoinsNeeded" );
		// Sends the content version; a true result makes OnMonthlyCoinsNeededSuccess reload
		// balances.
		List<object> parameters = new List<object> ()
		{
			GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE
		};
		
		RunCloudScript (CloudScriptRequestType.CheckIfMonthlyCoinsNeeded, parameters, OnMonthlyCoinsNeededSuccess, OnMonthlyCoinsNeededFail);
	}

    public void SaveUserCustomizationData(bool saveImage = true, bool saveHair = false, bool saveSkin = false, bool saveGender = false)
    {
        // Writes nothing unless a change set the save flag; the flag is cleared as soon as the
        // request is sent, before any response, so a failed upload does not raise it again.
        if (_needsDataSave)
        {
            UpdateUserDataRequest updateRequest = new UpdateUserDataRequest();
            updateRequest.Data = new Dictionary<string, string>();

            // Colours and gender are opt-in by argument, while slot entries below are written on
            // each save.
            if (saveHair)
            {
                updateRequest.Data.Add("HairColorItemId", CharacterVisualDataInstance.HairColorItemId);
            }

            if (saveSkin)
            {
                updateRequest.Data.Add("SkinColorItemId", CharacterVisualDataInstance.SkinColorItemId);
            }

            if (saveGender)
            {
                updateRequest.Data.Add("Gender", CharacterVisualDataInstance.characterGender.ToString());
            }

            // Each slot class becomes a user data key holding its item id, including empty strings
            // for cleared slots.
            foreach(KeyValuePair<InventoryHelpers.InventoryItemClass, string> item in CharacterVisualDataInstance.CustomisationItemIds)
            {
                updateRequest.Data.Add(item.Key.ToString(), item.Value);
            }

            // The image is added only when asked for and when ShouldUpdateAvatarImage reports the
            // two-minute cooldown has passed.
            if (saveImage && ShouldUpdateAvatarImage)
            {
                TORBENIADebug.Log("PlayerDataManager.SaveUserCustomizationData - Updating avatar image");
                updateRequest.Data.Add(AVATAR_IMAGE_KEY, _avatarImagePNGBase64String);
                // Saves the send time in UTC ticks as text, before the server responds, so the
                // cooldown starts even if the upload fails.
                PlayerPrefs.SetString(AVATAR_IMAGE_LAST_SAVE_KEY, DateTime.UtcNow.Ticks.ToString());
            }
            
            // One UpdateUserData call carries all chosen keys; responses are only logged.
            PlayFabClientAPI.UpdateUserData(updateRequest, OnUpdateUserDataSuccess, OnUpdateUserDataError);

            _needsDataSave = false;
        }
        else
        {
            TORBENIADebug.Log("PlayerDataManager.SaveUserCustomizationDataOnServer - Not updating data since there are no updates");
        }
    }

    #region LanyardConfiguration
    public bool EquipLanyardConfiguration(Dictionary<InventoryHelpers.InventoryItemClass, string> toEquip)
    {
        // Create a copy of the currently equipped customization items
        Dictionary<InventoryHelpers.InventoryItemClass, string> currentEquipped = new Dictionary<InventoryHelpers.InventoryItemClass, string>();
        // We are looking to remove equipped items that belong to slots which will not be set
        // using the configuration. Currently we calculated that by checking if a equipped slot
        // exists in the toEquip slots.
        foreach (KeyValuePair<InventoryHelpers.InventoryItemClass, string> kvp in CharacterVisualDataInstance.CustomisationItemIds)
        {
            // Example: slots {Hat: A, Shirt: B} and a configuration {Shirt: C} give unequip [A]
            // and equip [C]; the Shirt slot is left to the equip step. Empty slots are ignored.
            if (!string.IsNullOrEmpty(kvp.Value) && !toEquip.ContainsKey(kvp.Key))
            {
                currentEquipped.Add(kvp.Key, kvp.Value);
            }
        }

        // We just need the values, as we are finding item from the Inventory
        List<string> itemIdsToUnequip = new List<string>(currentEquipped.Values);
        List<string> itemIdsToEquip = new List<string>(toEquip.Values);

        // if all checks out, lets setup our ids to key value pair
        Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance> unequippedItemsData;
        Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance> equippedItemData;

        // equip the toEquip items and unequip the currently other slots, therefore having a set similar to the recorded configuration
        bool success = CheckUnequipItems(itemIdsToUnequip, out unequippedItemsData);
        success &= CheckEquipItems(itemIdsToEquip, out equippedItemData);
        // Both dictionaries are non-null inside this branch because each check returns null only
        // with false.
        if (success)
        {
            // if we are successful we can unequip the unused items
            foreach (KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance> pair in unequippedItemsData)
            {
                // Slots outside the configuration are cleared to empty strings, keeping their
                // keys.
                InventoryHelpers.InventoryItemClass unequippedItemInventoryClass = pair.Key;

                // Unequip item
                CharacterVisualDataInstance.CustomisationItemIds[unequippedItemInventoryClass] = string.Empty;
            }

            // Set only by the equip loop; it gates the network broadcast and becomes the save
            // flag.
            bool itemHasBeenUpdated = false;
            // and equip the other ones
            foreach (KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance> pair in equippedItemData)
            {
                InventoryHelpers.InventoryItemClass currentInventoryClass = pair.Key;
                ItemInstance equippedItem = pair.Value;

                // Replace real data
                if (CharacterVisualDataInstance.CustomisationItemIds.ContainsKey(currentInventoryClass))
                {
                    // Case-insensitive, so a configured id differing only in case from the current
                    // one is not counted as a change.
                    if (string.Compare(CharacterVisualDataInstance.CustomisationItemIds[currentInventoryClass], equippedItem.ItemId, true) != 0)
                    {
                        CharacterVisualDataInstance.CustomisationItemIds[currentInventoryClass] = equippedItem.ItemId;
                        itemHasBeenUpdated = true;
                    }
                }
                else
                {
                    CharacterVisualDataInstance.CustomisationItemIds.Add(currentInventoryClass, equippedItem.ItemId);
                    itemHasBeenUpdated = true;
                }
            }

            // The local avatar is rebuilt even when nothing changed; only the broadcast depends on
            // itemHasBeenUpdated.
            PlayerAPI.Instance.CharacterBuilder.LoadDataToRebuildCharacter(CharacterVisualDataInstance);
            if (itemHasBeenUpdated)
            {
                // only send network updates if there is actual differences in items. This fixes a bug where while 
                // applying a configuration we were sending twice an update causing problem
                PlayerAPI.Instance.SharedNetworkData.SendCustomizationUpdateToProxies();
            }

            // Assigned, so a configuration with no equip changes clears a save flag raised
            // earlier.
            _needsDataSave = itemHasBeenUpdated;

            if (OnItemEquipChange != null)
            {
                OnItemEquipChange();
            }
        }

        return success;
    }

    /// <summary>
    /// Will create the default configuration tabs that can later be edited by player
    /// </summary>
    public void InitialiseLanyardConfigurations()
    {
        // Delegates to LanyardConfigurationContainer, created in Awake.
        _lanyardConfigurationContainer.InitialiseConfigurations();
    }

    /// <summary>
    /// Finalizes the data of the lanyard configuration container to be save to PlayerData, and be ready for use later
    /// </summary>
    public void FinaliseLanyardConfigurations()
    {
        // Delegates to the container; what it stores is decided there.
        _lanyardConfigurationContainer.FinaliseConfigurations();
    }

    // easy way to modify current lanyard configuration
    public LanyardConfigurationTabName CurrentLanyardConfigurationName
    {
        // Switching the tab changes which configuration CurrentLanyardConfiguration returns.
        get { return _lanyardConfigurationContainer.CurrentTabName; }
        set { _lanyardConfigurationContainer.CurrentTabName = value; }
    }
    
    /// <summary>
    /// Returns the current lanyard configuration that has been selected
    /// by the user
    /// </summary>
    public LanyardConfiguration CurrentLanyardConfiguration
    {
        get { return _lanyardConfigurationContainer.CurrentConfiguration; }
    }

    /// <summary>
    /// Will copy all equipped items into the currentlanyard configuration items
    /// </summary>
    public void SynchCurrentConfigurationToCustomisationItems()
    {
        // Applies the selected configuration's slot map through EquipLanyardConfiguration,
        // including its all-or-nothing checks; the boolean result is discarded.
        EquipLanyardConfiguration(_lanyardConfigurationContainer.CurrentConfiguration.Items);
    }

    /// <summary>
    /// Copies all equipped items and copies them in the currently selected lanyard configuration
    /// </summary>
    public void SynchCustomisationItemsToCurrentConfiguration()
    {
        // Copies only non-empty slots, so cleared slots are absent from the saved configuration
        // and become unequip candidates when it is applied later.
        Dictionary<InventoryHelpers.InventoryItemClass, string> itemsToEquip = new Dictionary<InventoryHelpers.InventoryItemClass, string>();
        foreach(KeyValuePair<InventoryHelpers.InventoryItemClass, string> kvp in CharacterVisualDataInstance.CustomisationItemIds)
        {
            if (!string.IsNullOrEmpty(kvp.Value) )
            {
                itemsToEquip.Add(kvp.Key, kvp.Value);
            }
        }

        // Replaces the configuration's map with a new dictionary rather than editing the old one.
        _lanyardConfigurationContainer.CurrentConfiguration.Items = itemsToEquip;
    }
    #endregion

    #region Minor
    /// <summary>
    /// Adds the parent reminder data to player prefs.
    /// We do not send reminders using PlayFab, we do not get the account craetion date information
    /// This could be edited by user if it was sent back
    /// </summary>
    public Dictionary<long, bool> AddParentReminderDataToPlayerPrefs()
    {
        // Starts every configured reminder as not sent; duplicate spans in the settings would make
        // Add throw.
        Dictionary<long, bool> reminderDatas = new Dictionary<long, bool>();
        foreach (long reminderTicks in _reminderTimespansTicks)
        {
            reminderDatas.Add(reminderTicks, false);
        }

        // The map is serialized to JSON and stored under the device-wide key, overwriting any
        // earlier reminder state.
        string reminderDatasJsonString = JsonConvert.SerializeObject(reminderDatas);
        TORBENIADebug.LogFormat("PlayerDataManager.AddParentReminderDataToPlayerPrefs 'ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY'- Adding {0} to player prefs", reminderDatasJsonString);
        PlayerPrefs.SetString(ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY, reminderDatasJsonString);

        // Returns the same map it stored so GetParentReminderDataFromPlayerPrefs can hand it back
        // on first use.
        return reminderDatas;
    }

    public Dictionary<long, bool> GetParentReminderDataFromPlayerPrefs()
    {
        // On a device with no stored map a fresh all-unsent map is written and returned.
        if (!PlayerPrefs.HasKey(ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY))
        {
            TORBENIADebug.LogWarningFormat("PlayerDataManager.GetParentReminderDataFromPlayerPrefs - Could not find 'ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY' key in player prefs!");
            return AddParentReminderDataToPlayerPrefs();
        }

        string reminderDatasJsonString = PlayerPrefs.GetString(ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY);
        TORBENIADebug.LogFormat("PlayerDataManager.GetParentReminderDataFromPlayerPrefs - Getting 'ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY':{0} from player prefs", reminderDatasJsonString);
        // Returns the stored map; changes to it only reach PlayerPrefs through
        // UpdateParentReminderDataToPlayerPrefs.
        return JsonConvert.DeserializeObject<Dictionary<long, bool>>(reminderDatasJsonString);
    }

    public void UpdateParentReminderDataToPlayerPrefs()
    {
        // Writes AccountStatusData's current map back; InitiateParentReminder calls this after
        // marking reminders sent.
        string reminderDatasJsonString = JsonConvert.SerializeObject(AccountStatusData.ParentReminderData);
        TORBENIADebug.LogFormat("PlayerDataManager.UpdateParentReminderDataToPlayerPrefs - Updating 'ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY':{0} to player prefs", reminderDatasJsonString);
        PlayerPrefs.SetString(ACCOUNT_STATUS_PARENT_EMAIL_DATA_PLAYERPREFS_KEY, reminderDatasJsonString);
    }

    public TimeSpan TimeElapsedSinceAccountCreation
    {
        // CreationDate is copied from PlayFab's title creation time by ObtainAccountStatusData.
        get { return DateTime.UtcNow - AccountStatusData.CreationDate; }
    }

    public TimeSpan PlayerApprovalMaxTimespan
    {
        get 
        {
            // Example with reminders at 3 and 10 days and a 5-day time-up span: the last entry 10
            // days plus 5 days gives a 15-day maximum.
            long playerApprovalLongestTimespanTicks = _reminderTimespansTicks[_reminderTimespansTicks.Count - 1] + _timeUpTimespanTicks;
            return new TimeSpan(playerApprovalLongestTimespanTicks); 
        }
    }

    public bool IsTimeUp
    {
        get 
        {
            // Approved accounts, including approved-with-profanity, are never timed out here.
            if (AccountStatusData.ApprovalStatus != ApprovalStatus.Unapproved)
            {
                return false;
            }

            // With the 15-day example, an unapproved account created 15 or more days ago is timed
            // out.
            return TimeElapsedSinceAccountCreation >= PlayerApprovalMaxTimespan;
        }
    }

    public TimeSpan  PlayerApprovalTimeLeft
    {
        // Goes negative once the deadline has passed; with the 15-day example, an account created
        // 16 days ago gives minus one day.
        get { return PlayerApprovalMaxTimespan - TimeElapsedSinceAccountCreation; }
    }

    public void ConfirmUser(string username, string parentEmail, Action onSuccess, Action onFailure)
    {
        // Chain: ParentViewManager initial request, reminder map written, name registered, display
        // name set, first items granted, profile reloaded, then onSuccess. A failure at any step
        // calls onFailure and leaves earlier steps done.
        ParentViewManager.Instance.GenerateInitialRequest(GameSettings.PARENTVIEW_MANAGER_ROOT_URL,
                                                          GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                                                          parentEmail,
                                                          PlayFabId,
                                                          username,
                                                          delegate (GenerateInitialRequestResult result)
        {
            if (result.IsSuccessful)
            {
                // Reminder state is written as soon as the parent request succeeds, before the
                // name is registered.
                AddParentReminderDataToPlayerPrefs();
                // AddUsernameToServer calls its success action only after
                // UpdateUserTitleDisplayName has confirmed the name.
                AddUsernameToServer(username,
                                    delegate()
                                    {
                                        // GiveFirstItems calls onSuccess only after
                                        // ExtractAllPlayerData has reloaded the profile.
                                        GiveFirstItems( parentEmail,
                                                        onSuccess,
                                                        delegate()
                                                        {
                                                            TORBENIADebug.LogError("PlayerDataManager.ConfirmUser - Failed while giving user first items.");
                                                            if (onFailure != null)
                                                            {
                                                                onFailure();
                                                            }
                                                        });
                                                        
                                    },
                                    delegate()
                                    {
                                        TORBENIADebug.LogError("PlayerDataManager.ConfirmUser - Error adding name to server.");
                                        if (onFailure != null)
                                        {
                                            onFailure();
                                        }
                                    });
            }
            else
            {
                TORBENIADebug.LogError("PlayerDataManager.ConfirmUser - Parent view generate initial request has failed.");
                if (onFailure != null)
                {
                    onFailure();
                }
            }
        });    
    }

    public void RenameUser(string newName, Action onSuccess, Action onFailure)
    {
        // ParentViewManager is told first; the name is changed on the server only if that request
        // succeeds.
        ParentViewManager.Instance.NewUsernameReminderRequest(GameSettings.PARENTVIEW_MANAGER_ROOT_URL,
                                                              GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                                                              PlayFabId,
                                                              delegate(ParentViewRequestResult result)
        {
            if (result.IsSuccessful)
            {
                // UpdateUsernameOnServer uses the current DisplayName as the old name, so this
                // must run before DisplayName changes.
                UpdateUsernameOnServer(newName, onSuccess, onFailure);
            }
            else
            {
                TORBENIADebug.LogError("PlayerDataManager.RenameUser - Parent view new username request has failed.");
                if (onFailure != null)
                {
                    onFailure();
                }
            }
        });    
    }

    public void DeleteUserAfterTimeUp(Action onSuccess, Action onFailure)
    {
        // Deletion runs in two stages, ParentViewManager first, then the cloud script; a failure
        // at either stage reaches onFailure.
        ParentViewManager.Instance.DeleteUserRequest(   GameSettings.PARENTVIEW_MANAGER_ROOT_URL,
                                                        GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                                                        PlayFabId,
                                                        delegate(ParentViewRequestResult result)
        {
            if (result.IsSuccessful)
            {
                // Delete all player prefs thus our merge id, anything that was in cache to ask the user to merge account or check ParentEmails
                // this allows this account to be a totally new one if parents ask to get their account data deleted
                PlayerPrefs.DeleteAll();
                // Runs after PlayerPrefs were cleared, so a failed server deletion still leaves
                // local reminder and avatar data gone.
                DeleteUser(delegate ()
                {
                    if (onSuccess != null)
                    {
                        onSuccess();
                    }
                }, delegate ()
                {
                    TORBENIADebug.LogError("PlayerDataManager.DeleteUserAfterTimeUp - Deletion of user has failed!");
                    if (onFailure != null)
                    {
                        onFailure();
                    }
                });
            }
            else
            {
                TORBENIADebug.LogError("PlayerDataManager.DeleteUserAfterTimeUp - Sending of delete user request has failed!");
                if (onFailure != null)
                {
                    onFailure();
                }
            }
        });
    }

    public void ParentReminder()
    {
        Dictionary<long, long> triggeredInfos;
        // Sends at most one ParentViewManager request per call, covering every reminder that is
        // due and not yet sent.
        if(NeedsToSendParentReminder(out triggeredInfos))
        {
            InitiateParentReminder(triggeredInfos);
        }
    }

    public bool PlayerRequiresNameChange
    {
        get
        {
            // Needs AccountStatusData loaded.
            return AccountStatusData.ApprovalStatus == ApprovalStatus.ApprovedWithProfanity;
        }
    }

    public void GetAllUsernames(Action onGetAllUsernames)
    {
        // Passes an empty parameter list rather than null, so Params is an empty array.
        RunCloudScript( CloudScriptRequestType.GetAllUsernames,
                        new List<object>(),
                        (RunCloudScriptResult result) =>
                        {
                            TORBENIADebug.LogFormat("PlayerDataManager.GetAllUsernames - Getting all currently used names from {0}", result.ResultsEncoded);
                            // ResultsEncoded is parsed as a JSON string array; a missing or
                            // different shape throws inside the callback.
                            string[] dbUsernames = JsonConvert.DeserializeObject<string[]>(result.ResultsEncoded);
                            // A new list replaces UsedUpNames on each success, dropping names
                            // added locally before.
                            UsedUpNames                = new List<string>(dbUsernames.Length);
                            foreach(string str in dbUsernames)
                            {
                                // Lower-cased so lookups and the Remove in UpdateUsernameOnServer
                                // can work without regard to case.
                                UsedUpNames.Add(str.ToLower());
                            }

                            if(onGetAllUsernames != null) { onGetAllUsernames(); }
                        },
                        (PlayFabError error) =>
                        {
                            // On failure only the error is logged; onGetAllUsernames is not called
                            // and UsedUpNames is unchanged.
                            OnGetAllNamesFailCallback(error);
                        });
    }

    public void UpdateParentEmail(string newEmail, Action OnSuccess, Action onFailure)
    {
        // If Email are the same, just return as if we were successful, we already have the email linked to that account on our own server
        bool emailsAreEqual = (String.Compare(ParentEmail, newEmail, true) == 0);
        // Case-insensitive: an email differing only in case counts as unchanged and succeeds
        // without any request.
        if (emailsAreEqual)
        {
            if (OnSuccess != null)
            {
                OnSuccess();
            }
        }
        else
        {
            // Two stages: ParentViewManager first, then PlayFab user data; the local ParentEmail
            // changes only after both succeed.
            ParentViewManager.Instance.UpdateParentEmailRequest(    GameSettings.PARENTVIEW_MANAGER_ROOT_URL,
                                                                    GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                                                                    PlayFabId,
                                                                    newEmail,
                                                                    delegate(ParentViewRequestResult result)
            {
                if (result.IsSuccessful)
                {
                    // Now we need to save that email the DataPlayerDB
                    UpdateUserDataRequest updateRequest = new UpdateUserDataRequest()
                    {
                        Data = new Dictionary<string, string>()  {
                            { "ParentEmail", newEmail }
                        }
                    };

                    // Writes only the ParentEmail key, leaving other user data untouched.
                    PlayFabClientAPI.UpdateUserData(updateRequest,
                        (updateUserDataResult) =>
                        {
                            // The property is updated in the success callback, so a failed write
                            // keeps the old email locally.
                            ParentEmail = newEmail;
                            TORBENIADebug.LogFormat("PlayerDataManager.UpdateParentEmail - Parent email updated successfully to: {0}", ParentEmail);

                            if (OnSuccess != null)
                            {
                                OnSuccess();
                            }
                        },
                        (updateUserDataError) =>
                        {
                            TORBENIADebug.LogErrorFormat("PlayerDataManager.UpdateParentEmail - Failed updating parent email: {0}", updateUserDataError.ErrorMessage);
                            if (onFailure != null)
                            {
                                onFailure();
                            }
                        });
                }
                else
                {
                    TORBENIADebug.LogErrorFormat("PlayerDataManager.UpdateParentEmail - Parent view update parent email request has failed.");

                    if (onFailure != null)
                    {
                        onFailure();
                    }
                }
            });
        }
    }
    #endregion
    #endregion


    #region Avatar image
    public string  AvatarImage
    {
        // Holds a PNG image as Base64 text, loaded from user data at login or set by the game, and
        // sent by SaveUserCustomizationData.
        get { return _avatarImagePNGBase64String;  }
        set
        {
            // Raises the save flag only when no image was held before; replacing an existing image
            // relies on another change to raise it.
            if (String.IsNullOrEmpty(_avatarImagePNGBase64String))
            {
                _needsDataSave = true;
            }
            _avatarImagePNGBase64String = value;
        }
    }
    #endregion

    #region Virtual Currency Helpers
    public void GetVirtualCurrency(PlayFabClientAPI.ProcessApiCallback<GetUserCombinedInfoResult> onSuccess, ErrorCallback onError)
    {
        // Stored callbacks are replaced on each call; CheckIfMonthlyCoinsNeeded's path passes
        // nulls, clearing any that were pending.
        _getVirtualCurrencyOnSuccess = onSuccess;
        _getVirtualCurrencyOnError = onError;

        // Only currencies are asked for; the success handler reads nothing else.
        GetUserCombinedInfoRequest request = new GetUserCombinedInfoRequest()
        {
            GetAccountInfo = false,
            GetInventory = false,
            GetReadOnlyData = false,
            GetUserData = false,
            GetVirtualCurrency = true
        };

        // On success both balances are overwritten with server values, then the stored callback
        // and OnGetUserDataObtained run.
        PlayFabClientAPI.GetUserCombinedInfo(request, OnGetVirtualCurrencySuccess, OnGetVirtualCurrencyError);
    }

    public void BatchToGrantCoinsAndAP(int coins, int ap)
    {
        // The display changes at once, while the server amount waits in the batch. Example: Coins
        // 100 and two batches of 10 give Coins 120 and a coin batch of 20.
        Coins += coins;
        AirportPoints += ap;
        _coinsBatchToGrant += coins;
        _apBatchToGrant += ap;
    }

    public void GrantBatchedCoinsAndAP()
    {
        if (HasBatchedRewardToGrant)
        {
            // Subtracts the batch so GrantCoinsAndAPs can add it back: with the example, 120 drops
            // to 100 and returns to 120, and one cloud script call carries 20.
            Coins -= _coinsBatchToGrant;
            AirportPoints -= _apBatchToGrant;
            GrantCoinsAndAPs(_coinsBatchToGrant, _apBatchToGrant);
            // Counters reset right after the request is sent, regardless of its outcome.
            _coinsBatchToGrant = 0;
            _apBatchToGrant = 0;
        }
    }

    public void GrantCoinsAndAPs(int coinsQuantity, int airportPointsQuantity)
    {
        // A call with both amounts zero sends nothing and records no analytics.
        if (coinsQuantity == 0 && airportPointsQuantity == 0)
        {
            TORBENIADebug.LogFormat("Not granting coins or ap since values are, Coins {0} - AP: {1}.", coinsQuantity, airportPointsQuantity);
            return;
        }
        TORBENIADebug.LogFormat("Granting coins and APs. Coins: {0} - AP: {1}.", coinsQuantity, airportPointsQuantity);

        // Local balances rise before the server answers; ParseGrantCurrencyResult later replaces
        // them with the values the server returns.
        Coins += coinsQuantity;
        AirportPoints += airportPointsQuantity;

        List<object> parameters = new List<object>();
        parameters.Add(coinsQuantity);
        parameters.Add(airportPointsQuantity);

        // Parameters are coins then airport points. The analytics event that follows is sent
        // straight away, without waiting for the grant to succeed.
        RunCloudScript (CloudScriptRequestType.GrantCurrency, parameters, GrantCurrencySuccessCallback, GrantCurrencyErrorCallback);

        // Send analytics that we earned coins
        AnalyticsManager.Instance.SendCustomEvent(AnalyticsConstants.EarnedVc, new Dictionary<string,object>()
            {
                {AnalyticsConstants.EarnedCoins, coinsQuantity},
                {AnalyticsConstants.EarnedAPs, airportPointsQuantity},
            });
    }

    #endregion    

    #region Goodie Bag Helpers
    public void NeedsGoodieBag(Action callback)
    {
        TORBENIADebug.Log("[PDM:r] PDM.CheckIfMonthlyCoinsNeeded");
        // Assigning replaces every earlier subscriber, so only this callback runs when the check
        // finishes.
        OnGoodieBagFinishedCallback = callback;

        // The success handler stores the rounded-up remaining count and schedules a notification
        // when it is above zero.
        RunCloudScript (CloudScriptRequestType.GetRemainingGoodieBagDays, null, OnGoodieBagNeededSuccess, OnGoodieBagNeededFail);   
    }

    public void GrantGoodieBag(PlayFabClientAPI.ProcessApiCallback<RunCloudScriptResult> OnSuccessCallback, ErrorCallback OnFailCallback)
    {
        TORBENIADebug.Log("[PDM:r] PDM.GrantGoodieBag");
        
        // recalculate how many days this goody bag should give
        _goodieBagDurationLeft = 6;
        // Sends the content version; the caller's callbacks receive the server result directly.
        List<object> parameters = new List<object> ()
		{
			GameSettings.VERSION_MANAGER_CONTENT_VERSION_TYPE
		};
        
        // The notification is scheduled right after the request goes out, without waiting for the
        // response, with a delay of the stored duration times the timer's seconds.
        RunCloudScript (CloudScriptRequestType.GiveGoodieBag, parameters, OnSuccessCallback, OnFailCallback);

        // send notifications
        TORBENIASingleton<LocalNotificationManager>.Instance.SetNotification(GOODIEBAG_NOTIFICATION_KEY,
                                                                        _goodieBagDurationLeft * GameSettings.LOCALNOTIFICATION_GOODIEBACKTIMER_TIMESPAN.TotalSeconds,
                                                                        LocalisationManager.Instance.GetTermTranslation(GOODIEBAG_NOTIFICATION_TITLE),
                                                                        LocalisationManager.Instance.GetTermTranslation(GOODIEBAG_NOTIFICATION_SUBTITLE),
                                                                        LocalisationManager.Instance.GetTermTranslation(GOODIEBAG_NOTIFICATION_TICKER));
    }
    #endregion

    /////////////////////////////////////////////////////////////////////////
    ///////////////////////// PRIVATE METHODS ///////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    #region CloudScript
    private void PerformCloudScriptRequest(CloudScriptRequestType request, List<object> parameters, PlayFabClientAPI.ProcessApiCallback<RunCloudScriptResult> onSuccess, ErrorCallback onError)
    {
        RunCloudScriptRequest runCloudScriptRequest = new RunCloudScriptRequest()
        {
            ActionId = request.ToString(),
            Params = parameters == null ? null : parameters.ToArray(),
        };
        PlayFabClientAPI.RunCloudScript(runCloudScriptRequest, onSuccess, onError);  
    }

    private void QueueCloudScriptRequest(CloudScriptRequestType request, List<object> parameters, PlayFabClientAPI.ProcessApiCallback<RunCloudScriptResult> onSuccess, ErrorCallback onError)
    {
        // Keeps the call exactly as given so the flush can replay it unchanged.
        PlayerDataCloudScriptRequest data = new PlayerDataCloudScriptRequest() {
            type = request,
            parameters = parameters,
            onSuccess = onSuccess,
            onError = onError
        };
        _delayedCloudScriptRequests.Add(data);
    }

    private void PerformDelayedCloudScriptRequests()
    {
        // Replays in the order queued; the flags were set before this runs, so a callback that
        // calls RunCloudScript sends directly instead of adding to the list being iterated.
        foreach(PlayerDataCloudScriptRequest data in _delayedCloudScriptRequests)
        {
            PerformCloudScriptRequest(data.type, data.parameters, data.onSuccess, data.onError);
        }
        // Cleared after the loop so no request is sent twice.
        _delayedCloudScriptRequests.Clear();
    }

    private void PerformGetCloudScriptUrlRequest()
    {
        // Marks the fetch in progress so later RunCloudScript calls queue instead of starting
        // another fetch.
        _cloudScriptUrlObtained = false;
        _cloudScriptUrlIsBeingObtained = true;

        GetCloudScriptUrlRequest request = new GetCloudScriptUrlRequest()
        {
            Version = 1,
            Testing = GameSettings.PLAYERDATA_MANAGER_CLOUDSCRIPT_TESTING
        };

        // Queued requests go out only through the success handler.
        PlayFabClientAPI.GetCloudScriptUrl(request, OnGetCloudScriptUrlSuccess, OnGetCloudScriptUrlError);
    }
    
    private void OnGetCloudScriptUrlSuccess(GetCloudScriptUrlResult result)
    {
        // Flags change before the flush so requests made during it go out directly.
        _cloudScriptUrlObtained = true;
        _cloudScriptUrlIsBeingObtained = false;
        PerformDelayedCloudScriptRequests();
    }

    private void OnGetCloudScriptUrlError(PlayFabError error)
    {
        TORBENIADebug.LogError("Error obtaining cloud script url");
        // After a failure both flags are false but the queue is kept; the next RunCloudScript call
        // starts another fetch, and its success sends the old queued requests too.
        _cloudScriptUrlObtained = false;
        _cloudScriptUrlIsBeingObtained = false;
    }
    #endregion

    #region Inventory Callbacks
    private void OnUpdateUserDataSuccess(UpdateUserDataResult result)
    {
        TORBENIADebug.Log("Updated user data success: " + result);
    }

    private void OnUpdateUserDataError(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("PlayerDataManager.OnUpdateUserDataError - {0} {1}", error.Error, error.ErrorMessage);
    }

    private void OnGetVirtualCurrencySuccess(GetUserCombinedInfoResult result)
    {
        // The dictionary indexer throws KeyNotFoundException if the result lacks either currency
        // code.
        AirportPoints = result.VirtualCurrency[CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.AirportPoints)];
        Coins = result.VirtualCurrency[CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.Coins)];

        // The caller's callback runs after both balances are stored, so it sees the new values.
        if (_getVirtualCurrencyOnSuccess != null)
        {
            _getVirtualCurrencyOnSuccess(result);
        }

        if (OnGetUserDataObtained != null)
        {
            OnGetUserDataObtained();
        }
    }

    private void OnGetVirtualCurrencyError(PlayFabError error)
    {
        TORBENIADebug.LogError("Error obtaining user currency");
        if (_getVirtualCurrencyOnError != null)
        {
            _getVirtualCurrencyOnError(error);
        }
    }

    private void OnConsumeItemSuccess(ConsumeItemResult result)
    {
        // The caller's callback runs before the local RemainingUses is updated, so it still sees
        // the old count in AllInventoryItems.
        if (_consumeItemOnSuccess != null)
        {
            _consumeItemOnSuccess(result);
        }

        // Matches by instance id, the same id sent in the request; Find returns null when no local
        // item has it.
        ItemInstance consumedItem = AllInventoryItems.Find (p => p.ItemInstanceId == result.ItemInstanceId);
        consumedItem.RemainingUses = result.RemainingUses;
    }

    private void OnConsumeItemError(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("PlayerDataManager.OnConsumeItemError - Error consuming item {0}", error.ErrorMessage);
        if (_consumeItemOnError != null)
        {
            _consumeItemOnError(error);
        }
    }

    private void OnPurchaseItemSuccess(PurchaseItemResult result)
    {
        TORBENIADebug.Log("[PuchaseFlow:c] PlayerDataManager.OnPurchaseItemSuccess" );
        // Example: Coins 200 and items priced 50 and 20 leave Coins at 130 right away; the
        // inventory refresh then sets both balances from the server.
        for (int i = 0; i < result.Items.Count; i++)
        {
            Coins -= (int)result.Items [i].UnitPrice;
        }
        
        // The refresh starts before the caller's callback, but its response arrives later, so the
        // callback sees the pre-refresh inventory.
        GetUserInventory();
        if (_purchaseItemOnSuccess != null)
        {
            _purchaseItemOnSuccess(result);
        }
    }

    private void OnPurchaseItemError(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("PlayerDataManager.OnPurchaseItemError - Error purchasing item {0}", error.ErrorMessage);
        TORBENIADebug.Log("[PuchaseFlow:c] PlayerDataManager.OnPurchaseItemError" );
        if (_purchaseItemOnError != null)
        {
            _purchaseItemOnError(error);
        }
    }

    private void OnGetUserInventorySuccess(GetUserInventoryResult result)
    {
        AllInventoryItems = result.Inventory;
        Coins = result.VirtualCurrency[CurrencyConstants.CurrencyToString (CurrencyConstants.Currency.Coins)];
        AirportPoints = result.VirtualCurrency [CurrencyConstants.CurrencyToString (CurrencyConstants.Currency.AirportPoints)];

        if (OnInventoryChanged != null)
        {
            OnInventoryChanged();
        }
    }

    private void OnGetUserInventoryError(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("PlayerDataManager.OnGetUserInventoryError - Error Get User Inventory {0}", error.ErrorMessage);
    }

    #endregion

	// Monthly coin rewards
	#region Monthly Coin Reward

	// MONTHLY COINS GRANT
	private void OnMonthlyCoinsNeededFail(PlayFabError error)
	{
		TORBENIADebug.LogFormat ("[PDM:r] PDM.OnMonthlyCoinsNeededFail: {0}", error.ErrorMessage);
	}

	private void OnMonthlyCoinsNeededSuccess(RunCloudScriptResult result)
	{
		TORBENIADebug.LogFormat ("[PDM:r] PDM.OnMonthlyCoinsNeededSuccess: {0}", result.ActionLog);
		// Results is cast straight to bool; true means the server granted coins.
		bool grantedCoins = (bool) result.Results;
		
		if (grantedCoins) 
		{
			// Reloads balances only; nulls replace any callbacks stored by an earlier
			// GetVirtualCurrency.
			GetVirtualCurrency (null, null);
		}
	}
	#endregion Monthly Coins

	#region Membership
    // CANCEL MEMBERSHIP
    private void OnCancelMembershipFail(PlayFabError error)
    {
        TORBENIADebug.LogFormat ("[PDM:r] PDM.OnCancelMembershipFail: {0}", error.ErrorMessage);
    }

    private void OnCancelMembershipSuccess(RunCloudScriptResult result)
    {
        TORBENIADebug.LogFormat ("[PDM:r] PDM.OnCancelMembershipSuccess");
        TORBENIADebug.LogFormat ("[PDM:r]{0}", result.ActionLog);
        // Only a true result clears the member flag; false leaves it as it was.
        bool canceledMembership = (bool) result.Results;
        if (canceledMembership) 
        {
            TORBENIADebug.LogFormat ("[PDM:r] PDM.OnCancelMembershipSuccess - Membership Canceled");
            _isMember = false;
        }
    }
    
    // ADD MEMBERSHIP TIME
    private void OnPurchaseMembershipFail(PlayFabError error)
    {
        TORBENIADebug.LogFormat ("[PDM:r] PDM.OnPurchaseMembershipFail: {0}", error.ErrorMessage);
        // Failure is reported to IAPManager as false if it has a callback registered.
        if (IAPManager.Instance.CustomPurchaseCallback != null) {
            IAPManager.Instance.CustomPurchaseCallback (false);
        }
    }
    
    private void OnPurchaseMembershipSuccess(RunCloudScriptResult result)
    {
        TORBENIADebug.LogFormat ("[PDM:r] PDM.OnAddMemberhsipTimeSuccess");
        TORBENIADebug.LogFormat ("[PDM:r]{0}", result.ActionLog);

        // Any successful script run is reported as true; the result value is only logged.
        if (IAPManager.Instance.CustomPurchaseCallback != null) {
            IAPManager.Instance.CustomPurchaseCallback (true);
        }
    }

    // HAS MEMBERSHIP
    private void OnHasMembershipActiveError(PlayFabError error)
    {
        TORBENIADebug.LogFormat ("[PDM:r] PDM.OnHasMembershipActiveError: {0}", error.ErrorMessage);
    }
    
    private void OnHasMembershipActiveSuccess(RunCloudScriptResult result)
    {
        TORBENIADebug.LogFormat ("[PDM:r] PDM.OnHasMembershipActiveSuccess {0}", result.Results.ToString ());
        TORBENIADebug.LogFormat ("[PDM: r]{0}", result.ActionLog);

        // The server's flag is stored before deciding, and the chained calls below read it.
        _isMember = (bool) result.Results;
        bool hasActiveSubscription = IAPManager.Instance.CheckIfHasActiveSubscription();

        // Cases: neither flag stops here. Server-only calls CancelMembership and, as the flag
        // stays true until that response, also the monthly coins check. Store-only skips the coins
        // check. Both runs the coins check. Each case that passes this point then calls
        // CheckIfNeedAdditionalTime.
        if (!hasActiveSubscription && !_isMember)
        {
            return;
        }

        // membership on the server but no active subscription anymore
        if (!hasActiveSubscription && _isMember)
        {
            CancelMembership();
        }

        if (_isMember)
        {
            CheckIfMonthlyCoinsNeeded();
        }

        // Sends nothing when the store reports no current subscription purchases.
        CheckIfNeedAdditionalTime();
    }
	#endregion Membership

    #region Parent Consent and first login
    private void OnGetAllNamesFailCallback(PlayFabError error)
    {
        TORBENIADebug.LogError(string.Format("PlayerDataManager.GetAllNamesFailCallback - Failed getting all names database. {0}", error.ErrorMessage));
        // ErrorDetails may be null; each detail list is logged under its key.
        if(error.ErrorDetails != null)
        {
            foreach(KeyValuePair<string, List<string>> details in error.ErrorDetails)
            {
                TORBENIADebug.LogError(string.Format("PlayerDataManager.GetAllNamesFailCallback - Error: {0} - {1}", details.Key, details.Value));
            }
        }
    }

    private void OnUsernameModificationFailCallback(PlayFabError error)
    {
        TORBENIADebug.LogErrorFormat("PlayerDataManager.UsernameModificationFailCallback - Failed updating username. {0}", error.ErrorMessage);
        if(error.ErrorDetails != null)
        {
            foreach(KeyValuePair<string, List<string>> details in error.ErrorDetails)
            {
                TORBENIADebug.LogError(string.Format("PlayerDataManager.UsernameModificationFailCallback - Error: {0} - {1}", details.Key, details.Value));
            }
        }
    }
    #endregion

    private void GrantCurrencySuccessCallback(RunCloudScriptResult runCloudScriptResult)
    {
        // The action log and raw result are logged before parsing.
        TORBENIADebug.Log(string.Format("PlayerDataManager.GrantCurrencySuccessCallback(){0}", runCloudScriptResult.ActionLog));
        TORBENIADebug.Log(string.Format("PlayerDataManager.GrantCurrencySuccessCallback() Results: {0}", runCloudScriptResult.ResultsEncoded));

        // check result if we have errors
        if (runCloudScriptResult.ResultsEncoded.Contains("Error"))
        {
            // The substring check only logs a warning; parsing continues either way.
            TORBENIADebug.LogWarningFormat("PlayerDataManager.GrantCurrencySuccessCallback() - Failed Granting currencies. {0}", runCloudScriptResult.ResultsEncoded);
        }
        
        // Balances returned by the server replace the locally raised ones.
        ParseGrantCurrencyResult(runCloudScriptResult.ResultsEncoded);
    }
    
    private void GrantCurrencyErrorCallback(PlayFabError error)
    {
        TORBENIADebug.LogError(string.Format("PlayerDataManager.GrantCurrencyErrorCallback() - Error granting user currency. {0}.", error.ErrorMessage));
    }

    private void OnGoodieBagNeededFail(PlayFabError error)
    {
        TORBENIADebug.LogError(string.Format("PlayerDataManager.OnGoodieBagNeededFail() - Error getting if user needs goodie bag. {0}.", error.ErrorMessage));

        // even if failed, still call finish callback (since it was not resolved
        if (OnGoodieBagFinishedCallback != null)
        {
            OnGoodieBagFinishedCallback();
        }
    }

    private void OnGoodieBagNeededSuccess(RunCloudScriptResult result)
    {
        TORBENIADebug.Log(string.Format("PlayerDataManager.OnGoodieBagNeededSuccess(){0}", result.ActionLog));
        TORBENIADebug.Log(string.Format("PlayerDataManager.OnGoodieBagNeededSuccess() Results: {0}", result.ResultsEncoded));

        // Results is read as a double and rounded up: 2.3 becomes 3, 0 stays 0 and schedules no
        // notification.
        _goodieBagDurationLeft = (int)(Math.Ceiling((double)result.Results));
        if (_goodieBagDurationLeft > 0)
        {
            // send notifications
            TORBENIASingleton<LocalNotificationManager>.Instance.SetNotification(GOODIEBAG_NOTIFICATION_KEY,
                                                                            _goodieBagDurationLeft * GameSettings.LOCALNOTIFICATION_GOODIEBACKTIMER_TIMESPAN.TotalSeconds,
                                                                            LocalisationManager.Instance.GetTermTranslation(GOODIEBAG_NOTIFICATION_TITLE),
                                                                            LocalisationManager.Instance.GetTermTranslation(GOODIEBAG_NOTIFICATION_SUBTITLE),
                                                                            LocalisationManager.Instance.GetTermTranslation(GOODIEBAG_NOTIFICATION_TICKER));
        }
        if (OnGoodieBagFinishedCallback != null)
        {
            OnGoodieBagFinishedCallback();
        }
    }
    #region Auxiliary functions
    public ItemInstance GetInventoryItemById(string itemId)
    {
        // Returns the first owned item whose catalog id matches ignoring case, or null; needs
        // AllInventoryItems set.
        foreach (ItemInstance item in AllInventoryItems)
        {
            if (String.Compare(item.ItemId, itemId, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return item;
            }
        }

        return null;
    }

    private List<ItemInstance> GetFilteredInventoryItems(List<InventoryHelpers.InventoryItemClass> itemClassFilterValues)
    {
        List<ItemInstance> filteredInventoryItems = new List<ItemInstance>();

        // The class string is parsed once per filter value; an item is added once for each
        // matching filter value, so the filter lists are expected to hold no duplicates.
        foreach (ItemInstance item in AllInventoryItems)
        {
            foreach (InventoryHelpers.InventoryItemClass classFilterValue in itemClassFilterValues)
            {
                InventoryHelpers.InventoryItemClass parsedItemClass;
                bool isSuccessfullyParsed = InventoryHelpers.TryParse(item.ItemClass, out parsedItemClass);
                if(isSuccessfullyParsed && parsedItemClass == classFilterValue)
                {
                    filteredInventoryItems.Add(item); 
                }
            }
        }

        return filteredInventoryItems;
    }

    private bool CheckUnequipItem(string itemId, out KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>? unequippedItemData)
    {
        unequippedItemData = null;
        // Ownership is checked by catalog id through GetInventoryItemById.
        ItemInstance unequippedItem = GetInventoryItemById(itemId);
        if (unequippedItem == null)
        {
            TORBENIADebug.LogErrorFormat("PlayerDataManager.CheckUnequipItem - Cannot unequip inventory item '{0}' since we do not own it", itemId);
            return false;
        }

        InventoryHelpers.InventoryItemClass unequippedItemInventoryClass = InventoryHelpers.InventoryItemClass.None;
        // Parsed before the equipped checks so the already-unequipped branch can return the class
        // too.
        bool unequippedItemIsSuccesfullParsed = InventoryHelpers.TryParse(unequippedItem.ItemClass, out unequippedItemInventoryClass);

        // Check if that item is already unequipped, if so, no need to unequip it
        if (NonEquippedCustomisationInventoryItems.Contains(unequippedItem))
        {
            TORBENIADebug.LogFormat("PlayerDataManager.CheckUnequipItem - '{0}' is already unequipped.", unequippedItem.ItemId);
            // Accepted even though nothing needs clearing; callers check
            // EquippedCustomisationInventoryItems again before clearing a slot.
            unequippedItemData = new KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>(unequippedItemInventoryClass, unequippedItem);
            return true;
        }

        // An owned item in neither list is not a customisation item, so it is refused.
        if(!EquippedCustomisationInventoryItems.Contains(unequippedItem))
        {
            TORBENIADebug.LogErrorFormat("PlayerDataManager.CheckUnequipItem - Cannot unequip inventory item '{0}' since we do not own it", unequippedItem.ItemId);
            return false;
        }

        // Check if item class is correct
        if (!unequippedItemIsSuccesfullParsed || unequippedItemInventoryClass == InventoryHelpers.InventoryItemClass.None || !InventoryHelpers.CustomisationItemValues.Contains(unequippedItemInventoryClass))
        {
            // Refuses classes that fail to parse, are None, or are not customisation slots.
            TORBENIADebug.LogErrorFormat("PlayerDataManager.CheckUnequipItem - Cannot unequip inventory item '{0}' since the item class could not be accertained", unequippedItem.ItemId);
            return false;
        }

        unequippedItemData = new KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>(unequippedItemInventoryClass, unequippedItem);
        return true;
    }

    private bool CheckUnequipItems(List<string> itemIds, out Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance> unequippedItemsData)
    {
        // Stops at the first refused id, sets the out dictionary to null and returns false; no
        // partial result reaches the caller.
        unequippedItemsData = new Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance>();
        bool success = true;
        foreach (string itemId in itemIds)
        {
            KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>? unequippedItemData;
            success &= CheckUnequipItem(itemId, out unequippedItemData);
            if (success)
            {
                // Keyed by slot class, so a second id of the same class throws ArgumentException.
                unequippedItemsData.Add(unequippedItemData.Value.Key, unequippedItemData.Value.Value);
            }
            else
            {
                unequippedItemsData = null;
                return success;
            }
        }

        return success;
    }

    private bool CheckEquipItem(string itemId, out KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>? equippedItemData)
    {
        // Mirror of CheckUnequipItem: owned, then already equipped (accepted), then not
        // customisation (refused), then class validation.
        equippedItemData = null;
        ItemInstance equippedItem = GetInventoryItemById(itemId);
        if (equippedItem == null)
        {
            TORBENIADebug.LogErrorFormat("PlayerDataManager.CheckEquipItem - Cannot equip inventory item '{0}' since we do not own it", itemId);
            return false;
        }

        InventoryHelpers.InventoryItemClass currentInventoryClass = InventoryHelpers.InventoryItemClass.None;
        bool currentInventoryItemIsSuccesfullParsed = InventoryHelpers.TryParse(equippedItem.ItemClass, out currentInventoryClass);

        // Check if that item is already equipped => don't do anything else
        if (EquippedCustomisationInventoryItems.Contains(equippedItem))
        {
            TORBENIADebug.LogFormat("PlayerDataManager.CheckEquipItem - '{0}' is already equipped.", equippedItem.ItemId);
            // Already equipped is accepted so callers can reapply a configuration without errors.
            equippedItemData = new KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>(currentInventoryClass, equippedItem);
            return true;
        }

        if (!NonEquippedCustomisationInventoryItems.Contains(equippedItem))
        {
            TORBENIADebug.LogErrorFormat("PlayerDataManager.CheckEquipItem - Cannot equip inventory item '{0}' since we do not own it", equippedItem.ItemId);
            return false;
        }

        // Check if item class is correct
        if (!currentInventoryItemIsSuccesfullParsed || currentInventoryClass == InventoryHelpers.InventoryItemClass.None || !InventoryHelpers.CustomisationItemValues.Contains(currentInventoryClass))
        {
            // Classes that fail to parse, are None, or are not customisation slots cannot be
            // placed in a slot.
            TORBENIADebug.LogErrorFormat("PlayerDataManager.CheckEquipItem - Cannot equip inventory item '{0}' since the item class could not be accertained", equippedItem.ItemId);
            return false;
        }

        equippedItemData = new KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>(currentInventoryClass, equippedItem);
        return true;
    }

    private bool CheckEquipItems(List<string> itemIds, out Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance> equippedItemsData)
    {
        // Fails fast like CheckUnequipItems; a refusal leaves the out dictionary null.
        equippedItemsData = new Dictionary<InventoryHelpers.InventoryItemClass, ItemInstance>();
        bool success = true;
        foreach (string itemId in itemIds)
        {
            KeyValuePair<InventoryHelpers.InventoryItemClass, ItemInstance>? equippedItemData;
            success &= CheckEquipItem(itemId, out equippedItemData);
            if (success)
            {
                // One entry per slot class; ids sharing a class make Add throw ArgumentException.
                equippedItemsData.Add(equippedItemData.Value.Key, equippedItemData.Value.Value);
            }
            else
            {
                equippedItemsData = null;
                return success;
            }
        }

        return success;
    }

	/// <summary>
    /// Extracts the set default item ids from player data. This Should be populated by the CloudScript function
    /// GetInitialGiftItem when the player sucessfully creates an account
    /// </summary>
    private void ExtractPlayerDefaultItemIdsFromPlayerData()
    {
        // When the key is absent DefaultItemIds keeps its earlier value, so a first login leaves
        // it null and HasDefaultItemIds false.
        if (!ReadOnlyData.ContainsKey(INITIAL_CUSTOMIZATION_ITEMS_READONLY_DATA_SERVER_KEY))
        {
            TORBENIADebug.LogFormat("PlayerDataManager.ExtractPlayerDefaultItemIdsFromPlayerData - Missing '{0}' key in your readonly data - cannot extract default item Id", INITIAL_CUSTOMIZATION_ITEMS_READONLY_DATA_SERVER_KEY); 
            return;
        }
        else
        {
            string json = ReadOnlyData[INITIAL_CUSTOMIZATION_ITEMS_READONLY_DATA_SERVER_KEY].Value;
            // The stored value must be a JSON array of strings.
            DefaultItemIds     = new List<string>(JsonConvert.DeserializeObject<string[]>(json));
        }
    }

    private void ObtainAccountStatusData()
    {
        // When the key is absent AccountStatusData stays as it was, null on a first login.
        if (!ReadOnlyData.ContainsKey("AccountStatus"))
        {
            TORBENIADebug.LogFormat("PlayerDataManager.ExtractAccountStatusFromPlayerData - Missing '{0}' key in your readonly data - cannot extract account status", "AccountStatus");
            return;
        }
        else
        {
            string statusStr = ReadOnlyData["AccountStatus"].Value;
            
            AccountStatusData = new AccountStatusData();
            // Enum.Parse is case-sensitive here and throws ArgumentException for text that names
            // no ApprovalStatus member.
            AccountStatusData.ApprovalStatus = (ApprovalStatus)Enum.Parse(typeof(ApprovalStatus), statusStr);
            // Needs PlayerSince set first; ExtractAllPlayerData assigns it before calling this.
            AccountStatusData.CreationDate = PlayerSince;
            // Reads the device's reminder map, creating an all-unsent one if none is stored.
            AccountStatusData.ParentReminderData = GetParentReminderDataFromPlayerPrefs();
        }
    }

    private bool NeedsToSendParentReminder(out Dictionary<long, long> triggeredInfos)
    {
        // Fills triggeredInfos with each due, unsent reminder mapped to the time from it to the
        // deadline; returns true when there is at least one.
        triggeredInfos = new Dictionary<long, long>();

        // if unnapproved and
        if (AccountStatusData.ApprovalStatus != ApprovalStatus.Unapproved)
        {
            TORBENIADebug.Log("PlayerDataManager.NeedsToSendParentReminder - Account is already approved");
            return false;
        }

        // Reads the last configured span as the longest, as PlayerApprovalMaxTimespan does.
        long longestReminderTicks = _reminderTimespansTicks[_reminderTimespansTicks.Count - 1];
        TimeSpan accountCreationTimespan = DateTime.UtcNow - AccountStatusData.CreationDate;

        foreach (KeyValuePair<long, bool> kvp in AccountStatusData.ParentReminderData)
        {
            TimeSpan remindedTimespan = new TimeSpan(kvp.Key);
            // Example: account 12 days old, reminders at 3 and 10 days unsent: both are due. A
            // reminder at 14 days would not be.
            if (accountCreationTimespan >= remindedTimespan && !kvp.Value)
            {
                long triggeredReminderTicks = kvp.Key;
                // The value is the time from this reminder to the time-up point (last reminder
                // plus time-up span). Example: 14 + 7 days minus the 7-day triggered leaves 14 days.
                long timespanLeftTicks = longestReminderTicks + _timeUpTimespanTicks - triggeredReminderTicks;
                // With a 5-day time-up span the example gives 10 + 5 - 3 = 12 days left for the
                // 3-day reminder and 5 days for the 10-day one.
                triggeredInfos.Add(triggeredReminderTicks, timespanLeftTicks);
                TORBENIADebug.LogFormat("PlayerDataManager.NeedsToSendParentReminder - Need to send a reminder: Account Status: {0}, Account Creation: {1}, Timespan triggered: {2:c}, Timespan left: {3:c}",
                                    AccountStatusData.ApprovalStatus, AccountStatusData.CreationDate, new TimeSpan(triggeredReminderTicks), new TimeSpan(timespanLeftTicks));
            }
        }

        if (triggeredInfos.Count > 0)
        {
            return true;
        }
        else
        {
            TORBENIADebug.LogFormat("PlayerDataManager.NeedsToSendParentReminder - No need to send parent reminders: Account Status: {0}, Account Creation: {1}",
                                AccountStatusData.ApprovalStatus, AccountStatusData.CreationDate);
            return false;
        }
    }

    private void InitiateParentReminder(Dictionary<long, long> triggeredInfos)
    {
        // We are looking to send the biggest of the triggered reminders, lets figure it out
        long reminderTriggeredTicks = 0; 
        // Picks the largest triggered offset; offsets are positive, so the starting 0 is replaced
        // for any non-empty map.
        foreach(KeyValuePair<long, long> kvp in triggeredInfos)
        {
            if (kvp.Key > reminderTriggeredTicks)
            {
                reminderTriggeredTicks = kvp.Key;
            }
        }

        // In the example the 10-day reminder wins, giving 5 days left.
        long reminderTimespanLeftTicks = triggeredInfos[reminderTriggeredTicks];
        // TotalDays is truncated by the int cast: 4.9 days becomes 4.
        int daysLeft = (int) (new TimeSpan(reminderTimespanLeftTicks)).TotalDays;
        ParentViewManager.Instance.DaysLeftReminderRequest(GameSettings.PARENTVIEW_MANAGER_ROOT_URL,
                                                           GameSettings.PARENTVIEW_MANAGER_HASH_KEY,
                                                           PlayFabId,
                                                           daysLeft,
                                                           delegate(ParentViewRequestResult result)
        {
            // Only a successful request marks reminders sent; on failure the map is unchanged, so
            // the next ParentReminder call finds them due again.
            if (result.IsSuccessful)
            {
                // if successful mark all the triggered reminders as sent
                foreach (KeyValuePair<long, long> kvp in triggeredInfos)
                {
                    AccountStatusData.ParentReminderData[kvp.Key] = true;
                }

                // Every triggered reminder is marked, including smaller ones not mentioned in the
                // request, so each is sent at most once.
                UpdateParentReminderDataToPlayerPrefs();
            }
        });
    }

    private void DeleteUser(Action onSuccess, Action onFailure)
    {
        // Get time spans to determine if we are in debug
        List<object> parameters = new List<object>()
        {
            GameSettings.PLAYERDATA_MANAGER_DELETE_USER_ISDEBUG_TIMESPAN
        };

        // Sends the GameSettings debug span value as the only parameter.
        RunCloudScript( CloudScriptRequestType.DeleteUser,
                        parameters,
                        (deleteUserResult) =>
                        {
                            // ResultsEncoded must be JSON true or false; true is success.
                            bool success = JsonConvert.DeserializeObject<bool>(deleteUserResult.ResultsEncoded);
                            if(success)
                            {
                                TORBENIADebug.Log("PlayerDataManager.DeleteUser - Successfully deleted player on server");
                                if (onSuccess != null)
                                {
                                    onSuccess();
                                }
                            }
                            else
                            {
                                TORBENIADebug.LogError("PlayerDataManager.DeleteUser - Failed deleting user");
                                if (onFailure != null)
                                {
                                    onFailure();
                                }
                            }
                        },
                        (deleteUserError) =>
                        {
                            TORBENIADebug.LogErrorFormat("PlayerDataManager.DeleteUser - Failed deleting user: {0}", deleteUserError.ErrorMessage);
                            if (onFailure != null)
                            {
                                onFailure();
                            }
                        });
    }

    private void AddUsernameToServer(string wantedName, Action onSuccess, Action onFailure)
    {
        // An empty or null name fails at once without a server call.
        if(String.IsNullOrEmpty(wantedName))
        {
            TORBENIADebug.LogError("PlayerDataManager.AddUsernameToServer - invalid call, a name must be supplied");
            if (onFailure != null)
            {
                onFailure();
            }
            return;
        }

        List<object> parameters = new List<object>();
        parameters.Add(wantedName);
        // The cloud script registers the name server-side; only a JSON true continues to the
        // display name update.
        RunCloudScript( CloudScriptRequestType.AddNewUsername,
                        parameters,
                        (addUsernameOnServerResult) =>
                        {
                            bool successState = JsonConvert.DeserializeObject<bool>(addUsernameOnServerResult.ResultsEncoded);
                            if (successState)
                            {
                                TORBENIADebug.LogFormat("PlayerDataManager.AddUsernameToServer - Successfully saved name in server, updating player name");
                                // Added locally before the display name is confirmed, so a later
                                // display name failure leaves the name listed as used.
                                UsedUpNames.Add(wantedName.ToLower());
                                UpdateUserTitleDisplayName(wantedName, onSuccess, onFailure);
                            }
                            else
                            {
                                TORBENIADebug.LogErrorFormat("PlayerDataManager.AddUsernameToServer - Failed setting name");
                                if (onFailure != null)
                                {
                                    onFailure();
                                }
                            }
                        },
                        (addUsernameOnServerError) =>
                        {
                            OnUsernameModificationFailCallback(addUsernameOnServerError);
                            if (onFailure != null)
                            {
                                onFailure();
                            }
                        });
    }

    private void UpdateUsernameOnServer(string newName, Action onSuccess, Action onFailure)
    {
        // Same early failure for an empty name as AddUsernameToServer.
        if(String.IsNullOrEmpty(newName))
        {
            TORBENIADebug.LogError("PlayerDataManager.UpdateUsernameOnServer - invalid call, a name must be supplied");
            if (onFailure != null)
            {
                onFailure();
            }
            return;
        }

        // Captured before any call, since DisplayName changes only after the title display name is
        // confirmed.
        string oldName = DisplayName;

        List<object> parameters = new List<object>();
        parameters.Add(oldName);
        parameters.Add(newName);
        // Parameters are old name then new name.
        RunCloudScript( CloudScriptRequestType.UpdateUsername,
                        parameters,
                        (updateUsernameToServerResult) =>
                        {
                            bool successState = JsonConvert.DeserializeObject<bool>(updateUsernameToServerResult.ResultsEncoded);
                            if (successState)
                            {
                                TORBENIADebug.LogFormat("PlayerDataManager.UpdateUsernameToServer - Successfully updated name in server, updating player name");
                                // The list entries are lower-case, so the old name is removed in
                                // lower case.
                                UsedUpNames.Remove(oldName.ToLower());
                                UsedUpNames.Add(newName.ToLower());
                                UpdateUserTitleDisplayName(newName, onSuccess, onFailure);
                            }
                            else
                            {
                                TORBENIADebug.LogErrorFormat("PlayerDataManager.UpdateUsernameToServer - Failed setting name");
                                if (onFailure != null)
                                {
                                    onFailure();
                                }
                            }
                        },
                        (updateUsernameToServerError) =>
                        {
                            OnUsernameModificationFailCallback(updateUsernameToServerError);
                            if (onFailure != null)
                            {
                                onFailure();
                            }
                        });
    }

    private void UpdateUserTitleDisplayName(string wantedName, Action onSuccess, Action onFailure)
    {
        UpdateUserTitleDisplayNameRequest updateUserTitleDisplayNameRequest = new UpdateUserTitleDisplayNameRequest()
        {
            DisplayName = wantedName
        };

        PlayFabClientAPI.UpdateUserTitleDisplayName(updateUserTitleDisplayNameRequest,
        (updateUserTitleDisplayNameResult) =>
        {
            // Case-insensitive comparison with the name PlayFab reports back; a different name
            // counts as failure.
            if (String.Compare(updateUserTitleDisplayNameResult.DisplayName, wantedName, true) == 0)
            {
                // Stores the requested spelling, not the one PlayFab returned.
                DisplayName = wantedName;
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
            else
            {
                TORBENIADebug.LogErrorFormat("PlayerDataManager.UpdateUserTitleDisplayName - Username '{0}' was not saved but remained '{1}'!", wantedName, updateUserTitleDisplayNameResult.DisplayName);
                if (onFailure != null)
                {
                    onFailure();
                }
            }
        },
        (updateUserTitleDisplayNameError) =>
        {
            OnUsernameModificationFailCallback(updateUserTitleDisplayNameError);
            if (onFailure != null)
            {
                onFailure();
            }
        });
    }

    /// <summary>
    /// Extracts the parent email that was written when the user has put in the PI screens.
    /// We save the email, and the date our server talked with the parenview, so when sending the email, we dont need to
    /// specify the creationDate.
    /// </summary>
    private void ExtractParentEmailFromPlayerData()
    {
        // When the key is absent ParentEmail keeps its earlier value.
        if(!UserData.ContainsKey("ParentEmail"))
        {
            TORBENIADebug.LogWarning("PlayerDataManager.ExtractParentEmailFromPlayerData - Extracting parent email failed");
            return;
        }
        
        ParentEmail = UserData["ParentEmail"].Value;
    }

    /// <summary>
    /// Extracts the player data from PlayFab, and transorms it to be used within the game
    /// </summary>
    /// <param name="result"></param>
    /// <param name="onSuccess"></param>
    private void ExtractAllPlayerData(GetUserCombinedInfoResult result, Action onSuccess)
    {
        // Indexers throw KeyNotFoundException if either currency code is absent, before any later
        // field is stored.
        AirportPoints   = result.VirtualCurrency[CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.AirportPoints)];
        Coins           = result.VirtualCurrency[CurrencyConstants.CurrencyToString(CurrencyConstants.Currency.Coins)];
        AllInventoryItems   = result.Inventory;
        // ReadOnlyData, UserData and PlayerSince are set before the Extract and Obtain steps
        // below, which read them.
        ReadOnlyData        = result.ReadOnlyData;
        UserData            = result.Data;
        DisplayName         = result.AccountInfo.TitleInfo.DisplayName;
        PlayerSince         = result.AccountInfo.TitleInfo.Created;
        Origination         = result.AccountInfo.TitleInfo.Origination;

        // A fresh instance loaded from user data replaces any earlier slot choices.
        CharacterVisualDataInstance = new CharacterVisualData();
        CharacterVisualDataInstance.UpdateCharacterData(UserData);

        // These steps only read already stored data and can run in this order without depending on
        // each other, apart from PlayerSince.
        ExtractPlayerDefaultItemIdsFromPlayerData();

        ObtainAccountStatusData();
        ExtractParentEmailFromPlayerData();
        
        // Loads the stored Base64 image directly into the field, bypassing the AvatarImage setter
        // so no save flag is raised.
        ExtractAvatarImageData();

        // Change the path of the game if player has chosen items previously, it is imported to modify this before
        // going to town square since the gamemanager loads the town scene when player data has been downloaded
        GameManager.Instance.GoToCharacterCreation = !HasDefaultItemIds;
        
        // Caller's onSuccess runs before OnGetUserDataObtained subscribers, after the character
        // creation choice is made.
        if (onSuccess != null)
        {
            onSuccess();
        }
        
        if (OnGetUserDataObtained != null)
        {
            OnGetUserDataObtained();
        }
    }

    private void ExtractAvatarImageData()
    {
        // look if player has one, if no save it
        if (!UserData.ContainsKey(AVATAR_IMAGE_KEY))
        {
            // When the key is absent the previous image text is kept, an empty string on first
            // login.
            TORBENIADebug.LogWarning("PlayerDataManager.ExtractAvatarImageFromPlayerData - Extracting avatar image failed");
            return;
        }
        
        // Written to the field directly, so login does not count as a change that needs saving.
        _avatarImagePNGBase64String = UserData[AVATAR_IMAGE_KEY].Value;
    }
    
    private bool ShouldUpdateAvatarImage
    {
        get
        {
            // No stored save time means the image has never been sent from this device, so it is
            // sent.
            if (!PlayerPrefs.HasKey(AVATAR_IMAGE_LAST_SAVE_KEY))
            {
                return true;
            }
            
            // The stored value is parsed with long.Parse, so it must be the tick text written by
            // SaveUserCustomizationData.
            DateTime lastUpdate = new DateTime(long.Parse(PlayerPrefs.GetString(AVATAR_IMAGE_LAST_SAVE_KEY)));
            // Strictly greater: saved at 10:00:00, a check at 10:01:30 returns false and one at
            // 10:02:01 returns true.
            return DateTime.UtcNow - lastUpdate > AVATAR_IMAGE_COOLDOWN_TIMESPAN;
        }
    }

    private void ParseGrantCurrencyResult(string resultsEncoded)
    {
        try 
        {
            // Any parse error in this block is caught and logged, leaving the balances as they
            // were before the failing step.
            Dictionary<string, object> parsedResults = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultsEncoded);

            string airportPointsString = CurrencyConstants.CurrencyToString (CurrencyConstants.Currency.AirportPoints);
            string coinsString = CurrencyConstants.CurrencyToString (CurrencyConstants.Currency.Coins);
            // The entry under the currency code replaces Coins outright; the result is treated as
            // the new balance, not an amount to add.
            if (parsedResults.ContainsKey(coinsString))
            {
                int gainedCoinsAmount = int.Parse(parsedResults[coinsString].ToString());
                Coins = gainedCoinsAmount;

                // The warning flag key only shows a warning screen; the returned balance is still
                // applied.
                if (parsedResults.ContainsKey("ErrorGrantingMaxCoins"))
                {
                    TORBENIADebug.LogWarning("PlayerDataManager.ParseGrantCurrencyResult() - Inconsistent coins state.");
                    ShowExceededGrantWarning (CurrencyConstants.Currency.Coins);
                }
            }

            // Same handling for airport points, independent of whether the coins key was present.
            if (parsedResults.ContainsKey(airportPointsString))
            {
                int gainedAirportPointsAmount = int.Parse(parsedResults[airportPointsString].ToString());
                AirportPoints = gainedAirportPointsAmount;

                if (parsedResults.ContainsKey("ErrorGrantingMaxAirportPoints"))
                {
                    TORBENIADebug.LogWarning("PlayerDataManager.ParseGrantCurrencyResult() - Inconsistent airport points state.");
                    ShowExceededGrantWarning (CurrencyConstants.Currency.AirportPoints);
                }
            }
        } 
        catch (Exception e)
        {
            // Logs the full exception; no callback or retry follows.
            TORBENIADebug.LogError(string.Format("Error parsing granted currencies: {0}", e));
        }
    }
    
    private void ShowExceededGrantWarning(CurrencyConstants.Currency currency)
    {
        // Only coins and airport points have warning screens; any other currency value shows
        // nothing.
        switch (currency)
        {
        case CurrencyConstants.Currency.Coins:
            UIManager.Instance.WarningScreensInstance.ShowWarning(  WarningScreensUI.WarningTitles.ExceededCoinsForTheDay,
                                                                    WarningScreensUI.WarningMessageKeys.ContactCS,
                                                                    WarningScreensUI.WarningMessageKeys.None,
                                                                    WarningScreensUI.HIDEWARNING_OK_BUTTONINFO,
                                                                    null);
            break;
        case CurrencyConstants.Currency.AirportPoints:
            UIManager.Instance.WarningScreensInstance.ShowWarning(  WarningScreensUI.WarningTitles.ExceededAPsForTheDay,
                                                                    WarningScreensUI.WarningMessageKeys.ContactCS,
                                                                    WarningScreensUI.WarningMessageKeys.None,
                                                                    WarningScreensUI.HIDEWARNING_OK_BUTTONINFO,
                                                                    null);
            break;
        }
    }
    #endregion
}
