/// <summary>
/// Store preview avatar; inherits everything from TemporaryAvatarViewUI unchanged.
/// </summary>
public class StoreAvatarViewUI : TemporaryAvatarViewUI
{

}
