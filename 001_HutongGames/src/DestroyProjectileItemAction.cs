using HutongGames.PlayMaker;

public class DestroyProjectileItemAction : FsmStateAction
{
    public override void OnEnter()
    {
        // Cleanup is called on a freshly added ProjectileItem, not on one the owner already has.
        var projectileItem = Owner.AddComponent<ProjectileItem>();
        projectileItem.Cleanup();

        Finish();
    }
}
