/*
 * Sets its camera name after the base Awake. On initialisation it makes the camera background
 * fully transparent, keeping its RGB, and turns the camera on.
 */
using UnityEngine;

public class FaceAvatarView : AvatarView
{
    protected override void Awake()
    {
        base.Awake();
        cameraName = "FaceAvatarViewCamera";
    }

    public override void InitilizeAvatarView()
    {
        base.InitilizeAvatarView();
        Color tempColor = Camera.backgroundColor;
        tempColor.a = 0;
        Camera.backgroundColor = tempColor;
        Camera.enabled = true;
    }
}
