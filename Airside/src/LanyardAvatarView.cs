/*
 * Names its camera in Awake and leaves that camera disabled once the base view has initialised.
 */
using UnityEngine;

public class LanyardAvatarView : AvatarView
{
    protected override void Awake()
    {
        base.Awake();
        cameraName = "LanyardAvatarViewCamera";
    }

    public override void InitilizeAvatarView()
    {
        base.InitilizeAvatarView();
        Camera.enabled = false;
    }
}
