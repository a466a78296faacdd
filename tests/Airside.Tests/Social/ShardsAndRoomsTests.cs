/*
 * Runs a guest through Photon rooms across shards: the first join, travel by map and door, the
 * server picker, full rooms, hangars and minigames, and shard choice from population replies. Each
 * move is checked with Arrived, which waits until the room, the scene and the chat channels all
 * match. Remote players and chat peers play the other side through PhotonServer and ChatPeer. Each
 * test resets the world before it starts and shuts the program down after it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Social
{
    /// <summary>Shards and rooms (Photon connect, shard choice, room joins and scene loads, travel).</summary>
    [Collection("Engine")]
    public class ShardsAndRoomsTests : IDisposable
    {
        public ShardsAndRoomsTests()
        {
            // xUnit makes a new instance per test, so the world is reset before each one.
            World.Reset();
        }

        public void Dispose()
        {
            // Runs after every test, so the next Reset starts from a stopped program.
            Program.Shutdown();
        }

        [Fact]
        public void GuestPlaysIntoAShardRoomThenTravelsByMapAndDoor()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // With no other data, a new guest lands on shard Alpha in the Workshop.
            Assert.Equal("Live_Alpha_Workshop", PhotonNetwork.room.name);
            Assert.Equal("Workshop", SceneManager.GetActiveScene().name);
            // Public channels are global, the shard and the scene, each with the Live_ prefix.
            Assert.Equal(new[] { "Live_Global", "Live_Alpha", "Live_Workshop" }, CommManager.Instance.CurrentPublicChannels);

            Program.Do("click MapButtonUI");
            Assert.True(UIManager.Instance.MapUIInstance.MapUIIsShowing);
            // The button for the room the player is in is disabled.
            Assert.False(MapButton("Workshop").interactable);
            Program.Do("click MapUI/Airfield");
            Assert.True(Arrived("Live_Alpha_Airfield", "Airfield"));
            Assert.Equal(new[] { "Live_Global", "Live_Alpha", "Live_Airfield" }, CommManager.Instance.CurrentPublicChannels);

            // A door in the room: the player walking into it goes to its room, once.
            GameObject door = new GameObject("DoorToStore");
            // A kinematic rigidbody lets the door's collider report the player moving into it,
            // without the door being pushed by physics.
            door.AddComponent<BoxCollider>();
            door.AddComponent<Rigidbody>().isKinematic = true;
            door.AddComponent<InWorldRoomTransition>().destinationLobby = SceneConstants.Scene.Store;
            door.transform.position = new Vector3(50f, 0f, 50f);
            // The player is placed inside the door, so the transition fires without any walking.
            PlayerAPI.Instance.transform.position = door.transform.position;
            Assert.True(Arrived("Live_Alpha_Store", "Store"));
        }

        [Fact]
        public void ServerPickerMovesThePlayerToAnotherShard()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Program.Do("click SmartphoneButtonUI");
            Program.Do("toggle LobbyToggle");
            Assert.True(World.WaitUntil(() => ServerRows().Count == 3));
            Assert.Equal(new[] { "Alpha", "Bravo", "Charlie" }, ServerRows().Keys);
            // The player's current shard cannot be joined from the list.
            Assert.False(ServerRows()["Alpha"].JoinServerButton.interactable);

            Assert.True(ServerRows()["Bravo"].JoinServerButton.interactable);
            // The assert just before makes sure Bravo's join button is the one that can be
            // pressed.
            Program.Do("click ServerInstanceUIPrefab(Clone)#2/JoinServerButton");
            Assert.True(Arrived("Live_Bravo_Workshop", "Workshop"));
            Assert.Equal(new[] { "Live_Global", "Live_Bravo", "Live_Workshop" }, CommManager.Instance.CurrentPublicChannels);
            // Moving shards records the shard that was left.
            Assert.Equal(SceneConstants.Shard.Alpha, ShardManager.Instance.PreviousShardName);
        }

        [Fact]
        public void FullRoomTakesThePlayerToAnotherRoomOfTheShard()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // Twenty remote players fill the Airfield room to its limit of 20.
            for (int i = 0; i < 20; i++)
            {
                PhotonServer.AddRemotePlayer("Live_Alpha_Airfield", "Remote" + i, "R" + i, new RoomOptions { maxPlayers = 20 });
            }
            // The 21st is refused, which shows the room is full.
            Assert.Null(PhotonServer.AddRemotePlayer("Live_Alpha_Airfield", "OneTooMany", "R20"));

            Program.Do("click MapButtonUI");
            Program.Do("click MapUI/Airfield");
            // Any Alpha room will do, as long as its name ends in the scene that loaded.
            Assert.True(World.WaitUntil(() => Arrived() && PhotonNetwork.room.name == "Live_Alpha_" + SceneManager.GetActiveScene().name, 15f));
            Assert.NotEqual("Live_Alpha_Airfield", PhotonNetwork.room.name);
            // Being sent to another room must not put up a warning screen.
            Assert.False(UIManager.Instance.WarningScreensInstance.IsShowing);
        }

        [Fact]
        public void PlayerHangarIsJoinedOnTheShardThatHostsItThenTheMinigame()
        {
            // Two other players' hangars are open on Bravo before this player connects.
            PhotonServer.AddRemotePlayer("Live_Bravo_MyHangar@B0B", "Owner", "B0B", new RoomOptions { maxPlayers = 20 });
            PhotonServer.AddRemotePlayer("Live_Bravo_MyHangar@C0C", "Other", "C0C", new RoomOptions { maxPlayers = 20 });
            Game.Boot();
            Game.NewGuestIntoRoom();
            // Open hangars don't make a hangar the preferred room, so Bravo still prefers the
            // Workshop.
            Assert.Equal(SceneConstants.Scene.Workshop, ShardManager.Instance.GetPreferredRoom(SceneConstants.Shard.Bravo));

            new GameObject("Hangars").AddComponent<MyHangarManager>().GoToPlayerHangar("B0B");
            Assert.True(Arrived("Live_Bravo_MyHangar@B0B", "MyHangar"));
            // The owner is already in the room, so the count is the owner plus this player.
            Assert.Equal(2, PhotonNetwork.room.playerCount);
            // Ordered first, since channel order is not part of this check.
            Assert.Equal(new[] { "Live_Bravo", "Live_Global", "Live_MyHangar@B0B" }, CommManager.Instance.CurrentPublicChannels.OrderBy(c => c));

            LoadMinigame minigame = new GameObject("MinigameDoor").AddComponent<LoadMinigame>();
            minigame.SceneToLoad = SceneConstants.Scene.BGMinigame;
            minigame.OnClick();
            // The minigame loads on the shard the player is already on.
            Assert.True(Arrived("Live_Bravo_BGMinigame", "BGMinigame"));
            Assert.Contains("Live_BGMinigame", CommManager.Instance.CurrentPublicChannels);
        }

        [Fact]
        public void RoomPopulationRepliesChooseTheShard()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            // The masters of rooms on other shards answer the population request privately.
            ChatPeer masters = new ChatPeer("MASTERS", "Global");

            ShardManager.Instance.StartCoroutine(ShardManager.Instance.UpdateKnownShardsDataAndConnect(true));
            // Exactly one population request goes out on the public channel.
            Assert.True(World.WaitUntil(() => masters.Public<RequestPopulationMessage>().Count == 1));
            Answer(masters, SceneConstants.Shard.Charlie, SceneConstants.Scene.Office, 0.3f);
            Answer(masters, SceneConstants.Shard.Bravo, SceneConstants.Scene.Workshop, 0.5f);
            // Bravo's Airfield answer is 1, yet Bravo is still chosen, so the shard's figure is
            // what counts here, not the room's.
            Answer(masters, SceneConstants.Shard.Bravo, SceneConstants.Scene.Airfield, 1f);

            Assert.True(Arrived("Live_Bravo_Workshop", "Workshop"));
            Dictionary<SceneConstants.Shard, float> known = ShardManager.Instance.KnownShards.ToDictionary(s => s.ShardName, s => s.PercentageFull);
            Assert.Equal(3, known.Count);
            // Bravo's answers, 0.5 and 1, add up to 1.5, and a sixth of that is 0.25. Charlie's
            // 0.3 gives 0.05 in the same way. Bravo, the fullest, is where the player goes.
            Assert.Equal(0.25f, known[SceneConstants.Shard.Bravo], 4);
            Assert.Equal(0.05f, known[SceneConstants.Shard.Charlie], 4);
            // Alpha sent no answer, so it stays at 0.
            Assert.Equal(0f, known[SceneConstants.Shard.Alpha]);
        }

        // ---------------------------------------------------------------- helpers
        // In a room, with chat connected on its channels.
        private static bool Arrived()
        {
            // All three parts must hold, because the room join and the chat connection finish
            // separately.
            return PhotonNetwork.inRoom && ApplicationManager.Instance.ConnectionState == GameConstants.ConnectionState.ConnectedToChannels
                && CommManager.Instance.IsConnected;
        }

        private static bool Arrived(string room, string scene)
        {
            // Fifteen seconds allows for the room join, the scene load and the chat reconnect
            // together.
            return World.WaitUntil(() => Arrived() && PhotonNetwork.room.name == room && SceneManager.GetActiveScene().name == scene, 15f);
        }

        private static UnityEngine.UI.Button MapButton(string room)
        {
            // Inactive children are included, so the lookup works whether or not the map is
            // showing. First throws if no button has that name.
            return UIManager.Instance.MapUIInstance.GetComponentsInChildren<MapRoomTransition>(true).First(t => t.name == room).TransitionButton;
        }

        private static Dictionary<string, ServerInstanceUI> ServerRows()
        {
            // Rows are keyed by their shown name, so two rows with the same name would throw.
            return UnityEngine.Object.FindObjectsOfType<ServerInstanceUI>().ToDictionary(row => row.ServerNameText.text);
        }

        private static void Answer(ChatPeer master, SceneConstants.Shard shard, SceneConstants.Scene scene, float fullness)
        {
            RoomPopulationMessage population = new RoomPopulationMessage { Shard = shard, Scene = scene, PercentageFull = fullness };
            // The reply goes privately to this player's id, not to the public channel the request
            // came on.
            master.Tell(PlayerDataManager.Instance.PlayFabId, population);
        }
    }
}
