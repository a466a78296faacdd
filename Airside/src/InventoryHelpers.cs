/*
 * Static helpers for inventory item classes and their resource locations. The InventoryItemClass
 * enum is grouped into new lists by category: slots, props, colours, chat packs and consumables,
 * with the customisation list being slots followed by props. The path helpers build
 * Resources-relative paths for IAP and customisation items and a full asset-database path to an
 * item prefab. GetIconForItemById loads a customisation item through its resource path to read its
 * icon.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public static class InventoryHelpers
{
    public enum InventoryItemClass
    {
        None = 0,
        ChatPack,
        Crown,
        Face,
        Feet,
        HairColor,
        Hands,
        Legs,
        SkinColor,
        Torso,
        LeftHandProp,
        RightHandProp,
        FaceProp,
        BackProp,
        Emote,
        Consumable,
        /// <summary>
        /// IAP is fixed at 99, while the other members take 1 to 15 in order after None = 0.
        /// Inserting a member before Consumable renumbers the ones after it but leaves IAP
        /// unchanged.
        /// </summary>
        IAP = 99
    }

    public const string IAP_FOLDER_NAME = "IAP";
    public const string ASSETS_FOLDER = "Assets";
    public const string PREFAB_EXTENSION = ".prefab";
    public const string RESOURCES_FOLDER = "Resources";
    public const string CUSTOMISATIONS_FOLDER_NAME = "Customisations";
    public const string INVENTORY_ITEMS_FOLDER_NAME = "InventoryItems";

    public static string GetIapResourcePath(string inventoryItemId)
    {
        // For example, the id "abc" gives "InventoryItems/IAP/abc", with no extension, as
        // Resources.Load paths expect.
        string assetPath = string.Format("{0}/{1}/{2}", INVENTORY_ITEMS_FOLDER_NAME, IAP_FOLDER_NAME, inventoryItemId);
        return assetPath;
    }

    public static string GetCustomisationResourcePath(string inventoryItemId)
    {
        // The folder is the second underscore-separated part of the id: "cust_Torso_01" maps to
        // InventoryItems/Customisations/Torso/cust_Torso_01. An id with no underscore throws
        // IndexOutOfRangeException.
        var splitId = inventoryItemId.Split('_');
        var prefix = splitId[1];
        string assetPath = string.Format("{0}/{1}/{2}/{3}", INVENTORY_ITEMS_FOLDER_NAME, CUSTOMISATIONS_FOLDER_NAME, prefix, inventoryItemId);
        return assetPath;
    }

    public static string GetFullAssetPath(InventoryItem inventoryItem)
    {
        // Here the folder comes from the enum name of itemClass, and the path starts at Assets and
        // ends in .prefab; Torso with id "x" gives
        // Assets/Resources/InventoryItems/Customisations/Torso/x.prefab.
        string assetDatabasePath = string.Format("{0}/{1}/{2}/{3}/{4}/{5}{6}", ASSETS_FOLDER, RESOURCES_FOLDER, INVENTORY_ITEMS_FOLDER_NAME,
            CUSTOMISATIONS_FOLDER_NAME, inventoryItem.itemClass, inventoryItem.itemId, PREFAB_EXTENSION);
        return assetDatabasePath;
    }

    /// <summary>
    /// Enum.Parse here is case-sensitive and also accepts numeric strings, so "3" gives Face. Any
    /// failure, including null input, sets None and returns false.
    /// </summary>
    public static bool TryParse(string itemClassStr, out InventoryItemClass itemClass)
    {
        var result = false;
        try
        {
            itemClass = (InventoryItemClass)System.Enum.Parse(typeof(InventoryItemClass), itemClassStr);
            result = true;
        }
        catch
        {
            itemClass = InventoryItemClass.None;
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Each of these getters builds a new list on every call, so callers can change the result
    /// without affecting later calls.
    /// </summary>
    public static List<InventoryItemClass> CustomisationItemValues{
        get
        {
            var items = new List<InventoryItemClass>();
            items.AddRange(SlotItemValues);
            items.AddRange(PropItemValues);
            return items;
        }
    }

    public static List<InventoryItemClass> SlotItemValues
    {
        get
        {
            var items = new List<InventoryItemClass>{
                InventoryItemClass.Crown,
                InventoryItemClass.Face,
                InventoryItemClass.Feet,
                InventoryItemClass.Hands,
                InventoryItemClass.Legs,
                InventoryItemClass.Torso
            };
            return items;
        }
    }

    public static List<InventoryItemClass> PropItemValues
    {
        get
        {
            var items = new List<InventoryItemClass>{
                InventoryItemClass.LeftHandProp,
                InventoryItemClass.RightHandProp,
                InventoryItemClass.FaceProp,
                InventoryItemClass.BackProp
            };
            return items;
        }
    }

    public static List<InventoryItemClass> ColorCustomizationInventoryItemValues
    {
        get
        {
            var items = new List<InventoryItemClass>{
                InventoryItemClass.HairColor,
                InventoryItemClass.SkinColor
            };
            return items;
        }
    }

    public static List<InventoryItemClass> ChatPackInventoryItemValues
    {
        get
        {
            var items = new List<InventoryItemClass>{
                InventoryItemClass.ChatPack
            };
            return items;
        }
    }

    public static List<InventoryItemClass> ConsumableInventoryItemValues
    {
        get
        {
            var items = new List<InventoryItemClass>{
                InventoryItemClass.Consumable
            };
            return items;
        }
    }

    public static Sprite GetIconForItemById(string itemId)
    {
        // Loads the InventoryItem component from the prefab at the resource path. If nothing is
        // found, Resources.Load returns null and reading Icon throws.
        InventoryItem item = Resources.Load<InventoryItem>(GetCustomisationResourcePath(itemId));
        return item.Icon;
    }
}
