
/// <summary>
/// Store display item with no members of its own; everything comes from StoreDisplayItem.
/// </summary>
public class BodyItem : StoreDisplayItem
{
}
