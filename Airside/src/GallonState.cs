using System;

/// <summary>
/// State of Gallon, the fuel truck. One bit per state, so a state can be tested with HasFlag and
/// kept while another is added. Sent as an int.
/// </summary>
[Flags]
public enum GallonState
{
    None = 0,
    Ready = 1 << 0,
    ParkedInGarage = 1 << 1,
    GoToBreakingSpot = 1 << 2,
    ShowFuellingInteraction = 1 << 3,
    FinishedFuellingInteraction = 1 << 4,
    DecideShouldBreak = 1 << 5,
    ShowBreakingInteraction = 1 << 6,
    GoToGarage = 1 << 7,
    GoToFuellingSpot = 1 << 8
}
