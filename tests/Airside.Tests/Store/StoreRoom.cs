/*
 * Builds a store in the current room for the store tests, wired up as a room's scene would have
 * it. Store creates the shop front inactive and adds a StoreManager to it, with the zoomed-out and
 * zoomed-in panels, the camera and player positions and the shelf slots. For every item the store
 * sells it prepares the item's resource asset, then builds the store's screen through Screen and
 * finally activates the front. The item list comes from VersionManager's cached store info, so the
 * catalog and stores must already be loaded, which happens during login. A vending machine always
 * gets a new screen. A normal store's screen is built only when there is no StoreUIManager yet, so
 * a later store uses the one that already exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Airside.Tests.Game;

namespace Airside.Tests.Store
{
    /// <summary>
    /// A store as a room's scene holds it, placed in the room the player stands in: the shop front
    /// (its zoomed-out panel's button walks the player there), the shelves with one slot per item
    /// the store sells, and the store's screen (StoreUIManager, or VendingMachineUIManager for a
    /// vending machine) with its buttons wired as the scene wires them. The items' assets are made
    /// as the project holds them (id, class, mesh, display).
    /// </summary>
    static class StoreRoom
    {
        public static StoreManager Store(string storeId, bool isVendingMachine, int slots)
        {
            GameObject front = new GameObject(storeId);
            // Unity holds back Awake and OnEnable on an inactive object, so StoreManager only
            // starts once every field below has been set.
            front.SetActive(false);
            front.transform.position = new Vector3(4f, 0f, 0f);
            StoreManager store = front.AddComponent<StoreManager>();
            store.StoreId = storeId;
            store.IsVendingMachine = isVendingMachine;
            store.ZoomedOutPanel = Part<Button>(front, "ZoomedOutPanel").gameObject;
            // Clicking the zoomed-out panel calls ShowUI, as the scene's wiring does.
            store.ZoomedOutPanel.GetComponent<Button>().onClick.AddListener(store.ShowUI);
            store.ZoomedInPanel = new GameObject("ZoomedInPanel");
            store.ZoomedInPanel.transform.SetParent(front.transform, false);
            store.TargetCameraPosition = new GameObject("CameraPosition").transform;
            store.TargetCameraPosition.SetParent(front.transform, false);
            GameObject area = new GameObject("PlayerPosition");
            area.transform.SetParent(front.transform, false);
            area.AddComponent<MeshFilter>();
            store.TargetPlayerPosition = area.AddComponent<PositionPicker>();
            store.SpawnPoints = new List<StoreItemHandler>();
            // The slots are named Slot0 up to Slot(slots−1), so slots = 3 gives Slot0, Slot1 and
            // Slot2.
            for (int i = 0; i < slots; i++)
            {
                store.SpawnPoints.Add(Part<StoreItemHandler>(front, "Slot" + i));
            }
            foreach (PlayFab.ClientModels.StoreItem item in VersionManager.Instance.GetCachedStoreInfo(storeId))
            {
                // Vending machine items are prepared as consumables, and other stores' items as
                // clothing.
                if (isVendingMachine)
                {
                    ConsumableAsset(item.ItemId);
                }
                else
                {
                    BodyItemAsset(item.ItemId);
                }
            }

            if (isVendingMachine)
            {
                // VendingMachineUIManager gets its item panel, the texts, the image and the buy
                // button, whose click calls PurchaseItem.
                Screen<VendingMachineUIManager>("VendingMachineUI", (ui, panel) =>
                {
                    ui.VendingMachineParentObject = Part<RectTransform>(panel, "ItemPanel");
                    GameObject itemPanel = ui.VendingMachineParentObject.gameObject;
                    ui.PurchaseItemText = Part<Text>(itemPanel, "ItemName");
                    ui.PurchaseItemQuantityText = Part<Text>(itemPanel, "Quantity");
                    ui.PurchaseItemImage = Part<Image>(itemPanel, "ItemImage");
                    Button buy = Part<Button>(itemPanel, "BuyButton");
                    ui.PurchaseButtonText = Part<Text>(buy.gameObject, "Price");
                    buy.onClick.AddListener(() => ui.PurchaseItem());
                    // The close button gets a CloseCurrentStore component.
                    Part<Button>(panel, "CloseButton").gameObject.AddComponent<CloseCurrentStore>();
                });
            }
            else if (StoreUIManager.Instance == null)
            {
                Screen<StoreUIManager>("StoreUI", (ui, panel) =>
                {
                    ui.PriceText = Part<Text>(panel, "Price");
                    ui.BuyButton = Part<Button>(panel, "BuyButton");
                    ui.BuyButton.onClick.AddListener(() => ui.PurchaseItem());
                    ui.ItemImage = Part<Image>(panel, "ItemImage");
                    ui.ItemNameText = Part<Text>(panel, "ItemName");
                    RawImage view = Part<RawImage>(panel, "AvatarView");
                    // The avatar preview draws into a 256×256 render texture that has a 16-bit
                    // depth buffer.
                    view.texture = new RenderTexture(256, 256, 16);
                    ui.StoreAvatarViewUI = view.gameObject.AddComponent<StoreAvatarViewUI>();
                });
            }
            front.SetActive(true);
            return store;
        }

        static void Screen<T>(string name, Action<T, GameObject> wire) where T : BaseStoreUIManager
        {
            // The screen is built inactive too, so T only starts once wire has set its fields.
            GameObject screen = new GameObject(name, typeof(RectTransform));
            screen.SetActive(false);
            T ui = screen.AddComponent<T>();
            // StorePanel exists before wire runs, so wire can hang its parts on it.
            ui.StorePanel = new GameObject("StorePanel", typeof(RectTransform));
            ui.StorePanel.transform.SetParent(screen.transform, false);
            wire(ui, ui.StorePanel);
            screen.SetActive(true);
        }

        /// <summary>A clothing item's asset: its id and slot, and its skinned mesh.</summary>
        static void BodyItemAsset(string itemId)
        {
            BodyItem item = Resources.Load<BodyItem>(InventoryHelpers.GetCustomisationResourcePath(itemId));
            item.itemId = itemId;
            // The slot is taken from the id's second underscore-separated part, so
            // "Avatar_Torso_1" becomes "Torso" and then InventoryItemClass.Torso. Enum.Parse
            // throws if that part is not a slot name.
            item.itemClass = (InventoryHelpers.InventoryItemClass)Enum.Parse(typeof(InventoryHelpers.InventoryItemClass), itemId.Split('_')[1]);
            // Passing true includes inactive children, so a mesh is only added when the asset has
            // none at all.
            if (item.GetComponentInChildren<SkinnedMeshRenderer>(true) == null)
            {
                SkinnedMeshRenderer mesh = Part<SkinnedMeshRenderer>(item.gameObject, "Mesh");
                // The mesh is given a single bone, a child named mixamorig:Hips, together with an
                // empty mesh, a material using the named shader and 64×64 main and mask textures.
                mesh.bones = new[] { Part<Transform>(item.gameObject, "mixamorig:Hips") };
                mesh.sharedMesh = new Mesh();
                mesh.sharedMaterial = new Material(Shader.Find("Custom/MaskedUnlitRimShader")) { mainTexture = new Texture2D(64, 64) };
                mesh.sharedMaterial.SetTexture("_MaskTex", new Texture2D(64, 64));
            }
        }

        /// <summary>A consumable's asset: uses per purchase, the most a player may hold, its shelf display.</summary>
        static void ConsumableAsset(string itemId)
        {
            ConsumableItem item = Resources.Load<ConsumableItem>(ConsumableHelper.GetResourcePath(itemId));
            item.itemId = itemId;
            item.itemClass = InventoryHelpers.InventoryItemClass.Consumable;
            // Every consumable gets three uses per purchase and a limit of three.
            item.UsageCount = 3;
            item.MaxPurchasable = 3;
            // A display is added only when the asset has none, and the already-purchased tick is
            // placed as a child of it.
            if (item.StoreDisplayHandler == null)
            {
                item.StoreDisplayHandler = Part<StoreDisplayHandler>(item.gameObject, "Display");
                item.StoreDisplayHandler.AlreadyPurchasedTick = Part<SpriteRenderer>(item.StoreDisplayHandler.gameObject, "Tick");
            }
        }
    }
}
