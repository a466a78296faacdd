/// <summary>
/// The skeleton joints props attach to. Each member's name follows "mixamorig:" in the bone name.
/// </summary>
public enum BodyJoint
{
    NONE = 0,
    Head,
    Spine2,
    LeftHand,
    RightHand
}
