/// <summary>
/// Real-money currencies an item can be priced in. Each member's name is its ISO 4217 code, the
/// key of the price in the catalog.
/// </summary>
public enum CurrencyCodes
{
    USD,
    EUR,
    GBP
}
