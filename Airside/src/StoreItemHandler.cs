/*
 * Runs one slot of a store or a vending machine. SetUp is called once Item is assigned: it loads
 * the matching asset from Resources, spawns the display prefab under the slot and records the
 * inventory item. UpdateState compares the item with the player's inventory to set CanPurchaseMore
 * and the purchased tick. ShowUI and HideUI turn clicks on or off, and a click hands the slot to
 * the matching UI manager for purchase.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PlayFab.ClientModels;
using TORBENIA.UnityExtensions;



public class StoreItemHandler : MonoBehaviour, IPointerClickHandler
{
    public StoreItem Item;
    public bool CanPurchaseMore;
    public StoreDisplayHandler _storeDisplayHandler;
    public InventoryItem InventoryItem { get; set; }

    private int _maxPurchasable;
    private bool _isInVendingMachine;
    private bool _interactable;
    
    public void SetUp(bool isInVendingMachine)
    {
        if (Item != null)
        {
            name = Item.ItemId;
            _isInVendingMachine = isInVendingMachine;
            GameObject storeDisplayPrefab = null;
            if(isInVendingMachine)
            {
                // Vending-machine items are loaded only as consumables, and their MaxPurchasable
                // caps how many uses the player can hold.
                ConsumableItem consumableItem = Resources.Load<ConsumableItem>(ConsumableHelper.GetResourcePath(Item.ItemId));

                storeDisplayPrefab = consumableItem.StoreDisplayHandler.gameObject;
                InventoryItem = consumableItem;
                _maxPurchasable = consumableItem.MaxPurchasable;
            }
            else
            {
                // Other stores try a body item first and fall back to a prop item under the same
                // resource path.
                BodyItem bodyItem = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(Item.ItemId));
                
                if (bodyItem)
                {
                    if (bodyItem.StoreDisplayHandler)
                    {
                        storeDisplayPrefab = bodyItem.StoreDisplayHandler.gameObject;
                    }
                    else
                    {
                        // Without its own display handler, the item's object is spawned as the
                        // display. _storeDisplayHandler may then be null, which UpdateState allows
                        // for.
                        storeDisplayPrefab = bodyItem.gameObject;
                    }
                    InventoryItem = bodyItem;
                }
                else
                {
                    PropItem propItem = Resources.Load<PropItem>(InventoryHelpers.GetCustomisationResourcePath(Item.ItemId));
                    if (propItem.StoreDisplayHandler)
                    {
                        storeDisplayPrefab = propItem.StoreDisplayHandler.gameObject;
                    }
                    else
                    {
                        storeDisplayPrefab = propItem.gameObject;
                    }
                    InventoryItem = propItem;
                }
            }
            
            
            if (storeDisplayPrefab)
            {
                GameObject storeDisplayPrefabInstance = GameObject.Instantiate(storeDisplayPrefab);

                _storeDisplayHandler = storeDisplayPrefabInstance.GetComponent<StoreDisplayHandler>();

                // Passing false keeps the prefab's local position, rotation and scale relative to
                // the slot.
                storeDisplayPrefabInstance.transform.SetParent(transform, false);
            }
            UpdateState();
        }
    }

    public void UpdateState()
    {
        if(Item == null)
        {
            return;
        }
        // Only the first inventory entry with this item id is checked.
        ItemInstance itemInstance = PlayerDataManager.Instance.AllInventoryItems.Find(inventoryItem => inventoryItem.ItemId == Item.ItemId);

        if (_isInVendingMachine)
        {
            if (itemInstance == null)
            {
                CanPurchaseMore = true;
            }
            else
            {
                // A consumable the player already holds can be bought again only while its
                // remaining uses are known and below the cap. With a cap of 5, 3 remaining uses
                // allows a purchase, 5 does not, and a missing use count blocks it.
                CanPurchaseMore = itemInstance.RemainingUses.HasValue && itemInstance.RemainingUses.Value < _maxPurchasable ? true : false;
            }
        }
        else
        {
            // Any owned copy of a non-consumable item blocks buying it again.
            CanPurchaseMore = (itemInstance == null) ? true : false;
        }

        if (_storeDisplayHandler != null && _storeDisplayHandler.AlreadyPurchasedTick != null)
        {
            // The tick shows while a store is selected on the slot's own screen (the vending
            // machine's for its slots).
            BaseStoreUIManager storeUI = _isInVendingMachine ? (BaseStoreUIManager)VendingMachineUIManager.Instance : StoreUIManager.Instance;
            if (storeUI.SelectedStore != null)
            {
                _storeDisplayHandler.AlreadyPurchasedTick.gameObject.SetActive(!CanPurchaseMore);
            }
            else
            {
                _storeDisplayHandler.AlreadyPurchasedTick.gameObject.SetActive(false);
            }
        }
    }

    public void ShowUI()
    {
        if (Item != null)
        {
            // Slots without an Item never become clickable, because _interactable starts as false.
            _interactable = true;
            UpdateState();
        }
    }
    public void HideUI()
    {
        if (Item != null)
        {
            _interactable = false;
            UpdateState();
        }
    }

    public void OnPointerClick(PointerEventData pointerEventData)
    {
        if(!_interactable)
        {
            return;
        }

        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        if (_isInVendingMachine)
        {
            VendingMachineUIManager.Instance.SetItemToPurchase(this);
        }
        else
        {
            StoreUIManager.Instance.SetItemToPurchase(this);
        }
    }
}
