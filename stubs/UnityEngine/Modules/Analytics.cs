// Stand-in for the Unity engine (UnityEngine.Analytics): a custom event is accepted and kept in memory; nothing leaves the machine.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        static readonly List<KeyValuePair<string, IDictionary<string, object>>> sent = new List<KeyValuePair<string, IDictionary<string, object>>>();

        // The events accepted so far, oldest first (read by tests; not Unity API).
        public static KeyValuePair<string, IDictionary<string, object>>[] Sent
        {
            get { lock (sent) return sent.ToArray(); }
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            lock (sent) sent.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData == null ? null : new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }
    }

    public enum AnalyticsResult { Ok = 0 }
}
