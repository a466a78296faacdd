/// <summary>
/// Empty subclass that adds nothing to BaseAvatarViewUI; only the type itself tells it apart.
/// </summary>
public class FaceAvatarViewUI : BaseAvatarViewUI
{
}
