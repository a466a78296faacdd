/*
 * Applies server-supplied appearance data to the SkinnedMeshCombiner on the same object. Hair and
 * skin colors are loaded from Resources and applied straight away. For worn items, it first works
 * out which item classes to remove by comparing the data with the combiner's equippedBodyItems,
 * then which item ids are not yet equipped. The combiner's RebuildCharacter coroutine starts only
 * if either check reports a change. OnEnable must have cached the combiner before
 * LoadDataToRebuildCharacter is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(SkinnedMeshCombiner))]
public class CharacterBuilder : MonoBehaviour
{
    private SkinnedMeshCombiner _skinnedMeshCombiner; //the skinned mesh combiner on this gameobject

    private void OnEnable()
    {
        // The combiner is looked up only once; later enables reuse the cached reference.
        if (_skinnedMeshCombiner == null)
        {
            _skinnedMeshCombiner = this.CheckComponentExists<SkinnedMeshCombiner>();
        }
    }

    // Rebuilds the character based on server data
    public void LoadDataToRebuildCharacter(CharacterVisualData characterVisualData)
    {
        // hair color
        string hairColorItemResourcePath = InventoryHelpers.GetCustomisationResourcePath(characterVisualData.HairColorItemId);
        // A missing color resource is only logged; the other color and the item steps still run.
        var hairColorItem = Resources.Load<BodyColorItem>(hairColorItemResourcePath);
        if (hairColorItem == null)
        {
            TORBENIADebug.LogFormat("CharacterBuilder.LoadDataToRebuildCharacter - Hair Color Not Found : {0}", characterVisualData.HairColorItemId);
        }
        else
        {
            _skinnedMeshCombiner.UpdateHairColor(hairColorItem.bodyColor);
        }

        // skin color
        string skinColorItemResourcePath = InventoryHelpers.GetCustomisationResourcePath(characterVisualData.SkinColorItemId);
        var skinColorItem = Resources.Load<BodyColorItem>(skinColorItemResourcePath);
        if (skinColorItem == null)
        {
            TORBENIADebug.LogFormat("CharacterBuilder.LoadDataToRebuildCharacter - Skin Color Not Found : {0}", characterVisualData.SkinColorItemId);
        }
        else
        {
            _skinnedMeshCombiner.UpdateSkinTone(skinColorItem.bodyColor);
        }

        List<BodyItem> updatedBodyItems;
        List<PropItem> updatedPropItems;
        List<InventoryHelpers.InventoryItemClass> removedPropItemClasses;
        bool shouldRebuild = ShouldRebuildCharacter(characterVisualData, out updatedBodyItems, out updatedPropItems, out removedPropItemClasses);
        if (shouldRebuild)
        {
            // Runs as a coroutine, so the rebuild may finish in later frames, after this method
            // has returned.
            StartCoroutine(_skinnedMeshCombiner.RebuildCharacter(updatedBodyItems, updatedPropItems, removedPropItemClasses));
        }
    }

    private bool ShouldRebuildCharacter(CharacterVisualData characterVisualData, out List<BodyItem> updateBodyItems, out List<PropItem> updatePropItems, out List<InventoryHelpers.InventoryItemClass> removedPropItemClasses)
    {
        updateBodyItems = new List<BodyItem>();
        updatePropItems = new List<PropItem>();
        removedPropItemClasses = new List<InventoryHelpers.InventoryItemClass>();

        bool shouldRebuildCharacter = false;

        // Order matters here. CheckIfUnequipping fills removedPropItemClasses, and NeedToLoadItem
        // then reads that list to skip those classes. Because |= does not short-circuit, the equip
        // check always runs, even when unequipping was already found.
        shouldRebuildCharacter = CheckIfUnequipping(characterVisualData, removedPropItemClasses);

        shouldRebuildCharacter |= CheckIfSwappingOrEquipping(characterVisualData, updateBodyItems, updatePropItems, removedPropItemClasses);

        return shouldRebuildCharacter;
    }

    private bool CheckIfSwappingOrEquipping(CharacterVisualData characterVisualData, List<BodyItem> updateBodyItems, List<PropItem> updatePropItems, List<InventoryHelpers.InventoryItemClass> removedPropItemClasses)
    {
        bool swappedEquipping = false;

        foreach (var itemId in characterVisualData.CustomisationItemIds)
        {
            if (NeedToLoadItem(itemId.Key, itemId.Value, removedPropItemClasses))
            {
                swappedEquipping = true;

                // The item class decides the list: slot classes go to body items and prop classes
                // go to props. Any other class is logged and skipped, yet swappedEquipping has
                // already been set to true. A failed Resources.Load adds null to the list.
                if (InventoryHelpers.SlotItemValues.Contains(itemId.Key))
                {
                    updateBodyItems.Add(Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(itemId.Value)));
                }
                else if (InventoryHelpers.PropItemValues.Contains(itemId.Key))
                {
                    updatePropItems.Add(Resources.Load<PropItem>(InventoryHelpers.GetCustomisationResourcePath(itemId.Value)));
                }
                else
                {
                    TORBENIADebug.Log("CharacterBuilder.AnItemHasBeenEquippedOrSwapped - Invalid inventory item type.");
                }
            }
        }

        return swappedEquipping;
    }

    private bool CheckIfUnequipping(CharacterVisualData characterVisualData, List<InventoryHelpers.InventoryItemClass> removedPropItemClasses)
    {
        bool unequipping = false;

        // Check is unequipping
        var bodyItemKeyCount = _skinnedMeshCombiner.equippedBodyItems.Count;
        // Counts only the server entries that carry a non-empty id.
        int currentBodyItemKeyCount = 0;
        foreach (var itemId in characterVisualData.CustomisationItemIds)
        {
            if (string.IsNullOrEmpty(itemId.Value) == false)
                currentBodyItemKeyCount++;
        }

        // The test is >=, so equal counts also count as unequipping. For example, 3 equipped items
        // and 3 non-empty server ids give true. The loop below then adds only the classes that are
        // really absent or empty, and if it finds none the method still returns true, which forces
        // a rebuild.
        if (bodyItemKeyCount >= currentBodyItemKeyCount)
        {
            unequipping = true;

            // find out which item is the one unequipped
            foreach (var existItem in _skinnedMeshCombiner.equippedBodyItems)
            {
                // A cached class counts as removed when the server data lacks its key or maps it
                // to a null or empty id.
                if (!characterVisualData.CustomisationItemIds.ContainsKey(existItem.Key) ||  // cached item not exist in server
                    (characterVisualData.CustomisationItemIds.ContainsKey(existItem.Key) && string.IsNullOrEmpty(characterVisualData.CustomisationItemIds[existItem.Key]))) // exist but with empty data
                {
                    removedPropItemClasses.Add(existItem.Key);
                }
            }
        }
        return unequipping;
    }

    private bool NeedToLoadItem(InventoryHelpers.InventoryItemClass itemClass, string itemId, List<InventoryHelpers.InventoryItemClass> removedPropItemClasses)
    {
        // already should be removed according to server data 
        if (removedPropItemClasses.Contains(itemClass))
        {
            return false;
        }

        // no id, don't need to load.
        if (string.IsNullOrEmpty(itemId))
        {          
            return false;
        }

        // If a body item is already equipped, don't load it
        foreach (var equippedItemId in _skinnedMeshCombiner.equippedBodyItems.Values)
        {
            // Compares case-insensitively against every equipped id in any class, so an id already
            // worn anywhere is not reloaded.
            if (string.Compare(itemId, equippedItemId, true) == 0)
            {
                return false;
            }
        }

        return true;
    }
}
