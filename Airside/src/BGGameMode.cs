/// <summary>
/// The direction of the baggage minigame: loading a plane (bags travel left to right) or
/// unloading it (right to left).
/// </summary>
public enum BGGameMode
{
    LeftToRight,
    RightToLeft
}
