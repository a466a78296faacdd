/// <summary>
/// Shared constants for the baggage game: object tag names that other code compares against, a key
/// named for saving scores, localisation term keys for end-of-game and loading labels, and a 0.1
/// multiplier whose name ties it to converting points into AP.
/// </summary>
public class BGConstants 
{
    public const string POWER_TAG = "Power";
    public const string LUGGAGE_TAG = "Baggage";
    public const string FLOOR_TAG = "Floor";
    public const string DESTINATION_TAG = "Destination";
    public const string LUGGAGE_GO_DOWN_TAG = "BaggageGoDown";
    public const string VEHICLE_TAG = "Vehicle";

    public const string PLAYERPREFS_SAVESCORE_KEY = "BGScores";

    public const string TOTAL_AP_TERM = "BG_TotalAP";
    public const string COLLECTED_BAGGAGES_TERM = "BG_CollectedBaggages";
    public const string DROPPED_BAGGAGES_TERM = "BG_DroppedBaggages";
    public const string CAUGHT_POWERUPS_TERM = "BG_CaughtPowerups";
    public const string COINS_EARNT_TERM = "BG_CoinsEarnt";

    public const string STATE_LOADING_TERM = "BG_State_Loading";
    public const string STATE_UNLOADING_TERM = "BG_State_Unloading";

    public const float POINT_TO_AP_MULTIPLIER = 0.1f;
}
