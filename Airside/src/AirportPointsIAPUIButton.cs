/*
 * Fills an IAP button's reward label with the airport points of the loaded item. When no item
 * loaded, it shows "u/a" and logs a warning.
 */
using System.Globalization;


public class AirportPointsIAPUIButton : IAPButton
{
    public override void LocaliseRewardText()
    {
        base.LocaliseRewardText();

        if (LoadedIapItem == null)
        {
            TORBENIADebug.LogWarning(string.Format("IAP item on {0} is null.", name));
            RewardText.text = "u/a";
            return;
        }
        
        RewardText.text = LoadedIapItem.AirportPoints.ToString(CultureInfo.InvariantCulture);
    }
}
