/*
 * Holds inspector-assigned costume and item-proxy arrays and indexes them into dictionaries keyed
 * by costume name and item id, reached through a static Instance set in Awake. Awake creates the
 * dictionaries empty and Start fills them, so any lookup made before Start finds nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class CachedDataManager : MonoBehaviour
{
    public static CachedDataManager Instance;

    public Costume[] Costumes;
    public InventoryItemProxy[] InventoryItemProxies;

    public Dictionary<string, Costume> CostumesDictionary { get; private set; }
    public Dictionary<string, InventoryItemProxy> InventoryItemProxiesDictionary { get; private set; }

    private void Awake()
    {
        Instance = this;
        CostumesDictionary = new Dictionary<string, Costume>();
        InventoryItemProxiesDictionary = new Dictionary<string, InventoryItemProxy>();
    }

    public void Start()
    {
        foreach (var costume in Costumes)
        {
            // Dictionary.Add throws on a repeated key, so costume names must be unique; the same
            // holds for proxy item ids below.
            CostumesDictionary.Add(costume.CostumeName, costume);
        }

        foreach(var proxy in InventoryItemProxies)
        {
            InventoryItemProxiesDictionary.Add(proxy.ItemId, proxy);
        }
    }
}
