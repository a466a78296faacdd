/*
 * Schedules Android local notifications through Prime31's EtceteraAndroid and tracks them in
 * PlayerPrefs, storing each notification's platform ID under "LN" plus its key and the list of
 * active keys as one comma-joined string. InitLocalNotifications runs once: it reads the enabled
 * flag, which defaults to on, loads the saved key list, and then schedules two comeback reminders
 * again. Scheduling a key first cancels any earlier notification stored for it, so each key keeps
 * at most one ID. SetNotification and the cancel methods use the key list created by
 * LoadNotifications, so initialisation has to come first.
 */
using System.Collections.Generic;
using Prime31;
using UnityEngine;

/// <summary>
/// Manages the setting and cancelation of local notifications
/// </summary>
public class LocalNotificationManager : TORBENIASingleton<LocalNotificationManager>
{
	#region Constants

	// Local Notification Player Pref Handling
	private const string LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX = "LN";
	/// <summary>
	/// Its value is the active keys joined by commas, such as "Comeback1,Comeback2".
	/// </summary>
	private const string LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS = "LNKEYS";

	private const string COMEBACK_1_KEY = "Comeback1";
	private const string COMEBACK_1_TITLE = "LocalNotification_ComeBack1_Title";
	private const string COMEBACK_1_SUBTITLE = "LocalNotification_ComeBack1_SubTitle";
	private const string COMEBACK_1_TICKER = "LocalNotification_ComeBack1_Ticker";

	private const string COMEBACK_2_KEY = "Comeback2";
	private const string COMEBACK_2_TITLE = "LocalNotification_ComeBack2_Title";
	private const string COMEBACK_2_SUBTITLE = "LocalNotification_ComeBack2_SubTitle";
	private const string COMEBACK_2_TICKER = "LocalNotification_ComeBack2_Ticker";

	private const string PLAYERPREFS_LOCALNOTIFICATION = "LocalNotifications";

	#endregion // Constants

	#region Private Member Variables

	private List<string> _notificationKeys;
	private bool _localNotficationsEnabled;
	/// <summary>
	/// Guards InitLocalNotifications so that later calls do nothing.
	/// </summary>
	private bool _localNotificationInit;

	#endregion // Private Member Variables

	#region Properties

	/// <summary>
	/// Gets a value indicating whether local notifications enabled.
	/// </summary>
	/// <value><c>true</c> if local notifications enabled; otherwise, <c>false</c>.</value>
	public bool LocalNotificationsEnabled 
	{
		get { return _localNotficationsEnabled; }
		set 
		{
			_localNotficationsEnabled = value;
			PlayerPrefs.SetInt(PLAYERPREFS_LOCALNOTIFICATION, value ? 1 : 0);
			// Disabling cancels everything already scheduled, while enabling again schedules
			// nothing until SetNotification is called.
			if(value == false) CancelAllNotifications();
		}
	}
	
	#endregion // Properties

	#region Public Methods

	/// <summary>
	/// Inits the local notifications.
	/// </summary>
	public void InitLocalNotifications()
	{
		if(_localNotificationInit) return;
		_localNotificationInit = true;

		// Set Local Notification settings
		if(PlayerPrefs.HasKey(PLAYERPREFS_LOCALNOTIFICATION) == false)
		{
			// On first run, with no stored setting, notifications start enabled.
			PlayerPrefs.SetInt(PLAYERPREFS_LOCALNOTIFICATION, 1);
		}
		_localNotficationsEnabled = PlayerPrefs.GetInt(PLAYERPREFS_LOCALNOTIFICATION) == 1;

		// Load all active notifications
		LoadNotifications();

		// Set all required notifications
		SetNotification(COMEBACK_1_KEY, 3.0 * GameSettings.LOCALNOTIFICATION_COMEBACKTIMER_TIMESPAN.TotalSeconds, LocalisationManager.Instance.GetTermTranslation(COMEBACK_1_TITLE), LocalisationManager.Instance.GetTermTranslation(COMEBACK_1_SUBTITLE), LocalisationManager.Instance.GetTermTranslation(COMEBACK_1_TICKER));
		// The reminders fire at 3 and 7 times the configured timespan; with a one-day timespan
		// that is 259200 and 604800 seconds.
		SetNotification(COMEBACK_2_KEY, 7.0 * GameSettings.LOCALNOTIFICATION_COMEBACKTIMER_TIMESPAN.TotalSeconds, LocalisationManager.Instance.GetTermTranslation(COMEBACK_2_TITLE), LocalisationManager.Instance.GetTermTranslation(COMEBACK_2_SUBTITLE), LocalisationManager.Instance.GetTermTranslation(COMEBACK_2_TICKER));
	}

	/// <summary>
	/// Sets the notification.
	/// </summary>
	/// <param name="key">Key.</param>
	/// <param name="delayInSeconds">Delay in seconds.</param>
	/// <param name="title">Title.</param>
	/// <param name="subtitle">Subtitle.</param>
	/// <param name="ticker">Ticker.</param>
	public int SetNotification(string key, double delayInSeconds, string title, string subtitle, string ticker)
	{
		// -1 is what the caller receives when notifications are disabled.
		int notificationID = -1;
		if(_localNotficationsEnabled == false) 
		{
			TORBENIADebug.Log("[LNM:c] LocalNotificationManager.SetNotification - Notifications are Disabled");
			return notificationID;
		}
		
		// Cancelling removes the key from the list and from prefs, so the Add below does not
		// duplicate a key that had a stored ID.
		bool hasBeenCanceled = CancelNotification(key);
		
		// The cast to long drops any fractional seconds of the delay.
		notificationID = EtceteraAndroid.scheduleNotification(new AndroidNotificationConfiguration((long)delayInSeconds, title, subtitle, ticker));
		
		// Storing the ID is what lets CancelNotification find this notification later, including
		// after a restart.
		PlayerPrefs.SetInt(LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key, notificationID);
		_notificationKeys.Add(key);
		
		SaveLocalNotificationKeys();
		
		TORBENIADebug.LogFormat("[LNM:c] LocalNotificationManager.SetNotification - Set Notification with key {0}, new notification id {1}, previously existed {2}", key, notificationID, hasBeenCanceled);

		return notificationID;
	}

	/// <summary>
	/// Cancels all notifications.
	/// </summary>
	public void CancelAllNotifications()
	{
		// Iterates over a copy because CancelNotification removes keys from _notificationKeys
		// during the loop.
		List<string> localKeys = new List<string>(_notificationKeys);
		TORBENIADebug.LogFormat("[LNM:c] LocalNotificationManager.CancelAllNotifications - Cancelling {0} Notifications", localKeys.Count);
		for(int i = 0; i < localKeys.Count; i++)
		{
			CancelNotification(localKeys[i]);
		}
	}

	#endregion // Public Methods

	#region Private Methods

	/// <summary>
	/// Loads the notifications.
	/// </summary>
	private void LoadNotifications()
	{
		// Make list of local notifications
		if(PlayerPrefs.HasKey(LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS))
		{
			// Splitting on commas means keys must not contain a comma.
			_notificationKeys = new List<string>(PlayerPrefs.GetString(LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS).Split(','));
		}
		else
		{
			_notificationKeys = new List<string>();
		}
		
		TORBENIADebug.LogFormat("[LNM:c] LocalNotificationManager.LoadNotifications - Loaded Notification Count : {0}", _notificationKeys.Count);
	}

	/// <summary>
	/// Cancels the notification.
	/// </summary>
	/// <returns><c>true</c>, if notification was canceled, <c>false</c> otherwise.</returns>
	/// <param name="key">Key.</param>
	private bool CancelNotification(string key)
	{
		// A key counts as scheduled only if its ID entry exists; without it nothing is cancelled
		// and the list is left as it is.
		if(PlayerPrefs.HasKey(LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key))
		{
			int notificationID = PlayerPrefs.GetInt(LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key);
			PlayerPrefs.DeleteKey(LOCAL_NOTIFICATION_PLAYER_PREF_PREFIX + key);
			_notificationKeys.Remove(key);
			EtceteraAndroid.cancelNotification(notificationID);
			TORBENIADebug.LogFormat("[LNM:c] LocalNotificationManager.CancelNotification - Cancelling Notification {0}", key);
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Saves the local notification keys.
	/// </summary>
	private void SaveLocalNotificationKeys()
	{
		System.Text.StringBuilder data = new System.Text.StringBuilder();
		for(int i = 0; i < _notificationKeys.Count; i++)
		{
			data.AppendFormat("{0},", _notificationKeys[i]);
		}
		// Removes the trailing comma from the last AppendFormat, so "Comeback1,Comeback2," becomes
		// "Comeback1,Comeback2".
		data.Remove(data.Length - 1, 1);
		PlayerPrefs.SetString(LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS, data.ToString());
		TORBENIADebug.LogFormat("[LNM:c] LocalNotificationManager.SaveLocalNotificationKeys - Notificaiton key {0}, data {1}", LOCAL_NOTIFICATION_PLAYER_PREF_ACTIVE_KEYS, data.ToString());
	}
	
	#endregion // Private Methods
}
