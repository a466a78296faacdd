// Stand-in for the PlayFab client SDK (PlayFab.PlayFabError, PlayFabErrorCode, ErrorCallback):
// the error the in-memory PlayFab server stand-in answers through a call's error callback.
using System.Collections.Generic;

namespace PlayFab
{
    public delegate void ErrorCallback(PlayFabError error);

    public enum PlayFabErrorCode
    {
        InvalidParams,
        InvalidTitleId,
        NotAuthenticated,
        AccountNotFound,
        InvalidGoogleToken,
        LinkedAccountAlreadyClaimed,
        AccountAlreadyLinked,
        NameNotAvailable,
        InvalidDisplayName,
        CatalogNotFound,
        StoreNotFound,
        ItemNotFound,
        WrongVirtualCurrency,
        WrongPrice,
        InsufficientFunds,
        NoRemainingUses,
        UsersAlreadyFriends,
        FriendNotFound,
        CloudScriptNotFound,
        CloudScriptError
    }

    public class PlayFabError
    {
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
    }
}
