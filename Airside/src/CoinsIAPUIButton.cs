/*
 * Fills an IAP button's reward label with the coin amount of the loaded item. When the item failed
 * to load, it shows "u/a" and logs a warning.
 */
using System.Globalization;
using UnityEngine;



public class CoinsIAPUIButton : IAPButton
{
    public override void LocaliseRewardText()
    {
        base.LocaliseRewardText();

        if (LoadedIapItem == null)
        {
            TORBENIADebug.LogWarning(string.Format("Coins item on {0} is null.", name));
            RewardText.text = "u/a";
            return;
        }
        
        RewardText.text = LoadedIapItem.Coins.ToString(CultureInfo.InvariantCulture);
    }
}
