/// <summary>
/// Adds nothing to TemporaryAvatarViewUI; it is the avatar view type that FriendLanyardPanelUI
/// holds and drives.
/// </summary>
public class FriendLanyardAvatarViewUI : TemporaryAvatarViewUI
{
}
