/*
 * Prepares a real-money bundle for export. Verify marks it as a single-use consumable and bundles
 * any non-zero "cn" (Coins) and "AP" (AirportPoints) amounts. It prices the bundle at USDPrice in
 * the "RM" virtual currency and lists each real-currency price, keyed by the currency code's enum
 * name.
 */
using System;
using System.Collections.Generic;
using PlayFab;

public class IAPItem : InventoryItem
{
    public uint USDPrice;
    public List<RealCurrencyPrice> RMPrices;
    public uint Coins;
    public uint AirportPoints;

    protected override void Verify()
    {
        base.Verify();
        Consumable = new Dictionary<string, uint> { { USAGE_COUNT_KEY, 1 } };
        BundleVirtualCurrencies = new Dictionary<string, uint>();
        if (Coins > 0)
        {
            // Zero amounts are left out, so the bundle lists only the currencies it actually
            // grants.
            BundleVirtualCurrencies.Add("cn", Coins);
        }
        if (AirportPoints > 0)
        {
            BundleVirtualCurrencies.Add("AP", AirportPoints);
        }
        VirtualCurrencyPrices = new Dictionary<string, uint> { { "RM", USDPrice } };
        RealCurrencyPrices = new Dictionary<string, uint>();
        foreach (var realCurrency in RMPrices)
        {
            // Add throws if RMPrices holds two entries with the same currency code.
            RealCurrencyPrices.Add(realCurrency.CurrencyCode.ToString(), realCurrency.Price);
        }
    }
}

/// <summary>
/// A price for one real currency; IAPItem keys it by the name of CurrencyCode.
/// </summary>
[System.Serializable]
public class RealCurrencyPrice
{
    public CurrencyCodes CurrencyCode;
    public uint Price;
}
