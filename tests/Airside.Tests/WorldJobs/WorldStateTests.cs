using System;
using System.Collections.Generic;
using PlayFab.Server;
using TORBENIA.Airside.CommonCode;
using UnityEngine;
using Xunit;

namespace Airside.Tests.WorldJobs
{
    /// <summary>
    /// The world state of buildings: fetched from the title's cloud script after login, it
    /// is applied to each room's buildings as the room activates (built, not built, under
    /// construction growing toward its finish time).
    /// </summary>
    [Collection("Engine")]
    public class WorldStateTests : IDisposable
    {
        public WorldStateTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
            World.Reset();
        }

        // A building of the room as its scene holds it: the scene item and the building it shows.
        static WorldStateSceneItem Building(string id, bool shown)
        {
            WorldStateSceneItem item = new GameObject(id).AddComponent<WorldStateSceneItem>();
            item.worldItemId = id;
            item.objectToEnableInScene = new GameObject(id + "Model");
            item.objectToEnableInScene.transform.SetParent(item.transform);
            item.objectToEnableInScene.SetActive(shown);
            return item;
        }

        [Fact]
        public void RoomShowsTheBuildingsTheServerHasBuilt()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            WorldStateSceneItem tower = null, waitingArea = null, kiosk = null;
            Room.Register(SceneConstants.Scene.Office, () =>
            {
                tower = Building("ControlTower", false);
                waitingArea = Building("WaitingArea", true);
                kiosk = Building("Kiosk", true);
            });
            Game.TravelTo(SceneConstants.Scene.Office);

            // The title's world state: the tower is built; the waiting area is an expansion nobody voted for yet.
            Assert.True(tower.objectToEnableInScene.activeSelf);
            Assert.Equal(BuildingStateItem.BuildingStates.Enabled, tower.currentItemState);
            Assert.False(waitingArea.objectToEnableInScene.activeSelf);
            Assert.Equal(BuildingStateItem.BuildingStates.Disabled, waitingArea.currentItemState);
            Assert.True(kiosk.objectToEnableInScene.activeSelf);
        }

        [Fact]
        public void BuildingUnderConstructionGrowsToFullSizeByItsFinishTime()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            string id = PlayerDataManager.Instance.PlayFabId;
            PlayFabServer.AddVirtualCurrency(id, "AP", 350);
            // The player's airport points complete two expansion votes: the waiting area's a day ago,
            // so its 24 hours of building end 5 s before now on the phone's clock, and the emergency
            // building's now. The server's clock runs 10 s behind the phone's: to it both are still
            // under construction.
            PlayFabServer.UtcNow = () => DateTime.UtcNow.AddHours(-24).AddSeconds(-5);
            Vote("WaitingArea", 150);
            PlayFabServer.UtcNow = () => DateTime.UtcNow.AddSeconds(-10);
            Vote("EmergencyBuilding01", 200);
            WorldStateManager.Instance.GetWorldStateData();

            WorldStateSceneItem waitingArea = null, emergency = null;
            Room.Register(SceneConstants.Scene.Office, () =>
            {
                waitingArea = Building("WaitingArea", false);
                emergency = Building("EmergencyBuilding01", false);
            });
            Game.TravelTo(SceneConstants.Scene.Office);

            Assert.Equal(BuildingStateItem.BuildingStates.InProgress, waitingArea.currentItemState);
            Assert.True(waitingArea.objectToEnableInScene.activeSelf);
            Assert.Equal(1f, waitingArea.objectToEnableInScene.transform.localScale.x, 3);
            Assert.Equal(BuildingStateItem.BuildingStates.InProgress, emergency.currentItemState);
            Assert.Equal(0.1f, emergency.objectToEnableInScene.transform.localScale.x, 3);
        }

        // As the voting board contributes: the title's cloud script through the game's gateway.
        static void Vote(string option, int airportPoints)
        {
            bool answered = false;
            PlayerDataManager.Instance.RunCloudScript(CloudScriptRequestType.AddContributionToAirportExpansion,
                new List<object> { AirportExpansionVotingManager.AIRPORT_EXPANSION_VOTING_ID, option, airportPoints },
                result => answered = !result.ResultsEncoded.Contains("ErrorCode01"), error => { });
            Game.Until(() => answered, 5);
        }
    }
}
