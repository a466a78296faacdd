/*
 * Shows a translated term or, failing that, an icon over the head of the owner's parent character,
 * and hides the chat UI when that character is the player's avatar; every path finishes on entry.
 */
using TORBENIA.UnityExtensions;
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Chat")]
public class ChatAction : FsmStateAction
{
    #region Properties
    [Note("This is the localisation term that is going to be displayed.")]
    public string Term;

    [Note("This is the sprite to be displayed on the OHD")]
    public Sprite Icon;
    #endregion Properties

    /// <summary>
    /// Called when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        // A root owner has no parent, so this yields null and the action logs and finishes.
        GameObject playerGameObject = Owner.transform.parent != null ? Owner.transform.parent.gameObject : null;

        if (playerGameObject == null)
        {
            TORBENIADebug.LogError("No GameObject on " + Owner.name + ".");
            Finish();
            return;
        }

        PlayerOHD playerOhd = playerGameObject.GetComponent<PlayerOHD>();

        if (playerOhd == null)
        {
            TORBENIADebug.LogError("No PlayerOHD on " + playerGameObject.name + ".");
            Finish();
            return;
        }

        // Term takes priority over Icon; with neither set nothing is shown, but the avatar check
        // still runs.
        if (!string.IsNullOrEmpty(Term))
        {
            playerOhd.ShowLocalOHD(LocalisationManager.Instance.GetTermTranslation(Term));
        }
        else if (Icon != null)
        {
            playerOhd.ShowLocalOHD(Icon);
        }

        if (playerGameObject.IsPlayerAvatar())
        {
            UIManager.Instance.ChatUIInstance.ShowChatUI(false);
        }
        Finish();
    }
}
