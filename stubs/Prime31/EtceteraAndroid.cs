// Stand-in for Prime31 Etcetera for Android (Prime31.EtceteraAndroid local notifications and
// AndroidNotificationConfiguration): there is no device tray, so scheduled and cancelled
// notifications are recorded (Scheduled, Cancelled) with the time they would show.
using System.Collections.Generic;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title;
        public string subtitle;
        public string tickerText;
        /// <summary>Id given when scheduled.</summary>
        public int requestCode;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }

    public static class EtceteraAndroid
    {
        private static int _nextId = 1;
        private static readonly Dictionary<int, AndroidNotificationConfiguration> _scheduled = new Dictionary<int, AndroidNotificationConfiguration>();
        private static readonly List<int> _cancelled = new List<int>();

        // What the device would hold (read by tests and the host; not Prime31 API).
        public static IReadOnlyDictionary<int, AndroidNotificationConfiguration> Scheduled => _scheduled;
        public static IReadOnlyList<int> Cancelled => _cancelled;

        /// <summary>Schedules a notification and returns its id.</summary>
        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            int id = _nextId++;
            config.requestCode = id;
            _scheduled[id] = config;
            UnityEngine.Debug.Log($"[Notification] #{id} in {config.secondsFromNow}s: {config.title} - {config.subtitle}");
            return id;
        }

        public static void cancelNotification(int notificationId)
        {
            if (_scheduled.Remove(notificationId)) _cancelled.Add(notificationId);
        }
    }
}
