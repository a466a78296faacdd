/// <summary>
/// The Unity layers the code puts objects on or filters by. Each member's name (through ToString,
/// for LayerMask.NameToLayer) is the layer's name.
/// </summary>
public enum LayerName
{
    UI,
    Avatar,
    LocalAvatar,
    ProxyAvatar,
    TemporaryAvatarUI,
    PlayerOHDUI,
    StoreOHDUI,
    BlockClick
}
