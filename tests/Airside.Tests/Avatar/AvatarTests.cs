using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// From the program's start: the avatar appears in the room the player joins, dressed as
    /// the player made it, and walks where the player taps.
    /// </summary>
    [Collection("Engine")]
    public class AvatarTests : IDisposable
    {
        public AvatarTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void NewGuestAppearsInTheRoomDressedAndWalksWhereTapped()
        {
            Func<string, Color> colour = itemId => Resources.Load<BodyColorItem>(InventoryHelpers.GetCustomisationResourcePath(itemId)).bodyColor;
            Game.Boot();
            // A second skin colour and red hair, picked in character creation.
            Game.RegisterGuest();
            Game.CreateCharacter("Avatar_SkinColor_2", "Avatar_HairColor_Red");
            Game.PlayIntoRoom();
            PlayerAPI avatar = PlayerAPI.Instance;
            Assert.NotEqual(colour("Avatar_SkinColor_1"), colour("Avatar_SkinColor_2"));

            Assert.Equal("Player_" + PhotonNetwork.player.ID, avatar.name);
            Assert.True(avatar.PhotonViewInstance.isMine);
            Vector3 spawnPoint = SpawnManager.Instance.DefaultSpawnPointInRoom;
            Assert.InRange(avatar.transform.position.x, spawnPoint.x - 1f, spawnPoint.x + 1f);
            Assert.InRange(avatar.transform.position.z, spawnPoint.z - 1f, spawnPoint.z + 1f);

            // Dressed in the items and colours of the character the player made, on the local player's layer.
            Material body = avatar.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            Assert.Equal(colour("Avatar_SkinColor_2"), body.GetColor("_RColor"));
            Assert.Equal(colour("Avatar_HairColor_Red"), body.GetColor("_BColor"));
            foreach (var item in PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds)
            {
                Assert.Equal(item.Value, avatar.SkinnedMeshCombiner.equippedBodyItems[item.Key]);
            }

            // The room's camera looks down on its floor; a tap to the right of the avatar sends it there.
            Play.Floor();
            Play.LookDownOnTheRoom();
            Vector3 start = avatar.transform.position;
            Game.Tap(new Vector2(Screen.width * 0.8f, Screen.height * 0.4f));
            NavMeshAgent agent = avatar.GetComponent<NavMeshAgent>();
            Assert.True(agent.hasPath);
            Vector3 destination = agent.destination;
            Assert.True(destination.x > start.x + 1f, "the tapped point lies right of the avatar: " + destination);
            Assert.Equal(0f, destination.y, 3);
            Assert.Equal(destination, UnityEngine.Object.FindObjectOfType<DestinationMarker>().transform.position);

            Assert.True(World.WaitUntil(() => avatar.PlayerMovement.IsAtTargetPosition, 10f));
            Assert.Equal(destination, avatar.transform.position);
            Assert.Equal(LayerMask.NameToLayer(LayerName.LocalAvatar.ToString()), avatar.gameObject.layer);
        }

        [Fact]
        public void ArrivingFromAnotherRoomSpawnsInTheAreaServingThatRoom()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            Assert.Equal("Workshop", SceneManager.GetActiveScene().name);

            // The office has one spawn area by the Workshop door and one by the Airfield door.
            Vector3 workshopDoor = new Vector3(12f, 0f, 8f);
            UnityRuntime.RegisterScene("Office", () =>
            {
                GameObject office = new GameObject("Office");
                SpawnArea(office, workshopDoor, SceneConstants.Scene.Workshop, SceneConstants.Scene.ControlRoom);
                SpawnArea(office, new Vector3(-12f, 0f, -8f), SceneConstants.Scene.Airfield);
                office.AddComponent<SpawnManager>();
                GameObject camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
            });

            ShardManager.Instance.SwitchRoom(SceneConstants.Scene.Office);
            Game.Until(() => SceneManager.GetActiveScene().name == "Office" && PlayerAPI.Instance != null);

            Assert.Equal(workshopDoor, PlayerAPI.Instance.transform.position);
        }

        static void SpawnArea(GameObject room, Vector3 position, params SceneConstants.Scene[] servedRooms)
        {
            GameObject area = new GameObject("SpawnArea");
            area.transform.SetParent(room.transform, false);
            area.transform.position = position;
            area.AddComponent<SpawnArea>().EntryLobbyList = servedRooms;
        }
    }
}
