namespace TORBENIA.Airside.CommonCode
{
    /// <summary>
    /// The server's cloud script handlers. A member's name is sent as the ActionId of the cloud
    /// script call, so the names keep the server's spelling.
    /// </summary>
    public enum CloudScriptRequestType
    {
        // Account
        GetAllUsernames,
        AddNewUsername,
        UpdateUsername,
        GiveFirstItems,
        DeleteUser,

        // Currency, goodie bag and membership
        GrantCurrency,
        GetRemainingGoodieBagDays,
        GiveGoodieBag,
        HandleMembershipPurchase,
        CheckIfMemberStatusChanged,
        CheckIfMonthlyCoinsNeeded,
        CancelSubscription,

        // Friends
        InviteFriend,
        AcceptFriend,
        DeclineFriend,
        UninviteFriend,
        AcknowledgeFriendUpdates,
        ResetFriendLists,
        ClearSharedGroupData,

        // World
        GetWorldState,
        GetAirportExpansionState,
        AddContributionToAirportExpansion
    }
}
