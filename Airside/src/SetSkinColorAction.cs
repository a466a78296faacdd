/*
 * On entry, resolves the owner's parent GameObject. If it is the player avatar, the action stores
 * the current skin color id and applies the new one through PlayerDataManager. With no parent it
 * logs an error, a non-avatar parent is left unchanged, and every path ends in Finish.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;
using HutongGames.PlayMaker;

// Set the skin color id.
[ActionCategory("TORBENIA/Customisations")]
public class SetSkinColorAction : FsmStateAction
{
    public FsmString SkinColorId;
    public FsmString OldSkinColorId;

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
            // The old id is read before ChangeSkinColor runs, so OldSkinColorId receives the
            // previous value rather than the new one.
            if (OldSkinColorId != null) OldSkinColorId.Value = PlayerDataManager.Instance.CharacterVisualDataInstance.SkinColorItemId;
            if (SkinColorId != null) PlayerDataManager.Instance.ChangeSkinColor(SkinColorId.Value);
            FsmDebugUtility.Log("Is Being Changed Skin Color.");
        }

        Finish();
    }
}
