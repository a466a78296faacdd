/// <summary>
/// Bag sizes of the baggage minigame, smallest first. The values run from 0 without gaps, because
/// the wave data and the bag pools are indexed by them.
/// </summary>
public enum BGBaggageType
{
    Tiny = 0,
    Small,
    Medium,
    Large,
    Jumbo
}
