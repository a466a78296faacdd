using HutongGames.PlayMaker;

public class DestroyProjectileItemAction : FsmStateAction
{
    public override void OnEnter()
    {
        // Cleanup is called on the ProjectileItem the owner already has.
        var projectileItem = Owner.GetComponent<ProjectileItem>();
        if (projectileItem != null)
            projectileItem.Cleanup();

        Finish();
    }
}
