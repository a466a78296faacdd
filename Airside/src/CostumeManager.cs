using PlayFab.ClientModels;

/// <summary>
/// Answers questions about the costume sets: a set is the list of items in
/// CachedDataManager's costumes, and the player owns an item when it is in the inventory
/// PlayerDataManager holds. It keeps no state of its own, so one instance serves the whole game.
/// </summary>
public class CostumeManager
{
    private static readonly CostumeManager _instance = new CostumeManager();

    public static CostumeManager Instance { get { return _instance; } }

    private CostumeManager() { }

    /// <summary>
    /// True when the player's inventory holds every item of the named costume set. An unknown set,
    /// or an inventory not loaded yet, gives false.
    /// </summary>
    public bool HasFullSetPurchased(string costumeSetName)
    {
        Costume costume;
        if (string.IsNullOrEmpty(costumeSetName) ||
            CachedDataManager.Instance == null ||
            !CachedDataManager.Instance.CostumesDictionary.TryGetValue(costumeSetName, out costume))
        {
            TORBENIADebug.LogWarningFormat("CostumeManager.HasFullSetPurchased - Unknown costume set '{0}'.", costumeSetName);
            return false;
        }

        if (PlayerDataManager.Instance == null || PlayerDataManager.Instance.AllInventoryItems == null)
        {
            return false;
        }

        foreach (string itemId in costume.ItemIds)
        {
            ItemInstance ownedItem = PlayerDataManager.Instance.GetInventoryItemById(itemId);
            if (ownedItem == null)
            {
                return false;
            }
        }

        return true;
    }
}
