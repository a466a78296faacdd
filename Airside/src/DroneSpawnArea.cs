/// <summary>
/// SpawnArea subtype that adds no members of its own.
/// </summary>
public class DroneSpawnArea : SpawnArea
{
}
