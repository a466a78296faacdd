using System;
using TORBENIA.Airside.UnityCommonCode.Managers;
using TORBENIA.Airside.UnityCommonCode.Model;
using UnityEngine;
using Xunit;

namespace Airside.Tests.CommonCode
{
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
            ParentViewService.Stop();
            UnityRuntime.Reset();
        }

        private static T RunUntil<T>(ref T result) where T : class
        {
            for (int i = 0; i < 300 && result == null; i++)
            {
                UnityRuntime.Step(1f / 30f);
                System.Threading.Thread.Sleep(5);
            }
            return result;
        }

        [Fact]
        public void ConsentRequestThenReminderAnsweredByService()
        {
            var manager = new GameObject("ParentView").AddComponent<ParentViewManager>();

            GenerateInitialRequestResult initial = null;
            manager.GenerateInitialRequest(RootUrl, HashKey, "parent@example.com", "P1", "Pilot", r => initial = r);
            Assert.True(RunUntil(ref initial).IsSuccessful, initial.ToString());

            ParentViewRequestResult reminder = null;
            manager.DaysLeftReminderRequest(RootUrl, HashKey, "P1", 3, r => reminder = r);
            Assert.True(RunUntil(ref reminder).IsSuccessful, reminder.ToString());
        }

        [Fact]
        public void WrongKeyAndUnknownPlayerAreFailures()
        {
            var manager = new GameObject("ParentView").AddComponent<ParentViewManager>();

            ParentViewRequestResult wrongKey = null;
            manager.DeleteUserRequest(RootUrl, "other-key", "P1", r => wrongKey = r);
            Assert.False(RunUntil(ref wrongKey).IsSuccessful);

            ParentViewRequestResult unknown = null;
            manager.NewUsernameReminderRequest(RootUrl, HashKey, "nobody", r => unknown = r);
            Assert.False(RunUntil(ref unknown).IsSuccessful);
        }

        [Fact]
        public void TransportFailureGivesCode100()
        {
            var manager = new GameObject("ParentView").AddComponent<ParentViewManager>();

            ParentViewRequestResult result = null;
            manager.DeleteUserRequest("http://localhost:1/", HashKey, "P1", r => result = r);
            Assert.Equal("100", RunUntil(ref result).error_code);
        }
    }
}
