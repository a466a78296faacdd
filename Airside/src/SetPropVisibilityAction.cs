/*
 * Shows or hides the renderer kept for one inventory item class on a character's
 * SkinnedMeshCombiner, which is the assigned one, else one found in the owner's parents, with
 * UsePlayer overriding both.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Customisation")]
public class SetPropVisibilityAction : FsmStateAction
{
    #region Properties and Members
    [Tooltip("If an SkinnedMeshCombiner handler is not set, we will look for one in the parent object.")]
    [CheckForComponent(typeof(SkinnedMeshCombiner))]
    public SkinnedMeshCombiner SkinnedMeshCombiner;

    [Tooltip("If set to true, we'll lock our player always, else we'll use the AnimationHandler above.")]
    public bool UsePlayer;

    public InventoryHelpers.InventoryItemClass ItemClass;

    public bool Visibility;
    #endregion Properties and Members

    /// <summary>
    /// Called when the action is executed.
    /// </summary>
    public override void OnEnter()
    {
        if (SkinnedMeshCombiner == null)
        {
            SkinnedMeshCombiner = Owner.GetComponentInParent<SkinnedMeshCombiner>();
        }

        if (UsePlayer)
        {
            SkinnedMeshCombiner = PlayerAPI.Instance.SkinnedMeshCombiner;
        }

        if (SkinnedMeshCombiner == null)
        {
            TORBENIADebug.LogError("No SkinnedMeshCombiner handler found on " + Owner.name + ".");
            Finish();
            return;
        }

        // A class with no entry, or a null renderer, leaves everything unchanged, and the action
        // still finishes without logging.
        if (SkinnedMeshCombiner.meshRenderers.ContainsKey(ItemClass) && SkinnedMeshCombiner.meshRenderers[ItemClass] != null)
        {
            // Only the renderer's enabled flag changes, so a later visit with Visibility true
            // shows it again.
            SkinnedMeshCombiner.meshRenderers[ItemClass].enabled = Visibility;
        }

        Finish();
    }
}
