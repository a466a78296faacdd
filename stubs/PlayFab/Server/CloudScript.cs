// Stand-in for the title's legacy cloud script on the PlayFab server (in memory): RunCloudScript sends
// the action name and its parameters as JSON; a small handler per action answers from the request and
// the server's state, and its answer goes back as JSON (ResultsEncoded) and decoded (Results).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.Server
{
    internal static partial class CloudScript
    {
        /// <summary>One cloud script run: who called, the parameters as sent, and the log it writes.</summary>
        internal class Call
        {
            public Account Caller;
            public JArray Args;
            public readonly StringBuilder Log = new StringBuilder();

            public DateTime Now { get { return PlayFabServer.UtcNow(); } }
            public TitleConfig Title { get { return PlayFabServer.Title; } }

            public JToken Arg(int index)
            {
                if (Args == null || index >= Args.Count)
                {
                    throw new PlayFabServerException(PlayFabErrorCode.InvalidParams, "Missing parameter " + index);
                }
                return Args[index];
            }

            public void Write(string format, params object[] args)
            {
                Log.AppendLine(string.Format(format, args));
            }
        }

        private static readonly Dictionary<string, Func<Call, object>> Handlers = new Dictionary<string, Func<Call, object>>
        {
            { "GiveFirstItems", GiveFirstItems },
            { "CheckIfMemberStatusChanged", CheckIfMemberStatusChanged },
            { "CancelSubscription", CancelSubscription },
            { "HandleMembershipPurchase", HandleMembershipPurchase },
            { "CheckIfMonthlyCoinsNeeded", CheckIfMonthlyCoinsNeeded },
            { "GrantCurrency", GrantCurrency },
            { "GetRemainingGoodieBagDays", GetRemainingGoodieBagDays },
            { "GiveGoodieBag", GiveGoodieBag },
            { "GetAllUsernames", GetAllUsernames },
            { "AddNewUsername", AddNewUsername },
            { "UpdateUsername", UpdateUsername },
            { "DeleteUser", DeleteUser },
            { "ClearSharedGroupData", ClearSharedGroupData },
            { "InviteFriend", InviteFriend },
            { "AcceptFriend", AcceptFriend },
            { "DeclineFriend", DeclineFriend },
            { "UninviteFriend", UninviteFriend },
            { "AcknowledgeFriendUpdates", AcknowledgeFriendUpdates },
            { "ResetFriendLists", ResetFriendLists },
            { "GetAirportExpansionState", GetAirportExpansionState },
            { "AddContributionToAirportExpansion", AddContributionToAirportExpansion },
            { "GetWorldState", GetWorldState },
        };

        /// <summary>Title-wide shared group data (key → JSON text), e.g. the list of every username taken.</summary>
        private static readonly Dictionary<string, string> SharedGroupData = new Dictionary<string, string>();

        internal static void ResetTitleState()
        {
            SharedGroupData.Clear();
            Contributions.Clear();
        }

        internal static RunCloudScriptResult Run(Account caller, RunCloudScriptRequest request)
        {
            Func<Call, object> handler;
            if (request.ActionId == null || !Handlers.TryGetValue(request.ActionId, out handler))
            {
                throw new PlayFabServerException(PlayFabErrorCode.CloudScriptNotFound, "No cloud script action '" + request.ActionId + "'");
            }

            // The parameters cross the wire as JSON, as they would to the real server.
            string paramsJson = JsonConvert.SerializeObject(request.Params);
            var call = new Call
            {
                Caller = caller,
                Args = request.Params == null ? new JArray() : JToken.Parse(paramsJson) as JArray ?? new JArray(JToken.Parse(paramsJson))
            };

            object answer;
            try
            {
                answer = handler(call);
            }
            catch (PlayFabServerException)
            {
                throw;
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is ArgumentException || e is OverflowException)
            {
                throw new PlayFabServerException(PlayFabErrorCode.CloudScriptError, request.ActionId + ": bad parameters " + paramsJson + " (" + e.Message + ")");
            }

            string encoded = JsonConvert.SerializeObject(answer);
            // Only ResultsEncoded, Results and ActionLog are filled in. PlayFab's legacy cloud
            // script result also names the action, the script version and revision, and the run
            // time.
            return new RunCloudScriptResult
            {
                ResultsEncoded = encoded,
                Results = JsonConvert.DeserializeObject(encoded),
                ActionLog = call.Log.ToString()
            };
        }

        // ---------------------------------------------------------------------------------------
        // Helpers over player data
        // ---------------------------------------------------------------------------------------

        private static string[] Strings(JToken token)
        {
            return token.Type == JTokenType.Array ? token.Values<string>().ToArray() : new[] { (string)token };
        }

        private static int Currency(Account account, string code)
        {
            int balance;
            return account.VirtualCurrency.TryGetValue(code, out balance) ? balance : 0;
        }
    }
}
