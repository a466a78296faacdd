/// <summary>
/// Pairs a PlayFab ID with a display name. SortByDisplayName compares display names with
/// string.CompareTo, matching the Comparison delegate List.Sort takes.
/// </summary>
public class FriendSummaryData
{
    #region Constructor

    public FriendSummaryData() {}

    #endregion //Constructor

    #region Summary Data

    public string PlayFabId { get; set; }
    public string DisplayName { get; set; }

    #endregion //Summary Data

    #region Functions

    public static int SortByDisplayName(FriendSummaryData data1, FriendSummaryData data2)
    {
        return data1.DisplayName.CompareTo(data2.DisplayName);
    }

    #endregion //Functions
}
