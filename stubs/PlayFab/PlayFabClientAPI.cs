// Stand-in for the PlayFab client SDK (PlayFab.PlayFabClientAPI, legacy client API): each call goes to
// the in-memory server stand-in (PlayFab.Server.PlayFabServer) and its answer reaches the result or the
// error callback on a later frame, as a reply from a real server would.
using System;
using PlayFab.ClientModels;
using PlayFab.Server;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public delegate void ProcessApiCallback<in TResult>(TResult result) where TResult : PlayFabResultCommon;

        /// <summary>The session ticket of the last successful login, sent with every other call.</summary>
        private static string _sessionTicket;

        internal static void ForgetSession()
        {
            _sessionTicket = null;
        }

        // ---- Login ----

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, ProcessApiCallback<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Login(request, r => PlayFabServer.LoginWithCustomID(r.TitleId ?? PlayFabSettings.TitleId, r.CustomId, r.CreateAccount ?? false), resultCallback, errorCallback);
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, ProcessApiCallback<LoginResult> resultCallback, ErrorCallback errorCallback)
        {
            Login(request, r => PlayFabServer.LoginWithGoogleAccount(r.TitleId ?? PlayFabSettings.TitleId, r.AccessToken, r.CreateAccount ?? false), resultCallback, errorCallback);
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, ProcessApiCallback<GetPhotonAuthenticationTokenResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetPhotonAuthenticationToken, resultCallback, errorCallback);
        }

        // ---- Account ----

        public static void GetAccountInfo(GetAccountInfoRequest request, ProcessApiCallback<GetAccountInfoResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetAccountInfo, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, ProcessApiCallback<UpdateUserTitleDisplayNameResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.UpdateUserTitleDisplayName, resultCallback, errorCallback);
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, ProcessApiCallback<LinkGoogleAccountResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.LinkGoogleAccount, resultCallback, errorCallback);
        }

        public static void GetPlayFabIDsFromGoogleIDs(GetPlayFabIDsFromGoogleIDsRequest request, ProcessApiCallback<GetPlayFabIDsFromGoogleIDsResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetPlayFabIDsFromGoogleIDs, resultCallback, errorCallback);
        }

        // ---- Player data ----

        public static void GetUserCombinedInfo(GetUserCombinedInfoRequest request, ProcessApiCallback<GetUserCombinedInfoResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetUserCombinedInfo, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, ProcessApiCallback<UpdateUserDataResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.UpdateUserData, resultCallback, errorCallback);
        }

        // ---- Title data, catalog and stores ----

        public static void GetTitleData(GetTitleDataRequest request, ProcessApiCallback<GetTitleDataResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetTitleData, resultCallback, errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, ProcessApiCallback<GetCatalogItemsResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetCatalogItems, resultCallback, errorCallback);
        }

        public static void GetStoreItems(GetStoreItemsRequest request, ProcessApiCallback<GetStoreItemsResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetStoreItems, resultCallback, errorCallback);
        }

        // ---- Inventory ----

        public static void PurchaseItem(PurchaseItemRequest request, ProcessApiCallback<PurchaseItemResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.PurchaseItem, resultCallback, errorCallback);
        }

        public static void ConsumeItem(ConsumeItemRequest request, ProcessApiCallback<ConsumeItemResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.ConsumeItem, resultCallback, errorCallback);
        }

        public static void GetUserInventory(GetUserInventoryRequest request, ProcessApiCallback<GetUserInventoryResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetUserInventory, resultCallback, errorCallback);
        }

        // ---- Friends ----

        public static void GetFriendsList(GetFriendsListRequest request, ProcessApiCallback<GetFriendsListResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.GetFriendsList, resultCallback, errorCallback);
        }

        public static void AddFriend(AddFriendRequest request, ProcessApiCallback<AddFriendResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.AddFriend, resultCallback, errorCallback);
        }

        public static void RemoveFriend(RemoveFriendRequest request, ProcessApiCallback<RemoveFriendResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, PlayFabServer.RemoveFriend, resultCallback, errorCallback);
        }

        // ---- Cloud script ----

        public static void GetCloudScriptUrl(GetCloudScriptUrlRequest request, ProcessApiCallback<GetCloudScriptUrlResult> resultCallback, ErrorCallback errorCallback)
        {
            // This call answers an empty result with no URL set, unlike the PlayFab service, which
            // answers with the URL of the title's cloud script endpoint.
            Call(request, (account, r) => new GetCloudScriptUrlResult(), resultCallback, errorCallback);
        }

        public static void RunCloudScript(RunCloudScriptRequest request, ProcessApiCallback<RunCloudScriptResult> resultCallback, ErrorCallback errorCallback)
        {
            Call(request, CloudScript.Run, resultCallback, errorCallback);
        }

        // ---- Delivery ----

        private static void Login<TRequest>(TRequest request, Func<TRequest, LoginResult> handler, ProcessApiCallback<LoginResult> resultCallback, ErrorCallback errorCallback)
            where TRequest : PlayFabRequestCommon
        {
            LoginResult result = null;
            PlayFabError error = Answer(request, () =>
            {
                result = handler(request);
                result.Request = request;
            });
            UnityRuntime.RunLater(() =>
            {
                if (error == null)
                {
                    _sessionTicket = result.SessionTicket;
                }
                Deliver(result, error, resultCallback, errorCallback);
            });
        }

        private static void Call<TRequest, TResult>(TRequest request, Func<Account, TRequest, TResult> handler, ProcessApiCallback<TResult> resultCallback, ErrorCallback errorCallback)
            where TRequest : PlayFabRequestCommon
            where TResult : PlayFabResultCommon
        {
            TResult result = null;
            PlayFabError error = Answer(request, () =>
            {
                Account caller = PlayFabServer.AccountOfSession(_sessionTicket);
                if (caller == null)
                {
                    throw new PlayFabServerException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                }
                result = handler(caller, request);
                result.Request = request;
            });
            UnityRuntime.RunLater(() => Deliver(result, error, resultCallback, errorCallback));
        }

        /// <summary>Runs the server side now; returns the error it answered, or null.</summary>
        private static PlayFabError Answer(PlayFabRequestCommon request, Action serve)
        {
            try
            {
                if (request == null)
                {
                    throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "Request is null");
                }
                PlayFabServer.LoadSavedState();
                serve();
                return null;
            }
            catch (PlayFabServerException e)
            {
                return e.ToError();
            }
            finally
            {
                PlayFabServer.SaveState();
            }
        }

        private static void Deliver<TResult>(TResult result, PlayFabError error, ProcessApiCallback<TResult> resultCallback, ErrorCallback errorCallback)
            where TResult : PlayFabResultCommon
        {
            if (error != null)
            {
                if (errorCallback != null)
                {
                    errorCallback(error);
                }
                return;
            }

            if (resultCallback != null)
            {
                resultCallback(result);
            }
        }
    }
}
