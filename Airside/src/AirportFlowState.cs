using System;

/// <summary>
/// Progress of the current plane's turnaround. Each vehicle adds its bit when its part is done;
/// None starts the next countdown. Sent as an int.
/// </summary>
[Flags]
public enum AirportFlowState
{
    None = 0,
    Started = 1 << 0,
    GallonReady = 1 << 1,
    FrankReady = 1 << 2,
    StellaEmbarkReady = 1 << 3,
    StellaDisembarkReady = 1 << 4,
    PlaneLoadReady = 1 << 5,
    LssUnloadReady = 1 << 6
}
