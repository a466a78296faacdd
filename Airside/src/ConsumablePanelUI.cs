/*
 * Panel of consumable buttons. Showing it through Toggle first refreshes
 * CurrentConsumableInventoryItems from PlayerDataManager, which every ConsumableMenuItemUI reads
 * in UpdateButton. On the first show it also builds one button per displayable consumable in the
 * cached catalog. Hiding only deactivates the GameObject.
 */
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsumablePanelUI : ButtonControlledScrollablePanel
{
    public List<ItemInstance> CurrentConsumableInventoryItems { get; private set; }

    public bool Toggle
    {
        get { return gameObject.GetActive(); }
        set
        {
            if (value)
            {
                //refresh list
                CurrentConsumableInventoryItems = PlayerDataManager.Instance.ConsumableInventoryItems;

                // Buttons are built only once, and later shows only refresh the inventory list.
                if (!Loaded)
                {
                    Populate(InventoryHelpers.InventoryItemClass.Consumable);
                    Loaded = true;
                }
            }

            // Activation comes after the list refresh, because the child buttons' OnEnable calls
            // UpdateButton, which reads the new list.
            gameObject.SetActive(value);
        }
    }

    protected override void Populate(InventoryHelpers.InventoryItemClass inventoryClass)
    {
        // Populate the Catalog 
        var query = VersionManager.Instance.CachedCatalogData.FindAll(p => string.Compare(p.ItemClass, ((int)inventoryClass).ToString(), ignoreCase: true) == 0);
        // Catalog keeps the ids of entries whose ItemClass equals the enum's integer value as
        // text, compared case-insensitively.
        Catalog = new List<string>();
        for (int index = 0; index < query.Count; index++)
        {
            Catalog.Add(query[index].ItemId);
        }

        // ScrollStep is based on every matched catalog entry, including entries that get no button
        // below.
        base.Populate(inventoryClass);

        for (var i = 0; i < Catalog.Count; ++i)
        {
            //parse asset
            var resourcePath = ConsumableHelper.GetResourcePath(Catalog[i]);
            var consumable = Resources.Load<ConsumableItem>(resourcePath);

            // Entries with no resource asset, or whose asset has ShowInUI off, get no button.
            if (consumable == null || consumable.ShowInUI == false)
                continue;

            //instantiate
            var newMenuItemUI = Instantiate(ButtonTemplate).GetComponent<ConsumableMenuItemUI>();
            newMenuItemUI.transform.SetParent(ContentTransform);
            // Scale is reset to one after reparenting so the new parent's scale does not distort
            // the button.
            newMenuItemUI.transform.localScale = Vector3.one;

            //store data
            newMenuItemUI.Id = Catalog[i];
            newMenuItemUI.CollisionType = consumable.CollisionType;

            //set icon
            newMenuItemUI.GetComponent<Button>().image.sprite = consumable.Icon;

            //rename
            newMenuItemUI.name = consumable.name;
        }
    }
}
