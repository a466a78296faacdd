using TORBENIA.UnityExtensions;
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Customisations")]
public class SetHairColorAction : FsmStateAction
{
    /// <summary>
    /// Current hair id we want to change player to.
    /// </summary>
    public FsmString HairColorId;

    /// <summary>
    /// Old hair id.
    /// </summary>
    public FsmString OldHairColorId;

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

        // Only the local player's avatar is recoloured. Other characters just finish.
        if (playerGameObject.IsPlayerAvatar())
        {
            // The old colour is read before the change, so it holds the previous value for a later
            // restore.
            if (OldHairColorId != null)
            {
                OldHairColorId.Value = PlayerDataManager.Instance.CharacterVisualDataInstance.HairColorItemId;
            }

            if (HairColorId != null)
            {
                PlayerDataManager.Instance.ChangeHairColor(HairColorId.Value);
            }
            FsmDebugUtility.Log("Is Being Changed Hair Color.");
        }

        Finish();
    }
}
