using System;

/// <summary>
/// State of Stella, the passenger bus. One bit per state, so a state can be tested with HasFlag
/// and kept while another is added. Sent as an int.
/// </summary>
[Flags]
public enum StellaState
{
    None = 0,
    Ready = 1 << 0,
    ParkedInGarage = 1 << 1,
    GoToBreakingSpot = 1 << 2,
    ShowDisembarkingInteraction = 1 << 3,
    DisembarkingPassengers = 1 << 4,
    FinishedDisembarkingInteraction = 1 << 5,
    ShowEmbarkingInteraction = 1 << 6,
    EmbarkingPassengers = 1 << 7,
    FinishedEmbarkingInteraction = 1 << 8,
    DecideShouldBreak = 1 << 9,
    ShowBreakingInteraction = 1 << 10,
    GoToGarage = 1 << 11
}
