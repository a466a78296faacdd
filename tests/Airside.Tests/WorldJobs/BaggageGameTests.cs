using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.WorldJobs
{
    /// <summary>
    /// The baggage minigame: a new guest in the Workshop is sent to the minigame room as
    /// Lifty's bubble sends them, plays it, and quits back to the airfield with the coins.
    /// </summary>
    [Collection("Engine")]
    public class BaggageGameTests : IDisposable
    {
        public BaggageGameTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        // As LiftyShiftySwityCars.OnClick: the flow (1 unloading, 0 loading) is kept, the minigame room loads.
        static void PlayMinigame(bool unloading)
        {
            PlayerPrefs.SetInt("BGMinigameUnloading", unloading ? 1 : 0);
            ShardManager.Instance.SwitchRoom(SceneConstants.Scene.BGMinigame);
            Game.Until(() => SceneManager.GetActiveScene().name == "BGMinigame" && BGGameManager.Instance != null);
        }

        static bool Over => BGUIManager.Instance.EndOfGamePanel.activeSelf;

        [Fact]
        public void UnloadingGamePaysItsCoinsReturnsToTheAirfieldAndTheNextStartsFurther()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BaggageScene.Register("0|1|Medium|0|1|Medium|", 0, 20);
            string id = PlayerDataManager.Instance.PlayFabId;
            int coins = PlayFabServer.GetVirtualCurrency(id, "cn");
            int airportPoints = PlayFabServer.GetVirtualCurrency(id, "AP");

            PlayMinigame(true);
            Game.Until(() => Over);

            // Both bags fell from the unloading hub onto the belt; the bonus level rose after a second.
            Assert.True(BGGameManager.Instance.IsCurrentState(BGGameMode.RightToLeft));
            Assert.Equal(2, BGLuggageManager.Instance.LuggagesCatch);
            Assert.Equal(0, BGLuggageManager.Instance.LuggagesDrop);
            Assert.Equal(25, BGGameManager.Instance.GamePoints);
            Assert.Equal("25", BGUIManager.Instance.CoinsText.text);
            Assert.Equal("2", BGUIManager.Instance.AirportPointsText.text);
            Assert.Equal("25", PlayerPrefs.GetString("BGScores"));
            World.Wait(0.1f);
            Func<string, string> line = name => BGUIManager.Instance.EndOfGamePanel.transform.Find(name).GetComponent<UnityEngine.UI.Text>().text;
            Assert.Equal(new[] { "Bags caught: 2", "Bags dropped: 0", "Power-ups: 1", "Coins earned: 25", "Airport points: 2" },
                new[] { "luggagesCatch", "luggagesDrop", "powerCatch", "totalCoins", "totalAP" }.Select(line));
            Assert.Equal(25, UnityEngine.Analytics.Analytics.Sent.Last(e => e.Key == AnalyticsConstants.FinishedBgGame).Value[AnalyticsConstants.BGGamePoints]);

            Game.Do("click EndOfGame/QuitButton");
            Game.Until(() => SceneManager.GetActiveScene().name == "Airfield" && PhotonNetwork.inRoom);
            Game.Until(() => PlayFabServer.GetVirtualCurrency(id, "cn") == coins + 25);
            Assert.Equal(airportPoints + 2, PlayFabServer.GetVirtualCurrency(id, "AP"));

            // The one past score, 25, is past every threshold (0, 20): the next game starts at the last wave.
            PlayMinigame(true);
            List<int> waves = new List<int>();
            BGGameManager.Instance.OnWaveStart += waves.Add;
            Game.Until(() => waves.Count > 0);
            Assert.Equal(1, waves[0]);
        }

        [Fact]
        public void RestartReloadsTheRoomThroughTheLoadingScreenAndTheNextRoundScores()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BaggageScene.Register("0|1|Medium|0|1|Medium|", 0, 100);
            PlayMinigame(true);
            Game.Until(() => Over);
            BGGameManager first = BGGameManager.Instance;

            Game.Do("click EndOfGame/RestartButton");
            Game.Until(() => BGGameManager.Instance != null && BGGameManager.Instance != first);
            Game.Until(() => Over);
            Assert.Equal("BGMinigame", SceneManager.GetActiveScene().name);
            Assert.Equal(2, BGLuggageManager.Instance.LuggagesCatch);
            Assert.Equal(25, BGGameManager.Instance.GamePoints);
        }

        [Fact]
        public void LoadingGameBagOnTheFloorCostsItsTimeAndTheBonus()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BaggageScene.Register("0|1|Medium|", 0, 100);
            PlayMinigame(false);
            float start = 0;
            BGGameManager.Instance.OnGameStarting += () => start = Time.time;
            Game.Until(() => Over);

            // The bag fell from the loading hub onto the floor: no coins, two seconds of the five
            // lost, and the bonus level back to 0 (so level 1 and its five gold came twice).
            Assert.True(BGGameManager.Instance.IsCurrentState(BGGameMode.LeftToRight));
            Assert.Equal(1, BGLuggageManager.Instance.LuggagesDrop);
            Assert.Equal(0, BGLuggageManager.Instance.LuggagesCatch);
            Assert.InRange(Time.time - start, 2.6f, 3.6f);
            Assert.Equal(10, BGGameManager.Instance.GamePoints);
        }

        [Fact]
        public void SpaceStepsTheBonusUpAndPaysNothingPastTheTopLevel()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BaggageScene.Register("0|0|Medium|", 0, 100);
            PlayMinigame(true);
            Game.Until(() => BGGameManager.Instance.IsCurrentState(BGGameMode.RightToLeft));

            // Levels 1 to 8 pay 5 to 40 gold, 180 in all; the four presses past level 8 pay nothing.
            for (int press = 0; press < 12; press++)
            {
                Game.Do("key Space");
            }
            Game.Until(() => Over);
            Assert.Equal(180, BGGameManager.Instance.GamePoints);
        }

        [Fact]
        public void TwoFingersSteerLiftyAndShiftyWithinTheApron()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BaggageScene.Register("0|1|Medium|", 0, 100);
            PlayMinigame(true);
            BGGameManager game = BGGameManager.Instance;
            Game.Until(() => game.IsCurrentState(BGGameMode.RightToLeft));

            // Both fingers land nearest Lifty: the second one takes Shifty. Dragged to the screen's
            // edges, Lifty stops at the apron's right border, Shifty goes left.
            Game.Touch(TouchPhase.Began, new Vector2(960, 500), new Vector2(960, 500));
            Game.Touch(TouchPhase.Moved, new Vector2(1919, 500), new Vector2(480, 500));
            World.Wait(1.5f);
            Assert.Equal(8f, game.Lifty.transform.position.x, 2);
            Assert.InRange(game.Shifty.transform.position.x, -4.6f, -4.3f);
            Game.Touch(TouchPhase.Ended, new Vector2(1919, 500), new Vector2(480, 500));
            Assert.False(game.Lifty.NavMeshAgentInstance.hasPath);
            Assert.False(game.Shifty.NavMeshAgentInstance.hasPath);
        }

        [Fact]
        public void PowerUpCaughtByLiftyRaisesItForFiveSeconds()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            BaggageScene.Register("0|1|Medium|", 0, 100);
            PlayMinigame(true);
            BGLifty lifty = BGGameManager.Instance.Lifty;
            Game.Until(() => lifty.IsPowerupActive());

            Assert.Equal(1, BGPowerManager.Instance.PowerCatch);
            World.Wait(0.1f);
            Assert.Equal(3f, lifty.GetComponent<BoxCollider>().size.y);
            World.Wait(4.5f);
            Assert.True(lifty.IsPowerupActive());
            World.Wait(0.6f);
            Assert.False(lifty.IsPowerupActive());
            Assert.Equal(1f, lifty.GetComponent<BoxCollider>().size.y);
        }
    }
}
