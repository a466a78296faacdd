/*
 * A button for one consumable item. Each time it is enabled, and after a consume request succeeds,
 * UpdateButton finds the matching item in the consumable panel's CurrentConsumableInventoryItems,
 * shows the remaining uses and reorders the button among its siblings. A click plays a sound and
 * then does one of three things: it spawns the consumable and asks the server to use one, it shows
 * a can't-do-that warning, or it shows a locked-item error. ConsumablePanelUI assigns Id and
 * CollisionType when it creates the button.
 */
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ConsumableMenuItemUI : MonoBehaviour
{
    public Text NumberSlot;

    private Button _buttonComponent;
    private ItemInstance _itemFromInventory;
    private bool _interactable = true;

    public string Id { get; set; }
    public bool Interactable { get { return _interactable; } set { _interactable = value; } }
    public NetworkSpawner.CollisionType CollisionType { get; set; }

    private void Awake()
    {
        _buttonComponent = this.CheckComponentExists<Button>();
    }

    private void OnEnable()
    {
        // The listener is added on enable and removed on disable, so enabling the button again
        // does not stack a second listener.
        _buttonComponent.onClick.AddListener(OnClick);
        UpdateButton();
    }

    private void OnDisable()
    {
        _buttonComponent.onClick.RemoveListener(OnClick);
    }

    private void OnClick()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());

        if (Interactable)
        {
            // Nothing is spent or spawned when the spawner refuses this collision type; the player
            // only gets the can't-do-that-right-now warning.
            if (PlayerAPI.Instance.NetworkSpawner.CanSpawnResource(CollisionType))
            {
                //turn on movement
                PlayerAPI.Instance.PlayerMovement.ToggleMovement(true, true, true);

                //close ui
                UIManager.Instance.EmoteUIInstance.ToggleEmoteUI();

                //ask server to consume one use
                PlayerDataManager.Instance.UseConsumableItem(_itemFromInventory.ItemInstanceId, OnSuccess);

                //spawn object
                var resourcePath = ConsumableHelper.GetResourcePath(Id);
                // The consume request is sent before the spawn, and the count on the button
                // changes only when OnSuccess runs after the server replies.
                PlayerAPI.Instance.NetworkSpawner.SpawnResourceObject(resourcePath, CollisionType);
            }
            else
            {
                UIManager.Instance.EmoteUIInstance.ShowErrorCantDoThatRightNow();
            }
        }
        else
        {
            // A button that is not interactable has no matching inventory item or has zero uses
            // left.
            UIManager.Instance.EmoteUIInstance.ShowErrorUI(Id);
        }
    }

    private void OnSuccess(ConsumeItemResult result)
    {
        UpdateButton();
    }

    public void UpdateButton()
    {
        _itemFromInventory = UIManager.Instance.EmoteUIInstance.ConsumablePanelUI.CurrentConsumableInventoryItems.Find(p => p.ItemId == Id);
        // A missing item and an item with 0 remaining uses both lock the button. A missing item
        // shows "0".
        Interactable = _itemFromInventory != null && _itemFromInventory.RemainingUses > 0;

        //set text
        NumberSlot.text = (_itemFromInventory == null) ? "0" : _itemFromInventory.RemainingUses.ToString();

        //move to front or back
        if (Interactable)
        {
            // The item's position in the inventory list becomes its sibling index, so usable items
            // follow inventory order while used-up ones go to the end.
            int index = UIManager.Instance.EmoteUIInstance.ConsumablePanelUI.CurrentConsumableInventoryItems.FindIndex(p => p.ItemId == Id);
            transform.SetSiblingIndex(index);
        }
        else
        {
            transform.SetAsLastSibling();
        }
    }

    private void OnDataUpdated()
    {
        UpdateButton();
    }
}
