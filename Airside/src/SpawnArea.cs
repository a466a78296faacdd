/// <summary>
/// PositionPicker that carries its entry lobbies, an instance id and the owning SpawnManager.
/// </summary>
public class SpawnArea : PositionPicker
{
    public SceneConstants.Scene[] EntryLobbyList;

    public int InstanceId { get; set; }
    public SpawnManager SpawnManagerInstance { get; set; }
}
