using System;
using System.Linq;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Avatar
{
    /// <summary>
    /// From the HUD: the emote menu lists the emotes (unlocked by their costume set) and the
    /// player's consumables with the uses left; a tap uses one, puts its effect on the avatar and
    /// starts its power-up; a locked one, or one whose slot is busy, says why instead.
    /// </summary>
    [Collection("Engine")]
    public class EmoteMenuTests : IDisposable
    {
        public EmoteMenuTests()
        {
            World.Reset();
        }

        public void Dispose()
        {
            Program.Shutdown();
        }

        [Fact]
        public void PlayerUsesAConsumableAndAnUnlockedEmoteFromTheMenu()
        {
            Game.Boot();
            PlayerAPI avatar = Game.NewGuestIntoRoom();
            string player = PlayerDataManager.Instance.PlayFabId;
            PlayFabServer.GrantItem(player, "Consumable_Large");
            PlayerDataManager.Instance.GetUserInventory();
            World.Wait(0.2f);
            EmoteUI menu = UIManager.Instance.EmoteUIInstance;
            WarningScreensUI warnings = UIManager.Instance.WarningScreensInstance;

            Game.Do("click EmoteButtonUI");
            Assert.True(menu.Toggle);
            Assert.False(avatar.PlayerMovement.CanMove);
            ConsumableMenuItemUI[] consumables = menu.ConsumablePanelUI.GetComponentsInChildren<ConsumableMenuItemUI>();
            Assert.Equal(new[] { "Consumable_Large", "Consumable_Small", "Consumable_Zombie" }, consumables.Select(c => c.Id).OrderBy(id => id));
            ConsumableMenuItemUI large = consumables.Single(c => c.Id == "Consumable_Large");
            Assert.Equal("3", large.NumberSlot.text);
            Assert.True(large.Interactable);
            Assert.Same(large.transform, large.transform.parent.GetChild(0));

            // Using the grow potion: the menu closes, a use goes, the potion works on the avatar.
            Game.Do("click EmoteUI/Consumable_Large");
            Assert.False(menu.Toggle);
            Assert.True(avatar.PlayerMovement.CanMove);
            Assert.NotNull(avatar.GetComponentInChildren<ConsumableItem>());
            World.Wait(0.2f);
            Assert.Equal(2, PlayFabServer.GetRemainingUses(player, "Consumable_Large"));
            Game.Do("click EmoteButtonUI");
            Assert.Equal("2", large.NumberSlot.text);

            // Another size potion while this one runs: "can't do that now", nothing used.
            Game.Do("click EmoteUI/Consumable_Large");
            Assert.True(warnings.IsShowingScreen(WarningScreensUI.WarningTitles.EmoteFailed));
            World.Wait(0.2f);
            Assert.Equal(2, PlayFabServer.GetRemainingUses(player, "Consumable_Large"));
            warnings.HideWarning();

            // None left of the shrink potion: it says it is locked.
            Game.Do("click EmoteUI/Consumable_Small");
            Assert.True(warnings.IsShowingScreen(WarningScreensUI.WarningTitles.ConsumableFailed));
            warnings.HideWarning();

            // The potion's time is up (its FSM removes it): the next one may be used.
            UnityEngine.Object.Destroy(avatar.GetComponentInChildren<ConsumableItem>().gameObject);
            World.Wait(0.1f);
            Game.Do("click EmoteUI/Consumable_Large");
            Assert.False(warnings.IsShowing);
            Assert.False(menu.Toggle);
            World.Wait(0.2f);
            Assert.Equal(1, PlayFabServer.GetRemainingUses(player, "Consumable_Large"));
            Game.Do("click EmoteButtonUI");

            // The pilot's salute is locked until the whole pilot costume is owned.
            EmoteMenuItemUI salute = menu.EmotePanelUI.GetComponentInChildren<EmoteMenuItemUI>();
            Assert.Equal("Emote_PilotSalute", salute.Id);
            Assert.True(salute.LockIcon.activeSelf);
            Game.Do("click EmoteUI/Emote_PilotSalute");
            Assert.True(warnings.IsShowingScreen(WarningScreensUI.WarningTitles.EmoteFailed));
            warnings.HideWarning();
            foreach (string item in new[] { "Avatar_Crown_Pilot", "Avatar_Torso_Pilot", "Avatar_Legs_Pilot" })
            {
                PlayFabServer.GrantItem(player, item);
            }
            PlayerDataManager.Instance.GetUserInventory();
            World.Wait(0.2f);
            Game.Do("click EmoteButtonUI");
            Game.Do("click EmoteButtonUI");
            Assert.False(salute.LockIcon.activeSelf);
            Game.Do("click EmoteUI/Emote_PilotSalute");
            Assert.False(menu.Toggle);
            Assert.NotNull(avatar.GetComponentInChildren<EmoteItem>());
        }
    }
}
