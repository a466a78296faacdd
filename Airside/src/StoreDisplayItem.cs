/// <summary>
/// Inventory item that holds a reference to its StoreDisplayHandler.
/// </summary>
public class StoreDisplayItem : InventoryItem
{
    //---------------------------------------------------------------------
    // Public fields
    //---------------------------------------------------------------------

    public StoreDisplayHandler StoreDisplayHandler;
}
