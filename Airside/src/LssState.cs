using System;

/// <summary>
/// State of Lifty, Shifty and Swifty, the baggage vehicles. One bit per state, so a state can be
/// tested with HasFlag and kept while another is added. Sent as an int.
/// </summary>
[Flags]
public enum LssState
{
    None = 0,
    Ready = 1 << 0,
    ParkedInGarage = 1 << 1,
    GoToBreakingSpot = 1 << 2,
    ShowPlaneUnloadingInteraction = 1 << 3,
    FinishedPlaneUnloadingInteraction = 1 << 4,
    ShowLssUnloadingInteraction = 1 << 5,
    LssUnloading = 1 << 6,
    FinishedLssUnloadingInteraction = 1 << 7,
    ShowLssLoadingInteraction = 1 << 8,
    LssLoading = 1 << 9,
    FinishedLssLoadingInteraction = 1 << 10,
    ShowPlaneLoadingInteraction = 1 << 11,
    FinishedPlaneLoadingInteraction = 1 << 12,
    ShowRefuellingInteraction = 1 << 13,
    FinishedRefuellingInteraction = 1 << 14,
    ShowMaintenanceInteraction = 1 << 15,
    FinishedMaintenanceInteraction = 1 << 16,
    DecideShouldBreak = 1 << 17,
    GoToGarage = 1 << 18,
    BreakDownOutsideAirport01 = 1 << 19,
    DoNotBreakOutsideAirport01 = 1 << 20
}
