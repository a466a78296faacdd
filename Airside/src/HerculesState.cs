using System;

/// <summary>
/// State of Hercules, the tow tractor. One bit per state, so a state can be tested with HasFlag.
/// Sent as an int.
/// </summary>
[Flags]
public enum HerculesState
{
    None = 0,
    Ready = 1 << 0,
    ParkedInGarage = 1 << 1,
    ShowTowInInteraction = 1 << 2,
    FinishedTowingIn = 1 << 3,
    ShowTowOutInteraction = 1 << 4,
    FinishedTowingOut = 1 << 5,
    GoToAirfield = 1 << 6,
    StartTaxiOut = 1 << 7
}
