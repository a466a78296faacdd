/*
 * Serializable costume record: a name, the item ids that belong to it, and which of those are
 * unlocked, starting empty.
 */
using System.Collections.Generic;

[System.Serializable]
public class Costume
{
    public Costume(string costumeName, List<string> items)
    {
        CostumeName = costumeName;
        ItemIds = items;
        UnlockedItems = new List<string>();
    }

    public string CostumeName;
    public List<string> ItemIds;
    public List<string> UnlockedItems;
}
