/*
 * Drives ParentViewManager's requests against a local ParentView service, which each test starts
 * at RootUrl with HashKey and stops afterwards. Each request hands its result to a callback. The
 * test stores that result in a local and uses Game.Until to run frames until it arrives, then
 * checks IsSuccessful or the error code.
 */
using System;
using TORBENIA.Airside.UnityCommonCode.Managers;
using TORBENIA.Airside.UnityCommonCode.Model;
using UnityEngine;
using Xunit;

namespace Airside.Tests.CommonCode
{
    /// <summary>
    /// Belongs to the Engine collection, so these tests run one at a time alongside the other tests
    /// that reset the static engine world.
    /// </summary>
    [Collection("Engine")]
    public class ParentViewManagerTests : IDisposable
    {
        private const string RootUrl = "http://localhost:48090/";
        private const string HashKey = "test-key";

        public ParentViewManagerTests()
        {
            UnityRuntime.Reset();
            ParentViewService.Reset();
            ParentViewService.Start(RootUrl, HashKey);
        }

        public void Dispose()
        {
            // Stopping the service frees its port for the next test's Start.
            ParentViewService.Stop();
            UnityRuntime.Reset();
        }

        [Fact]
        public void ConsentRequestThenReminderAnsweredByService()
        {
            var manager = new GameObject("ParentView").AddComponent<ParentViewManager>();

            GenerateInitialRequestResult initial = null;
            // The reminder that follows names the same player, P1, that this consent request was
            // made for.
            manager.GenerateInitialRequest(RootUrl, HashKey, "parent@example.com", "P1", "Pilot", r => initial = r);
            Game.Until(() => initial != null);
            Assert.True(initial.IsSuccessful, initial.ToString());

            ParentViewRequestResult reminder = null;
            manager.DaysLeftReminderRequest(RootUrl, HashKey, "P1", 3, r => reminder = r);
            Game.Until(() => reminder != null);
            Assert.True(reminder.IsSuccessful, reminder.ToString());
        }

        [Fact]
        public void WrongKeyAndUnknownPlayerAreFailures()
        {
            var manager = new GameObject("ParentView").AddComponent<ParentViewManager>();

            ParentViewRequestResult wrongKey = null;
            // Only the key differs from the one the service was started with.
            manager.DeleteUserRequest(RootUrl, "other-key", "P1", r => wrongKey = r);
            Game.Until(() => wrongKey != null);
            Assert.False(wrongKey.IsSuccessful);

            ParentViewRequestResult unknown = null;
            manager.NewUsernameReminderRequest(RootUrl, HashKey, "nobody", r => unknown = r);
            Game.Until(() => unknown != null);
            Assert.False(unknown.IsSuccessful);
        }

        [Fact]
        public void TransportFailureGivesCode100()
        {
            var manager = new GameObject("ParentView").AddComponent<ParentViewManager>();

            ParentViewRequestResult result = null;
            // Nothing answers on port 1, so the request fails in transport rather than at the
            // service. The result carries the code as the string "100".
            manager.DeleteUserRequest("http://localhost:1/", HashKey, "P1", r => result = r);
            Game.Until(() => result != null);
            Assert.Equal("100", result.error_code);
        }
    }
}
