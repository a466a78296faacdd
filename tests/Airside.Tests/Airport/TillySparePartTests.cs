using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Airside.Tests.Airport
{
    /// <summary>A player takes a spare part from Tilly's shelf in the warehouse.</summary>
    [Collection("Engine")]
    public class TillySparePartTests : GameTest
    {
        TillySparePartConsumable[] _parts;
        Image _emptySlot;

        // Tilly's shelf as the warehouse holds it: four parts, the spot where the player stands to
        // take one, and the board that shows an empty slot while the player has no part.
        void BuildShelf()
        {
            GameObject shelf = new GameObject("TillyShelf");
            GameObject spot = Game.Child(shelf, "PickUpSpot");
            spot.transform.position = new Vector3(4, 0, 3);
            spot.AddComponent<MeshFilter>();
            spot.AddComponent<PositionPicker>();
            _parts = Enumerable.Range(0, 4).Select(i =>
            {
                TillySparePartConsumable part = Game.Child(shelf, "TillyPart" + i).AddComponent<TillySparePartConsumable>();
                part.LocationIndex = i;
                part.VisualElement = Game.Child(part.gameObject, "Visual");
                return part;
            }).ToArray();
            TillySparePartVisualInteraction board = new GameObject("SparePartBoard").AddComponent<TillySparePartVisualInteraction>();
            board.BackgroundImageComponent = Game.Child(board.gameObject, "EmptySlot").AddComponent<Image>();
            _emptySlot = board.BackgroundImageComponent;
        }

        [Fact]
        public void PlayerWithoutAPartWalksToTheShelfAndGetsOneAndTillyRestocks()
        {
            Game.AddToRoom(SceneConstants.Scene.Warehouse, BuildShelf);
            AirportManager.Instance.TillyPrefab.MaxSpareParts = 1;
            Game.OnSpawned(() =>
            {
                Fsm tilly = AirportGame.BuildFsm(TillyController.Instance, "Idle",
                    (TillyController.TillyInteraction.UpdatingPartsStock.ToString(), new FsmStateAction[] { new TillyReleasePart(), new TillyEndJob() }));
                tilly.AddTransition(TillyController.TillyInteraction.UpdatingPartsStock.ToString(), "FINISHED", "Idle");
            });
            Game.NewGuestIntoRoom();
            var peer = new ChatPeer("P-OTHER", "Alpha");
            Game.TravelTo(SceneConstants.Scene.Warehouse);
            World.Wait(1f);
            Assert.False(PlayerDataManager.Instance.HasSparePart());
            Assert.True(_emptySlot.gameObject.activeSelf);

            // Tapping the board sends the player to the shelf; on arrival a part is bought for 0 coins.
            int coins = PlayerDataManager.Instance.Coins;
            TillySparePartVisualInteraction.Instance.GetSparePart();
            Assert.True(World.WaitUntil(() => PlayerDataManager.Instance.HasSparePart(), 10f));
            World.Wait(0.5f);
            Assert.Equal(coins, PlayerDataManager.Instance.Coins);
            Assert.True(Vector3.Distance(PlayerAPI.Instance.transform.position, new Vector3(4, 0, 3)) < 1f);
            Assert.False(_parts[0].VisualElement.activeSelf);
            Assert.False(_parts[0].IsInteractable);
            Assert.True(_parts[1].IsInteractable);
            Assert.False(_emptySlot.gameObject.activeSelf);
            Assert.True(UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.PartAvailableImage.enabled);
            // The master tells the shard's other rooms which parts are gone.
            Assert.Contains(peer.Public<UpdateInternalStateMessage>(), m => m.StateTarget == UpdateInternalStateMessage.SerializationForState.Tilly_Parts);

            // Holding a part, the next tap walks the player over but buys nothing.
            TillySparePartVisualInteraction.Instance.GetSparePart();
            World.Wait(5f);
            Assert.Equal(1, PlayerDataManager.Instance.ConsumableInventoryItems.Count(i => i.ItemId == TillyController.TILLY_PART_ITEM_ID));
            Assert.Equal(1, PlayerDataManager.Instance.ConsumableInventoryItems.Single(i => i.ItemId == TillyController.TILLY_PART_ITEM_ID).RemainingUses);

            // With MaxSpareParts used, idle Tilly restocks the shelf.
            Assert.True(World.WaitUntil(() => _parts[0].VisualElement.activeSelf, 6f));
            Assert.All(_parts, p => Assert.True(p.IsInteractable));
        }
    }
}
