/*
 * Checks avatar networking in both directions. In the first test, the local avatar's RPCs to a
 * newly joined remote player are read from PhotonServer.SentToOthers. In the second, a proxy is
 * instantiated for that player and reacts to RPCs sent through RpcFromRemotePlayer. Short waits
 * let each RPC be processed before its effect is checked, and World.Reset and Program.Shutdown
 * give each test a fresh world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBENIA.Airside.CommonCode;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// Network appearance and name tags: what the player's avatar tells a newcomer, and how
    /// another player's avatar (a proxy) takes the look and name its player sends.
    /// </summary>
    [Collection("Engine")]
    public class NetworkAppearanceTests : IDisposable
    {
        public NetworkAppearanceTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void NewcomerHearsThePlayersNameAndLook()
        {
            Game.Boot();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            // Adding the friend is what makes the local avatar send its full data, addressed to
            // that player alone.
            World.Wait(0.1f);

            // Single fails if no such RPC was sent or if it was sent more than once.
            RelayedRpc full = PhotonServer.SentToOthers.Single(rpc => rpc.MethodName == "UpdateFullSharedNetworkData");
            Assert.Same(friend, full.Target);
            // The view ID ties the RPC to the local avatar's PhotonView.
            Assert.Equal(avatar.PhotonViewInstance.viewID, full.ViewID);
            // The parameters are ordered as display name, PlayFab ID, approval flag and the
            // serialized look.
            Assert.Equal(PlayerDataManager.Instance.DisplayName, full.Parameters[0]);
            Assert.Equal(PlayerDataManager.Instance.PlayFabId, full.Parameters[1]);
            // A name waiting for its parent's approval is not shown to others.
            Assert.Equal(false, full.Parameters[2]);
            // The deserializer reads from the offset passed by reference, starting at 0.
            int index = 0;
            CharacterVisualData look = CharacterVisualData.DeserializeFromBytes((byte[])full.Parameters[3], ref index);
            // The empty slot (bare hands) is not sent.
            Assert.Equal(PlayerDataManager.Instance.CharacterVisualDataInstance.ToString().Replace(" - Hands: ", ""), look.ToString());

            // Where the avatar stands and where it walks to go to the newcomer too.
            Assert.Contains(PhotonServer.SentToOthers, rpc => rpc.MethodName == "SetCurrentPositionLogic" && rpc.Target == friend);
        }

        [Fact]
        public void ProxyTakesTheNameAndLookItsPlayerSends()
        {
            Game.Boot();
            Game.NewGuestIntoRoom();
            PhotonPlayer friend = PhotonServer.AddRemotePlayer(PhotonNetwork.room.name, "Friend", "F1");
            GameObject proxy = PhotonServer.InstantiateForRemotePlayer(friend, "Avatar", new Vector3(3f, 0f, 3f), Quaternion.identity);
            World.Wait(0.1f);

            // The proxy is renamed with a fixed prefix followed by its player's ID.
            Assert.Equal("ProxyCharacter_" + friend.ID, proxy.name);
            // PlayerAPI.Instance stays the local avatar; the proxy has its own PlayerAPI.
            Assert.NotSame(proxy.GetComponent<PlayerAPI>(), PlayerAPI.Instance);
            // The proxy does not pick destinations itself.
            Assert.False(proxy.GetComponent<DestinationPicker>().enabled);
            Assert.Equal(LayerMask.NameToLayer(LayerName.ProxyAvatar.ToString()), proxy.layer);
            PlayerOHD tag = proxy.GetComponent<PlayerOHD>();
            // The name tag stays hidden until the proxy's player sends its data.
            Assert.False(tag.PlayerOhdui.PlayerNameCanvasGroup.gameObject.activeSelf);

            CharacterVisualData girl = new CharacterVisualData
            {
                characterGender = CharacterVisualData.CharacterGender.Female,
                HairColorItemId = "Avatar_HairColor_Black",
                SkinColorItemId = "Avatar_SkinColor_1",
                CustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>(GameConstants.DefaultGirlItems)
            };
            // The third argument, true, marks the name as approved, so the tag may show.
            PhotonServer.RpcFromRemotePlayer(friend, proxy.GetComponent<PhotonView>(), "UpdateFullSharedNetworkData", "Amelia", "PF-F1", true, girl.SerializeToBytes());
            World.Wait(0.1f);

            Assert.True(tag.PlayerOhdui.PlayerNameCanvasGroup.gameObject.activeSelf);
            Assert.Equal("Amelia", tag.PlayerOhdui.PlayerNameText.text);
            Assert.Equal(tag.DefaultPlayerNameTextColor, tag.PlayerOhdui.PlayerNameText.color);
            SkinnedMeshCombiner body = proxy.GetComponent<SkinnedMeshCombiner>();
            // Every default girl item is equipped in the slot it is keyed by.
            foreach (var item in GameConstants.DefaultGirlItems)
            {
                Assert.Equal(item.Value, body.equippedBodyItems[item.Key]);
            }

            // A later change of clothes: new legs; a name the parent has not approved hides the tag.
            girl.CustomisationItemIds[InventoryHelpers.InventoryItemClass.Legs] = "Avatar_Legs_1";
            // Only the Legs entry changed, so Torso keeps the value it got from the girl defaults.
            PhotonServer.RpcFromRemotePlayer(friend, proxy.GetComponent<PhotonView>(), "UpdateCustomizationSharedNetworkData", girl.SerializeToBytes());
            // The same data is sent again with the approval flag false, which hides the tag.
            PhotonServer.RpcFromRemotePlayer(friend, proxy.GetComponent<PhotonView>(), "UpdateFullSharedNetworkData", "Amelia", "PF-F1", false, girl.SerializeToBytes());
            World.Wait(0.1f);
            Assert.Equal("Avatar_Legs_1", body.equippedBodyItems[InventoryHelpers.InventoryItemClass.Legs]);
            Assert.Equal("Avatar_Torso_2", body.equippedBodyItems[InventoryHelpers.InventoryItemClass.Torso]);
            Assert.False(tag.PlayerOhdui.PlayerNameCanvasGroup.gameObject.activeSelf);

            // The friend leaves: its avatar goes with it.
            PhotonServer.RemoveRemotePlayer(friend);
            World.Wait(0.1f);
            // Unity overloads == so that a destroyed object equals null, which Assert.Null would
            // not detect; hence the comparison.
            Assert.True(proxy == null);
        }
    }
}
