/*
 * One spare-part pickup on a shelf: tapping it walks the player to a random spot from a sibling
 * PositionPicker and, on arrival, buys a zero-price spare-part consumable. The purchase runs only
 * when the player has no such item or its RemainingUses is 0. While the purchase is pending all
 * parts are disabled through TillyController, and both callbacks re-enable them. Success also
 * takes the part at LocationIndex off the shelf and refreshes the spare-part image and HUD.
 */
using UnityEngine;
using PlayFab.ClientModels;

public class TillySparePartConsumable : MonoBehaviour
{
    //---------------------------------------------------------------------
    // Public fields
    //---------------------------------------------------------------------

    public int LocationIndex;
    public GameObject VisualElement;

    /// <summary>
    /// Found among the parent's children, so this object needs a parent that also holds a
    /// PositionPicker.
    /// </summary>
    private PositionPicker PlayerPositionPicker;
    private bool _isInterectable = true;

    //---------------------------------------------------------------------
    // Unity functions
    //---------------------------------------------------------------------

    void Start()
    {
        PlayerPositionPicker = transform.parent.GetComponentInChildren<PositionPicker>();

        // A missing picker only warns, and ClickedOnConsumable then throws when it asks the picker
        // for a position.
        if(PlayerPositionPicker == null)
        {
            TORBENIADebug.LogWarningFormat("Tilly part {0} did not find play position picker",this.name);
        }
    }
    //---------------------------------------------------------------------
    // Public functions
    //---------------------------------------------------------------------

    public bool IsInteractable
    {
        set { _isInterectable = value; }
        get { return _isInterectable; }
    }

    public void ReplenishConsumable()
    {
        IsInteractable = true;
        // Replenish and HidePart set the visual and the interactable flag together.
        VisualElement.SetActive(true);
    }

    public void HidePart()
    {
        IsInteractable = false;
        VisualElement.SetActive(false);
    }

    public void ClickedOnConsumable()
    {
        if(!IsInteractable)
        {
            return;
        }

        // ArrivedAtDestination runs when the player reaches the picked position.
        PlayerAPI.Instance.PlayerMovement.SetTargetPosition(PlayerPositionPicker.GetRandomPosition(),ArrivedAtDestination,false);
    }

    //---------------------------------------------------------------------
    // Private functions
    //---------------------------------------------------------------------

    private void ArrivedAtDestination()
    {
        ItemInstance tillyPartConsumable = PlayerDataManager.Instance.GetInventoryItemById("Consumable_TillyPart");

        // A player who still has uses left gets nothing from arriving here.
        if(tillyPartConsumable == null || tillyPartConsumable.RemainingUses == 0)
        {
            TORBENIADebug.LogWarning("Purchasing item...");

            //Play animation
            PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.UseMap);
            // All parts are disabled during the purchase; both callbacks enable them again.
            TillyController.Instance.SetPartsState(false);

            // Buys the "Consumable_TillyPart" item from the "Generic_Store" store at price 0 with
            // currency code "cn".
            PlayerDataManager.Instance.PurchaseItem("Consumable_TillyPart","cn",0,OnSuccessGettingSparePart,OnFailedAddingSparePart,"Generic_Store");
        }
    }

    void OnFailedAddingSparePart(PlayFab.PlayFabError error)
    {
        TORBENIADebug.LogWarning("TODO: Failed adding spare part. Error: " + error + ".");
        TillyController.Instance.SetPartsState(true);
    }

    void OnSuccessGettingSparePart(PurchaseItemResult result)
    {
        // A null result is logged as 1 part.
        TORBENIADebug.Log("TODO: Success adding " + (result == null ? 1 : result.Items.Count) + " spare parts.");
        TillyController.Instance.SetPartsState(true);
        // Only a successful purchase removes this part from its shelf slot.
        TillyController.Instance.TakePartFromShelve(LocationIndex);
        TillySparePartVisualInteraction.Instance.UpdateImageState(true);
        UIManager.Instance.PlayerHUDUIInstance.TopBarPanelUI.SparePartUI.UpdatePartState();
    }
}
