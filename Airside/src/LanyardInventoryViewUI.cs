using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;
using PlayFab.ClientModels;

public class LanyardInventoryViewUI : MonoBehaviour
{
    private const string LANYARDINVENTORYVIEW_VIEWITEM_NAME_FORMATSTRING = "ViewItem_{0}";

    public LanyardAvatarViewUI AvatarViewUI;
    public GameObject InventoryViewItemPrefab; // LanyardInventoryViewItemPrefab always assumed to be square
    public RectTransform NoItemsInInventoryRectTransform;

    public LanyardInventoryViewItemUI ViewItemBeingDragged
    {
        get;
        private set;
    }

    /// <summary>
    /// False until the first tab selection. Before that, Hide does nothing, and that first
    /// selection saves the items worn into the configuration instead of loading it onto the
    /// character.
    /// </summary>
    private bool									_initialized;
    private GridLayoutGroup _gridLayoutGroup;
    private List<LanyardInventoryViewItemUI>		_inventoryViewItems;

    private void Awake()
    {
        _initialized = false;

        this.CheckReferenceSet(AvatarViewUI);
        this.CheckReferenceSet(InventoryViewItemPrefab);

        // Tapping an equipped prop in the avatar view unequips it back into this grid.
        AvatarViewUI.OnAvatarViewPress += OnAvatarViewPress;

        _inventoryViewItems = new List<LanyardInventoryViewItemUI>();
    }

    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so the handler stays attached while the
        // panel is inactive.
        UIManager.Instance.LanyardUIInstance.OnNewTabSelected += OnNewTabSelected;
    }

    private void OnEnable()
    {
        // Layout is recomputed on every enable, so it follows the current width.
        SetLayout();
    }

    private void OnDestroy()
    {
        UIManager.Instance.LanyardUIInstance.OnNewTabSelected -= OnNewTabSelected;
    }

    #region Show/Hide 
    /// <summary>
    /// The player view is prepared first. Setting CurrentTab in PrepareLanyardConfigurations raises
    /// OnNewTabSelected, which does the grid refresh.
    /// </summary>
    public void Show()
    {
        PreparePlayer(true);
        PrepareLanyardConfigurations(true);
    }

    public void Hide()
    {
        if (!_initialized)
        {
            return;
        }

        PreparePlayer(false);
        PrepareLanyardConfigurations(false);
    }
    #endregion
	

    #region Layout
    private void SetLayout()
    {
        _gridLayoutGroup = GetComponent<GridLayoutGroup>();
        // Cell size
        float size = Mathf.FloorToInt(GetComponent<RectTransform>().rect.width / 4);
        _gridLayoutGroup.cellSize = new Vector2(size, size);

        // Spacing and padding (edge spacing)
        int padding = Mathf.FloorToInt(size / 4);
        _gridLayoutGroup.padding.left = padding;
        _gridLayoutGroup.padding.right = padding;
        _gridLayoutGroup.spacing = new Vector2(padding, 5f);
    }
    #endregion

    #region Handle View Items
    /// <summary>
    /// Order matters. Slots must exist before indices are validated, and indices must be valid
    /// before items are placed by them.
    /// </summary>
    private void RefreshViewItems()
    {
        // Create or show all the required view items for the inventory
        CreateOrActivateViewItems();

        // Validate the view items in the current Lanyard Configuration's preferredSlotIndices, since user inventory could have changed
        ValidateViewItemsPreferredSlotIndices();

        // Update the content to the view items to show the right item in the right slot
        UpdateViewItemContents();
    }
		
    /// <summary>
    /// Synchronises the _inventoryViewItems list to match the user's unique inventory items.
    /// </summary>
    private void CreateOrActivateViewItems()
    {
        // Only active items are counted, because pooled view items are deactivated rather than
        // destroyed.
        int activeViewItemCount = 0;
			
        foreach (LanyardInventoryViewItemUI viewItem in _inventoryViewItems)
        {
            if (viewItem.gameObject.GetActive())
            {
                activeViewItemCount++;
            }
        }

        int cachedViewItemCount = _inventoryViewItems.Count;
        int inventorySlotCount = PlayerDataManager.Instance.UIShownNonEquippedCustomisationInventoryItems.Count;

        // The pool only grows. When fewer slots are needed, the surplus items are deactivated.
        if (inventorySlotCount > cachedViewItemCount)
        {
            // 30 items, we need 5 more, so create 5 empty ones

            // Activate all deactivated view items
            for (int index = 0; index < cachedViewItemCount; index++)
            {
                _inventoryViewItems[index].gameObject.SetActive(true);
            }
				
            // Instantiate and cache new ones
            int newViewItemsNeeded = inventorySlotCount - cachedViewItemCount;

            for (int index = 0; index < newViewItemsNeeded; index++)
            {
                GameObject instantiatedViewItemGO = Instantiate(InventoryViewItemPrefab);
                instantiatedViewItemGO.name = string.Format(LANYARDINVENTORYVIEW_VIEWITEM_NAME_FORMATSTRING, index);

                LanyardInventoryViewItemUI instantiatedViewItem = instantiatedViewItemGO.GetComponent<LanyardInventoryViewItemUI>();

                instantiatedViewItem.ParentView = this;
                instantiatedViewItem.OnViewItemClick += OnViewItemClick;
                instantiatedViewItem.OnViewItemDragStart += OnViewItemDragStart;
                instantiatedViewItem.OnViewItemDragEnd += OnViewItemDragEnd;
                instantiatedViewItem.OnViewItemDrop += OnViewItemDrop;

                _inventoryViewItems.Add(instantiatedViewItem);

                // The grid layout group places the new item, and the item itself resets its scale
                // to one each frame.
                instantiatedViewItemGO.transform.SetParent(transform, true);
            }
        } 
        else if (inventorySlotCount > activeViewItemCount)
        {
            // More inventory items than those shown as active, so activate more
            for (int index = 0; index < inventorySlotCount; index++)
            {
                _inventoryViewItems[index].gameObject.SetActive(true);
            }
        }  
        else if (inventorySlotCount < activeViewItemCount)
        {
            // Fewer inventory items than those shown as active, so deactivate the extra ones
            for (int index = activeViewItemCount - 1; index >= inventorySlotCount; index--)
            {
                _inventoryViewItems[index].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Validates the Lanyard Configuration preferred slot indices (the view items currently containing items in the player's inventory). Corrects any issues. 
    /// </summary>
    private void ValidateViewItemsPreferredSlotIndices()
    {
        // Items currently equipped
        List<string> equippedCustomisationItemIds = new List<string>(PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds.Values);

        // Items that we currently display in the inventory
        List<string> nonEquippedCustomisationItemIds = new List<string>();

        foreach (ItemInstance itemInstance in PlayerDataManager.Instance.UIShownNonEquippedCustomisationInventoryItems)
        {
            nonEquippedCustomisationItemIds.Add(itemInstance.ItemId);
        }

        // Both id lists are passed so the configuration can correct indices against what is
        // equipped and what is shown.
        PlayerDataManager.Instance.CurrentLanyardConfiguration.ValidatePreferredSlotIndices(equippedCustomisationItemIds, nonEquippedCustomisationItemIds);
    }
		


    private void UpdateViewItemContents()
    {
        Debug.Log("Inventory.UpdateViewItemContents() - " + PlayerDataManager.Instance.UIShownNonEquippedCustomisationInventoryItems.Count);

        // Show/hide the No Items message:
        NoItemsInInventoryRectTransform.gameObject.SetActive(PlayerDataManager.Instance.UIShownNonEquippedCustomisationInventoryItems.Count == 0);

        foreach (ItemInstance itemInstance in PlayerDataManager.Instance.UIShownNonEquippedCustomisationInventoryItems)
        {
            // The returned index selects a pooled view item, so it must be below the number of
            // items created above.
            int preferredSlotIndex = PlayerDataManager.Instance.CurrentLanyardConfiguration.FindOrAppendPreferredSlotIndex(itemInstance.ItemId);

            LanyardInventoryViewItemUI viewItem = _inventoryViewItems[preferredSlotIndex];
            viewItem.ItemInstance = itemInstance;
        }
    }
    #endregion

    #region View Item Events
    private void OnViewItemClick(LanyardInventoryViewItemUI viewItem)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        // Equip item which was clicked on, and get replacement items
        ItemInstance itemInstance;
        // The out value is the item put back into the inventory in place of the equipped one. It
        // is null when nothing was replaced, and that case triggers a full refresh.
        PlayerDataManager.Instance.EquipItem(viewItem.ItemInstance.ItemId, out itemInstance, true, true);

        if (itemInstance != null)
        {
            // Change it's location to that of the newly equipped item if the newly equipped item was taken from the inventory (we use the saved preferred indicies to update the position of this itemInstance since its PreferredSlotKey has the same value)
            PlayerDataManager.Instance.CurrentLanyardConfiguration.ReplacePreferredSlotIndex(viewItem.ItemInstance.ItemId, itemInstance.ItemId);

            // Update the view
            viewItem.ItemInstance = itemInstance;
        }
        else
        {
            // Remove unequipped item's saved preferred indicies
            PlayerDataManager.Instance.CurrentLanyardConfiguration.RemovePreferredSlotIndex(viewItem.ItemInstance.ItemId);

            // Refresh the view
            RefreshViewItems();
        }
    }

    private void OnViewItemDragStart(LanyardInventoryViewItemUI viewItem)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        // Every item's OnDrop reads this to tell whether the drag started in this grid.
        ViewItemBeingDragged = viewItem;
    }

    private void OnViewItemDragEnd(LanyardInventoryViewItemUI viewItem)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        ViewItemBeingDragged = null;
    }

    private void OnViewItemDrop(LanyardInventoryViewItemUI viewItem)
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        // Indices are swapped first, so the stored order matches the swapped images.
        PlayerDataManager.Instance.CurrentLanyardConfiguration.SwapPreferredSlotIndex(ViewItemBeingDragged.ItemInstance.ItemId, viewItem.ItemInstance.ItemId);

        // Swap the items between the slots
        ItemInstance itemInstance = ViewItemBeingDragged.ItemInstance;
        
        ViewItemBeingDragged.ItemInstance = viewItem.ItemInstance;
        viewItem.ItemInstance = itemInstance;

        // Cleared here so the dragged item's OnEndDrag sees no active drag.
        ViewItemBeingDragged = null;
    }

    private void OnAvatarViewPress(PropItem propItem)
    {
        // Presses during a character rebuild are ignored, so nothing is unequipped mid-build.
        if (PlayerAPI.Instance.SkinnedMeshCombiner.IsRebuildingCharacter)
        {
            TORBENIADebug.LogWarning("LanyardInventoryViewUI.OnAvatarViewPress - We are currently rebuilding character, ignoring avatar view press - if this happens character building is taking too long and should be looked into.");
            return;
        }

        DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        // Unequip item that was clicked on in the avatar view
        PlayerDataManager.Instance.UnequipItem(propItem.itemId, true, true);

        // Add the preferred indices to the unique preferred indices list for the current configuration
        PlayerDataManager.Instance.CurrentLanyardConfiguration.AppendPreferredSlotIndex(propItem.itemId);

        // Refresh the view
        RefreshViewItems();
    }
    #endregion

    #region Observed Actions / Event Handling
    private void OnNewTabSelected(LanyardConfigurationTabName newTab)
    {
        if (_initialized)
        {
            // When initialised, the current items are saved into the old configuration before
            // switching, and then the new configuration's items are loaded onto the character. On
            // the first selection there is nothing to save, so the chosen configuration takes the
            // items currently worn.
            PlayerDataManager.Instance.SynchCustomisationItemsToCurrentConfiguration();

            PlayerDataManager.Instance.CurrentLanyardConfigurationName = newTab;

            // Update customization items
            PlayerDataManager.Instance.SynchCurrentConfigurationToCustomisationItems();
        }
        else
        {
            PlayerDataManager.Instance.CurrentLanyardConfigurationName = newTab;
            PlayerDataManager.Instance.SynchCustomisationItemsToCurrentConfiguration();
        }

        RefreshViewItems();

        if (!_initialized)
        {
            _initialized = true;
        }
    }

    private void PreparePlayer(bool enable)
    {
        if (PlayerAPI.Instance == null)
        {
            return;
        }

        PlayerAPI.Instance.LanyardAvatarView.ResetCameraTransform();

        if (enable)
        {
            PlayerAPI.Instance.LanyardAvatarView.ShowAvatarView(true);
        }
        else 
        {
            // The snapshot arrives through a callback. The image is stored, the data saved and the
            // avatar view hidden only once the string is ready.
            PlayerAPI.Instance.LanyardAvatarView.SaveImageToPNGBase64String((string avatarImage) => 
            {
                PlayerDataManager.Instance.AvatarImage = avatarImage;
                PlayerDataManager.Instance.SaveUserCustomizationData(true, false, false, false);
                PlayerAPI.Instance.LanyardAvatarView.ShowAvatarView(false);
            });
        }
    }

    private void PrepareLanyardConfigurations(bool enable)
    {
        if (enable)
        {
            PlayerDataManager.Instance.InitialiseLanyardConfigurations();
            // This raises OnNewTabSelected, which performs the first refresh.
            UIManager.Instance.LanyardUIInstance.CurrentTab = PlayerDataManager.Instance.CurrentLanyardConfigurationName;
        }
        else
        {
            // The worn items are saved into the active configuration before finalising.
            PlayerDataManager.Instance.SynchCustomisationItemsToCurrentConfiguration();
            PlayerDataManager.Instance.FinaliseLanyardConfigurations();
        }
    }
    #endregion
}
