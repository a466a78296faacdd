/*
 * Sends named custom events to Unity Analytics and logs whether each send succeeded.
 * AnalyticsConstants keeps the event and parameter names as shared static strings.
 * AnalyticsManager registers itself as a static instance in Awake, sends one start event carrying
 * the app version in Start, and lets other code send events through SendCustomEvent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsConstants
{
    /// <summary>
    /// Used as a parameter key, not an event name: Start pairs it with Application.version.
    /// </summary>
    public static string AppVersion = "AppVersion";
    public static string AppStartediOs = "AppStartediOS";
    public static string AppStartedAndroid = "AppStartedAndroid";
    public static string SuccessLogin = "SuccessLogin";
    public static string LoginSource = "LoginSource";
    public static string ClaimedGoodyBag = "ClaimedGoodyBag";
    public static string RoomIndex = "RoomIndex";
    public static string RoomTransition = "RoomTransition";
    // Earnings.
    public static string EarnedAPs = "EarnedAPs";
    public static string EarnedCoins = "EarnedCoins";
    public static string EarnedVc = "EarnedVirtualCurrency";
    public static string SpentCoins = "SpentCoins";
    // Purchases.
    public static string PurchaseFromStore = "PurchaseFromStore";
    public static string PurchaseFromVendingMachine = "PurchaseFromVendingMachine";
    public static string IosSku = "IosSku";
    public static string AndroidSku = "AndroidSku";
    public static string FinishedPurchase = "FinishedPurchase";
    public static string SuccessiOsPurchase = "SuccessiOsPurchase";
    public static string SuccessAndroidPurchase = "SuccessAndroidPurchase";
    public static string StartPurchaseAttempt = "StartPurchaseAttempt";

    public static string StartedCharacterCreation = "StartedCharacterCreation";
    public static string FinishedCharacterCreation = "FinishedCharacterCreation";

    public static string BGGamePoints = "BaggageGamePoints";
    public static string FinishedBgGame = "FinisedBaggageGame";

    public static string RemovedFriend = "RemovedFriend";
    public static string SentFriendRequest = "SentFriendRequest";
    public static string AcceptedFriendRequest = "AcceptedFriendRequest";
    public static string DeclinedFriendRequest = "DeclinedFriendRequest";

    public static string SendPhraseChatMessage = "SendPhraseChatMessage";
}

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Set by Awake with no guard, so if several managers exist, the last one to wake is the
    /// instance; Instance returns null before any Awake has run.
    /// </summary>
    private static AnalyticsManager _instance;

    public static AnalyticsManager Instance
    {
        get { return _instance; }
    }

    public void Awake()
    {
        _instance = this;
    }

    public void Start()
    {
        // The payload holds exactly one entry, the AppVersion key mapped to Application.version.
        SendCustomEvent(AnalyticsConstants.AppStartedAndroid, new Dictionary<string, object> { { AnalyticsConstants.AppVersion, Application.version } });
    }

    public void SendCustomEvent(string eventName, IDictionary<string, object> data)
    {
        // Any result other than Ok is only logged as a warning together with the result value;
        // nothing is retried or thrown, so callers cannot tell whether the event was sent.
        var result = Analytics.CustomEvent(eventName, data);
        if (result == AnalyticsResult.Ok)
        {
            TORBENIADebug.Log(string.Format("AnalyticsManager.SendCustomEvent() - Success sending {0}.", eventName));
        }
        else
        {
            TORBENIADebug.LogWarning(string.Format("AnalyticsManager.SendCustomEvent() - Failed sending {0} - {1}.", eventName, result));
        }
    }
}
