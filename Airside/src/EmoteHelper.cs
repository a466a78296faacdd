/*
 * Finds emote items under the Resources folder "InventoryItems/Emotes". GetResourcePath builds one
 * item's path from its id, and GetAllResources loads every EmoteItem asset found in that folder.
 */
using UnityEngine;

public static class EmoteHelper
{
    public const string EMOTE_FOLDER_NAME = "Emotes";
    public const string INVENTORY_ITEMS_FOLDER_NAME = "InventoryItems";

    public static string GetResourcePath(string inventoryItemId)
    {
        var emoteResourcePath = string.Format("{0}/{1}/{2}", INVENTORY_ITEMS_FOLDER_NAME, EMOTE_FOLDER_NAME, inventoryItemId);
        return emoteResourcePath;
    }

    public static EmoteItem[] GetAllResources()
    {
        var emoteResources = Resources.LoadAll<EmoteItem>(string.Format("{0}/{1}/", INVENTORY_ITEMS_FOLDER_NAME, EMOTE_FOLDER_NAME));
        return emoteResources;
    }
}
