/*
 * Removes the player avatar's equipped item of one customisation class when the state is entered.
 * It resolves the owner's parent GameObject, reads the item id for ItemClass from the character
 * visual data, and asks PlayerDataManager to unequip it. With no parent it logs an error; every
 * path ends in Finish.
 */
using TORBENIA.GeneralExtensions;
using TORBENIA.UnityExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// Uneuip an item.
[ActionCategory("TORBENIA/Customisations")]
public class UnequipItemAction : FsmStateAction
{
    public InventoryHelpers.InventoryItemClass ItemClass;
    public bool PersistentSave;

    public override void OnEnter()
    {
        var parent = Owner.transform.parent;
        var go = parent != null ? parent.gameObject : null;

        if (go == null)
        {
            TORBENIADebug.LogError(string.Format("No GameObject on {0}.", Owner.name));
            Finish();
            return;
        }

        if (go.IsPlayerAvatar())
        {
            var id = PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds[ItemClass];
            // A null or empty id for this class skips the unequip call entirely.
            if (!string.IsNullOrEmpty(id))
            {
                PlayerDataManager.Instance.UnequipItem(id, PersistentSave, true);
                
            }
        }

        Finish();
    }
}
