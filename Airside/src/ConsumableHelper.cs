/// <summary>
/// Builds the Resources path of a consumable item from its id: id "x" gives
/// "InventoryItems/Consumables/x".
/// </summary>
public static class ConsumableHelper
{
    public const string EMOTE_FOLDER_NAME = "Consumables";
    public const string INVENTORY_ITEMS_FOLDER_NAME = "InventoryItems";

    public static string GetResourcePath(string inventoryItemId)
    {
        var consumableResourcePath = string.Format("{0}/{1}/{2}", INVENTORY_ITEMS_FOLDER_NAME, EMOTE_FOLDER_NAME, inventoryItemId);
        return consumableResourcePath;
    }
}
