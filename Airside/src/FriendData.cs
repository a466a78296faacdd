/*
 * Wraps a PlayFab FriendInfo and FriendStatus pair, both created empty by the constructor so
 * neither starts null. SortByDisplayName orders entries by TitleDisplayName and fits the
 * Comparison delegate that List.Sort takes.
 */
using PlayFab.ClientModels;

public class FriendData
{
    #region Constructor

    public FriendData()
    {
        AccountData = new FriendInfo();
        StatusData = new FriendStatus();
    }

    #endregion //Constructor

    #region Account Data

    public FriendInfo AccountData { get; set; }
    public FriendStatus StatusData { get; set; }

    #endregion //Account Data

    #region Functions

    public static int SortByDisplayName(FriendData data1, FriendData data2)
    {
        return data1.AccountData.TitleDisplayName.CompareTo(data2.AccountData.TitleDisplayName);
    }

    #endregion //Functions
}
