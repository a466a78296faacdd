/*
 * Inventory item that carries a colour to apply to either skin or hair.
 */
using PlayFab;
using UnityEngine;

public class BodyColorItem : InventoryItem
{
    public enum ColourBodyParts
    {
        Skin,
        Hair
    }

    public Color bodyColor;
    public ColourBodyParts colouredBodyPart;
}
