/// <summary>
/// The decisions the master client takes for the shard, so that every client sees the same
/// outcome. Sent as an int.
/// </summary>
public enum AirportDecision
{
    ShouldFrankBreak,
    ShouldGallonBreak,
    ShouldStellaBreak,
    ShouldLssBreak
}
