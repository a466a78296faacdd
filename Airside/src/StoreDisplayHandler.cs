/*
 * Holds a sprite renderer that marks an item as already purchased.
 */
using UnityEngine;

public class StoreDisplayHandler : MonoBehaviour 
{
    public SpriteRenderer AlreadyPurchasedTick;
}
