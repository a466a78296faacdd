/*
 * Builds PlayMaker FSMs at run time on the player's avatar in a freshly booted room, then checks
 * what the game's movement and appearance actions do to that player. Each test adds states holding
 * actions and links them with FINISHED or named-event transitions. It then lets game time pass
 * with World.Wait so the FSM runs through them, and reads the avatar, its movement component and
 * its visual data. FsmOn and Marker build the holder objects and the targets the actions point at.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;
using ItemClass = InventoryHelpers.InventoryItemClass;

namespace Airside.Tests.Services
{
    // The game's PlayMaker actions on the player's own avatar in a room, as its emote and
    // costume objects run them: movement (SetSpeed, SetMovementState, SetRotation, LookAtTarget,
    // SetDestination) and appearance (EquipItem, UnequipItem, OnEquipItemCleanup, SetInvisibility,
    // SetPropVisibility, SetHairColor, SetSkinColor).
    [Collection("Engine")]
    public class PlayerActionTests : GameTest
    {
        /// <summary>
        /// GameTest has already reset the world and booted, so each test starts as the master
        /// client of a new shard in the Workshop, with the default looks.
        /// </summary>
        public PlayerActionTests()
        {
            Game.NewGuestIntoRoom();
        }

        /// <summary>
        /// With a null parent the holder sits at the scene root, outside any avatar, which the last
        /// costume check relies on.
        /// </summary>
        internal static Fsm FsmOn(GameObject parent, string name)
        {
            GameObject holder = new GameObject(name);
            if (parent != null)
            {
                holder.transform.SetParent(parent.transform, false);
            }
            return holder.AddComponent<PlayMakerFSM>().Fsm;
        }

        /// <summary>
        /// A bare transform whose position and rotation the actions read as their target.
        /// </summary>
        internal static GameObject Marker(Vector3 position, Quaternion rotation)
        {
            GameObject marker = new GameObject("Marker");
            marker.transform.position = position;
            marker.transform.rotation = rotation;
            return marker;
        }

        [Fact]
        public void RoutineSlowsFreezesTurnsAndRestoresThePlayer()
        {
            PlayerMovement movement = PlayerAPI.Instance.PlayerMovement;
            movement.RotationSpeed = 10f;
            movement.RunSpeed = 3f;
            Fsm fsm = FsmOn(PlayerAPI.Instance.gameObject, "Routine");
            // Slow's SetSpeed stores the speeds it replaces in these shared variables and Restore
            // reads them back, so the run speed goes from 3 to 6 and back to 3.
            FsmFloat oldRun = fsm.AddVariable(new FsmFloat("OldRun")), oldWalk = fsm.AddVariable(new FsmFloat("OldWalk"));
            fsm.AddState("Slow", new SetSpeedAction { UsePlayer = true, NewRunSpeed = 6f, NewWalkSpeed = 2f, OldRunSpeed = oldRun, OldWalkSpeed = oldWalk },
                new SetMovementStateAction { UsePlayer = true, CanMove = false });
            // Turn takes the marker's yaw of 90; Look then faces a point 5 units along -z, a yaw
            // of 180.
            fsm.AddState("Turn", new SetRotationAction { TargetGameObject = Marker(Vector3.zero, Quaternion.Euler(0f, 90f, 0f)) });
            fsm.AddState("Look", new LookAtTargetAction { TargetGameObject = Marker(PlayerAPI.Instance.transform.position + new Vector3(0f, 0f, -5f), Quaternion.identity), IsNetworked = false });
            // Restore runs before Walk, so the player walks with movement enabled again; the
            // target lies 3 units along +x from the starting spot.
            fsm.AddState("Walk", new SetDestinationAction { TargetPosition = Marker(PlayerAPI.Instance.transform.position + new Vector3(3f, 0f, 0f), Quaternion.identity), FinishOnArrival = true });
            fsm.AddState("Restore", new SetSpeedAction { UsePlayer = true, NewRunSpeed = oldRun, NewWalkSpeed = oldWalk, OldRunSpeed = new FsmFloat(), OldWalkSpeed = new FsmFloat() },
                new SetMovementStateAction { UsePlayer = true, CanMove = true });
            fsm.AddState("Done");
            fsm.AddTransition("Slow", "FINISHED", "Turn");
            fsm.AddTransition("Turn", "FINISHED", "Look");
            fsm.AddTransition("Look", "FINISHED", "Restore");
            fsm.AddTransition("Restore", "FINISHED", "Walk");
            fsm.AddTransition("Walk", "FINISHED", "Done");

            // After 0.1 s Slow has already finished, while Turn, rotating at speed 10, is still
            // active.
            World.Wait(0.1f);
            Assert.Equal("Turn", fsm.ActiveStateName);
            Assert.Equal(6f, movement.RunSpeed);
            Assert.Equal(3f, oldRun.Value);
            Assert.False(movement.CanMove);

            // Each check comes once the state has ended: Turn leaves a yaw near 90, and Look
            // leaves a yaw near 180 with the speeds and movement restored.
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Look", 3f));
            Assert.InRange(PlayerAPI.Instance.transform.eulerAngles.y, 89f, 91f);
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Walk", 3f));
            Assert.InRange(PlayerAPI.Instance.transform.eulerAngles.y, 179f, 181f);
            Assert.Equal(3f, movement.RunSpeed);
            Assert.True(movement.CanMove);
            Vector3 from = PlayerAPI.Instance.transform.position;
            Assert.True(World.WaitUntil(() => fsm.ActiveStateName == "Done", 5f));
            Assert.True(Vector3.Distance(from + new Vector3(3f, 0f, 0f), PlayerAPI.Instance.transform.position) < 0.5f);
        }

        [Fact]
        public void CostumeIsPutOnAndTakenOffWhenTheOutfitChanges()
        {
            PlayerDataManager data = PlayerDataManager.Instance;
            CharacterVisualData looks = data.CharacterVisualDataInstance;
            Fsm fsm = FsmOn(PlayerAPI.Instance.gameObject, "Costume");
            // Unequipped stays null because the right hand was empty; OldHair receives the
            // replaced colour, the default black.
            FsmString unequipped = fsm.AddVariable(new FsmString("Unequipped")), oldHair = fsm.AddVariable(new FsmString("OldHair"));
            // Dress equips the phone, dyes the hair blonde and turns the rim highlight on
            // (_RimToggle 1); Wear hides the phone's renderer while it stays equipped.
            fsm.AddState("Dress", new OnEquipItemCleanupAction(),
                new EquipItemAction { ItemId = "Avatar_Props_Phone", UnequippedItem = unequipped },
                new SetHairColorAction { HairColorId = "Avatar_HairColor_Blonde", OldHairColorId = oldHair },
                new SetInvisibilityAction());
            fsm.AddState("Wear", new SetPropVisibilityAction { ItemClass = ItemClass.RightHandProp, Visibility = false });
            fsm.AddState("Undress", new UnequipItemAction { ItemClass = ItemClass.RightHandProp },
                new SetHairColorAction { HairColorId = oldHair },
                new SetInvisibilityAction());
            fsm.AddTransition("Dress", "FINISHED", "Wear");
            // Wear waits for Cleanup rather than FINISHED; the outfit change below brings it, and
            // Undress empties the hand, restores the saved hair and turns the rim off.
            fsm.AddTransition("Wear", "Cleanup", "Undress");

            World.Wait(0.1f);
            Assert.Equal("Wear", fsm.ActiveStateName);
            Assert.Equal("Avatar_Props_Phone", looks.CustomisationItemIds[ItemClass.RightHandProp]);
            Assert.Equal("Avatar_HairColor_Blonde", looks.HairColorItemId);
            Assert.Equal("Avatar_HairColor_Black", oldHair.Value);
            Assert.Null(unequipped.Value);
            Material body = PlayerAPI.Instance.GetComponent<SkinnedMeshRenderer>().sharedMaterial;
            Assert.Equal(1f, body.GetFloat("_RimToggle"));
            Assert.False(PlayerAPI.Instance.SkinnedMeshCombiner.meshRenderers[ItemClass.RightHandProp].enabled);

            // The player changes outfit: the costume object cleans up.
            ChangeOutfit(data, "Avatar_Crown_1");
            World.Wait(0.1f);
            Assert.Equal(string.Empty, looks.CustomisationItemIds[ItemClass.RightHandProp]);
            Assert.Equal("Avatar_HairColor_Black", looks.HairColorItemId);
            Assert.Equal(0f, PlayerAPI.Instance.GetComponent<SkinnedMeshRenderer>().sharedMaterial.GetFloat("_RimToggle"));

            // Taking off the phone, already off, leaves the wrench now in that hand.
            PlayFab.Server.PlayFabServer.GrantItem(data.PlayFabId, "Avatar_Props_Wrench");
            // The granted wrench is equipped only after the inventory is fetched again and some
            // time has passed.
            data.GetUserInventory();
            World.Wait(0.2f);
            ChangeOutfit(data, "Avatar_Props_Wrench");
            // Unequipping the phone, which is no longer worn, still returns true and leaves the
            // wrench in the hand.
            Assert.True(data.UnequipItem("Avatar_Props_Phone"));
            Assert.Equal("Avatar_Props_Wrench", looks.CustomisationItemIds[ItemClass.RightHandProp]);

            // Costume actions on an object outside any avatar only log and finish.
            Fsm loose = FsmOn(null, "LooseCostume");
            loose.AddState("Try", new EquipItemAction { ItemId = "Avatar_Props_Phone" }, new UnequipItemAction { ItemClass = ItemClass.Crown },
                new SetHairColorAction { HairColorId = "Avatar_HairColor_Blonde" }, new SetSkinColorAction { SkinColorId = "Avatar_SkinColor_2" });
            loose.AddState("Done");
            loose.AddTransition("Try", "FINISHED", "Done");
            World.Wait(0.1f);
            Assert.Equal("Done", loose.ActiveStateName);
        }

        /// <summary>
        /// Equips through the player data and ignores the item instance it reports as replaced.
        /// </summary>
        private static void ChangeOutfit(PlayerDataManager data, string itemId)
        {
            PlayFab.ClientModels.ItemInstance replaced;
            data.EquipItem(itemId, out replaced);
        }
    }
}
