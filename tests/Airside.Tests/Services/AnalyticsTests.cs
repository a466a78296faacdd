/*
 * Boots the game, walks a new guest into the first room and checks which analytics events are sent
 * on the way, in order and with their payloads. Only the events sent after the count taken at the
 * start are compared. Dispose shuts the program down so the next test in the Engine collection
 * boots afresh.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

namespace Airside.Tests.Services
{
    // The game's analytics events, sent through AnalyticsManager as the program runs.
    [Collection("Engine")]
    public class AnalyticsTests : IDisposable
    {
        public AnalyticsTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void StartCharacterCreationAndFirstRoomAreReported()
        {
            // The count is taken before Boot so that the app-start event falls inside the compared
            // slice.
            int before = Analytics.Sent.Length;

            Game.Boot();
            Game.NewGuestIntoRoom();

            var sent = Analytics.Sent.Skip(before).ToList();
            Assert.Equal(new[] { "AppStartedAndroid", "StartedCharacterCreation", "FinishedCharacterCreation", "RoomTransition" },
                sent.Select(e => e.Key).ToArray());
            Assert.Equal(Application.version, sent[0].Value["AppVersion"]);
            // The room's build index, past the default scenes (Boot, CharacterCreation).
            Assert.True((int)sent[3].Value["RoomIndex"] > SceneConstants.DefaultScenesLastIndex);
        }
    }
}
