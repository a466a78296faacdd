using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Services
{
    // The "come back" reminders LocalNotificationManager keeps on the device.
    [Collection("Engine")]
    public class LocalNotificationTests : IDisposable
    {
        private readonly HashSet<int> _earlier;

        public LocalNotificationTests()
        {
            World.Reset();
            _earlier = new HashSet<int>(EtceteraAndroid.Scheduled.Keys);
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        // The reminders this test's game left pending on the device.
        private List<AndroidNotificationConfiguration> Pending()
        {
            return EtceteraAndroid.Scheduled.Where(n => !_earlier.Contains(n.Key)).Select(n => n.Value).OrderBy(n => n.secondsFromNow).ToList();
        }

        // The app is closed and opened again: a new manager over the same saved preferences.
        private static LocalNotificationManager Relaunch()
        {
            UnityEngine.Object.DestroyImmediate(TORBENIASingleton<LocalNotificationManager>.Instance);
            new GameObject("Relaunched").AddComponent<LocalNotificationManager>().InitLocalNotifications();
            return TORBENIASingleton<LocalNotificationManager>.Instance;
        }

        [Fact]
        public void LoggedInScreenSchedulesTheComebackReminders()
        {
            Game.Boot();
            Game.RegisterGuest();
            Game.CreateCharacter();

            List<AndroidNotificationConfiguration> pending = Pending();
            Assert.Equal(new long[] { 3 * 86400, 7 * 86400 }, pending.Select(n => n.secondsFromNow).ToArray());
            Assert.Equal("Andy needs help at the airport!", pending[0].subtitle);
            Assert.Equal("The planes are waiting for you!", pending[1].subtitle);
        }

        [Fact]
        public void RelaunchReplacesRemindersAndDisablingCancelsThem()
        {
            Game.Boot();
            TORBENIASingleton<LocalNotificationManager>.Instance.InitLocalNotifications();
            List<int> first = EtceteraAndroid.Scheduled.Keys.Where(k => !_earlier.Contains(k)).ToList();
            Assert.Equal(2, first.Count);

            // A second launch keeps one reminder per key: the earlier ones are cancelled.
            LocalNotificationManager manager = Relaunch();
            Assert.Equal(2, Pending().Count);
            Assert.All(first, id => Assert.Contains(id, EtceteraAndroid.Cancelled));

            // Switching them off cancels every reminder; nothing is scheduled while off, nor on the next launch.
            manager.LocalNotificationsEnabled = false;
            Assert.Empty(Pending());
            Assert.Equal(-1, manager.SetNotification("GoodieBag", 86400, "t", "s", "k"));
            Relaunch();
            Assert.Empty(Pending());
        }
    }
}
