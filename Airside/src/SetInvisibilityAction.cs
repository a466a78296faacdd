/*
 * Toggles invisibility on a character's SkinnedMeshCombiner and finishes on entry; the combiner is
 * the assigned one, else the nearest in the owner's parents, with UsePlayer overriding both.
 */
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Customization")]
public class SetInvisibilityAction : FsmStateAction
{
    #region Properties and Members
    [Tooltip("If an SkinnedMeshCombiner is not set, we will look for one in the parent object.")]
    [CheckForComponent(typeof(SkinnedMeshCombiner))]
    public SkinnedMeshCombiner SkinnedMeshCombiner;

    [Tooltip("If this is set true, we'll always use the player.")]
    public bool UsePlayer;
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

        // The resolved combiner stays in the public field, so later visits reuse it.
        if (UsePlayer)
        {
            SkinnedMeshCombiner = PlayerAPI.Instance.SkinnedMeshCombiner;
        }

        if (SkinnedMeshCombiner == null)
        {
            TORBENIADebug.LogError("No SkinnedMeshCombiner found on " + Owner.name + ".");
            Finish();
            return;
        }

        // A toggle, not a set: two visits restore the starting state.
        SkinnedMeshCombiner.ToggleInvisibility();
        Finish();
    }
}
