/// <summary>
/// Serializable record of an item's id, class and UI visibility; CachedDataManager indexes these by
/// ItemId, which is hidden in the inspector.
/// </summary>
[System.Serializable]
public class InventoryItemProxy
{
    public InventoryItemProxy(string itemId, InventoryHelpers.InventoryItemClass itemClass, bool showInUI)
    {
        ItemId = itemId;
        ItemClass = itemClass;
        ShowInUI = showInUI;
    }

    [UnityEngine.HideInInspector]
    public string ItemId;
    public InventoryHelpers.InventoryItemClass ItemClass;
    public bool ShowInUI;
}
