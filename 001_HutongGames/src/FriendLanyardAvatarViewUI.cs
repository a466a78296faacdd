public class FriendLanyardAvatarViewUI : TemporaryAvatarViewUI
{
}
