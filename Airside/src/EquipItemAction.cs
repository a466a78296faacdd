using TORBENIA.UnityExtensions;
using HutongGames.PlayMaker;
using PlayFab.ClientModels;
using UnityEngine;

[ActionCategory("TORBENIA/Customisations")]
public class EquipItemAction : FsmStateAction
{
    /// <summary>
    /// The item identifier to equip.
    /// </summary>
    public FsmString ItemId;

    /// <summary>
    /// Should we save (and unequip the old outfit setup).
    /// </summary>
    public bool PersistentSave;

    /// <summary>
    /// Returns the item that's going to be unequipped.
    /// </summary>
    [Note("Remember store this variable called UnequippedItem to store what was unequipped.")]
    public FsmString UnequippedItem;

    /// <summary>
    /// Callend by Playmaker when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        GameObject playerGameObject = Owner.transform.parent != null ? Owner.transform.parent.gameObject : null;

        if (playerGameObject == null)
        {
            TORBENIADebug.LogError("No GameObject on " + Owner.name + ".");
            Finish();
            return;
        }

        // Only the local player's avatar is changed. For any other character the action just
        // finishes.
        if (playerGameObject.IsPlayerAvatar())
        {
            ItemInstance unequippedItem;
            PlayerDataManager.Instance.EquipItem(ItemId.Value, out unequippedItem, PersistentSave, true);

            // UnequippedItem keeps its previous value when nothing was unequipped.
            if (unequippedItem != null && UnequippedItem != null)
            {
                UnequippedItem.Value = unequippedItem.ItemId;
            }
        }
        Finish();
    }
}
