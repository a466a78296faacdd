/// <summary>
/// Friend record used by the account screens, keyed by Id when no other data is available.
/// </summary>
public class FriendAccountData
{
    #region Constructor

    public FriendAccountData() {}

    #endregion //Constructor

    #region Account Data

    public string Id { get; set; }              // ID is to store a way to identify the account when no other data is available.
    public string DisplayName { get; set; }     // DisplayName is an identifier on what account we have selected.
    public string PlayFabID { get; set; }
    public FriendAccountStatus Status { get; set; }

    #endregion //Account Data

    #region Enums

    public enum FriendAccountStatus
    {
        /// <summary>
        /// The underlying values run 0 to 4 in declaration order.
        /// </summary>
        RequirePlayFabId = 0,
        PendingUserInvite,      // Awaiting the other user to accept or reject.
        NoAccountFound,
        InInviteProcess,
        InFriendList
    }

    #endregion //Enums

    #region Functions

    /// <summary>
    /// This can be passed as a Comparison to List.Sort. It throws if data1 or its DisplayName is
    /// null.
    /// </summary>
    public static int SortByDisplayName(FriendAccountData data1, FriendAccountData data2)
    {
        return data1.DisplayName.CompareTo(data2.DisplayName);
    }

    #endregion //Functions
}
