/// <summary>
/// Where a plane is in its visit, in order. Sent as an int.
/// </summary>
public enum PlaneState
{
    Inactive = 0,
    Ready,
    Landing,
    Landed,
    OnAirfieldUnloading,
    OnAirfieldLoading,
    ReadyForTakeoff,
    TakingOff
}
