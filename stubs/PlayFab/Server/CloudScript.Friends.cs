// Stand-in for the title's legacy cloud script on the PlayFab server (in memory): the friend invitation
// actions. Each player's read-only data holds four lists of {PlayFabId, DisplayName}: the invites the
// player sent (pending), the invites the player received (requests), and the players who accepted the
// player's invite or removed the player, until the player acknowledges them. The friendship itself is
// PlayFab's friends list, which each client edits with AddFriend and RemoveFriend.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PlayFab.Server
{
    internal static partial class CloudScript
    {
        private const string PENDING_KEY = "PendingInvitesList";
        private const string REQUESTS_KEY = "FriendRequestsList";
        private const string ACCEPTED_KEY = "AcceptedFriendsList";
        private const string UNINVITED_KEY = "UninvitedFriendList";

        private class FriendSummary
        {
            public string PlayFabId;
            public string DisplayName;
        }

        private static List<FriendSummary> FriendList(Account player, string key)
        {
            string json = player.GetData(player.ReadOnlyData, key);
            return json == null ? new List<FriendSummary>() : JsonConvert.DeserializeObject<List<FriendSummary>>(json);
        }

        private static void SaveFriendList(Account player, string key, List<FriendSummary> list)
        {
            player.SetData(player.ReadOnlyData, key, JsonConvert.SerializeObject(list), PlayFabServer.UtcNow());
        }

        private static bool Has(List<FriendSummary> list, string playFabId)
        {
            return list.Any(f => string.Equals(f.PlayFabId, playFabId, StringComparison.OrdinalIgnoreCase));
        }

        private static void Add(Account owner, string key, Account other)
        {
            List<FriendSummary> list = FriendList(owner, key);
            if (!Has(list, other.PlayFabId))
            {
                list.Add(new FriendSummary { PlayFabId = other.PlayFabId, DisplayName = other.DisplayName });
                SaveFriendList(owner, key, list);
            }
        }

        private static bool Remove(Account owner, string key, string playFabId)
        {
            List<FriendSummary> list = FriendList(owner, key);
            if (list.RemoveAll(f => string.Equals(f.PlayFabId, playFabId, StringComparison.OrdinalIgnoreCase)) == 0)
            {
                return false;
            }
            SaveFriendList(owner, key, list);
            return true;
        }

        /// <summary>The cloud script answers lists as JSON text inside its JSON answer.</summary>
        private static string Json(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        // [[ids]] → { PendingInvitesList: my pending invites, FriendRequestsList: ids newly invited }
        private static object InviteFriend(Call c)
        {
            var invited = new List<string>();
            foreach (string id in Strings(c.Arg(0)))
            {
                Account friend = PlayFabServer.FindAccount(id);
                if (friend == null || friend == c.Caller || c.Caller.Friends.Contains(friend.PlayFabId)
                    || Has(FriendList(c.Caller, PENDING_KEY), id) || Has(FriendList(c.Caller, REQUESTS_KEY), id))
                {
                    c.Write("Not invited: {0}", id);
                    continue;
                }
                Add(c.Caller, PENDING_KEY, friend);
                Add(friend, REQUESTS_KEY, c.Caller);
                invited.Add(friend.PlayFabId);
            }
            return new Dictionary<string, string>
            {
                { PENDING_KEY, Json(FriendList(c.Caller, PENDING_KEY)) },
                { REQUESTS_KEY, Json(invited) }
            };
        }

        // [[ids]] → { FriendRequestsList: my remaining requests, AcceptedFriendsList: ids accepted }
        private static object AcceptFriend(Call c)
        {
            var accepted = new List<string>();
            foreach (string id in Strings(c.Arg(0)))
            {
                Account friend = PlayFabServer.FindAccount(id);
                if (!Remove(c.Caller, REQUESTS_KEY, id) || friend == null)
                {
                    c.Write("No invite from {0}", id);
                    continue;
                }
                Remove(friend, PENDING_KEY, c.Caller.PlayFabId);
                Add(friend, ACCEPTED_KEY, c.Caller);
                accepted.Add(friend.PlayFabId);
            }
            return new Dictionary<string, string>
            {
                { REQUESTS_KEY, Json(FriendList(c.Caller, REQUESTS_KEY)) },
                { ACCEPTED_KEY, Json(accepted) }
            };
        }

        // [[ids]] → { FriendRequestsList: my remaining requests, PendingInvitesList: ids declined }
        private static object DeclineFriend(Call c)
        {
            var declined = new List<string>();
            foreach (string id in Strings(c.Arg(0)))
            {
                Account friend = PlayFabServer.FindAccount(id);
                if (!Remove(c.Caller, REQUESTS_KEY, id))
                {
                    c.Write("No invite from {0}", id);
                    continue;
                }
                if (friend != null)
                {
                    Remove(friend, PENDING_KEY, c.Caller.PlayFabId);
                }
                declined.Add(id);
            }
            return new Dictionary<string, string>
            {
                { REQUESTS_KEY, Json(FriendList(c.Caller, REQUESTS_KEY)) },
                { PENDING_KEY, Json(declined) }
            };
        }

        // [[ids]] → { UninvitedFriendList: ids told they were removed }
        private static object UninviteFriend(Call c)
        {
            var uninvited = new List<string>();
            foreach (string id in Strings(c.Arg(0)))
            {
                Account friend = PlayFabServer.FindAccount(id);
                if (friend == null || !c.Caller.Friends.Contains(friend.PlayFabId))
                {
                    c.Write("Not a friend: {0}", id);
                    continue;
                }
                Add(friend, UNINVITED_KEY, c.Caller);
                uninvited.Add(friend.PlayFabId);
            }
            return new Dictionary<string, string> { { UNINVITED_KEY, Json(uninvited) } };
        }

        // [[accepted ids], [uninvited ids]] → { PendingInvitesList: my pending invites, AcceptedFriendsList and UninvitedFriendList: ids acknowledged }
        private static object AcknowledgeFriendUpdates(Call c)
        {
            List<string> accepted = Strings(c.Arg(0)).Where(id => Remove(c.Caller, ACCEPTED_KEY, id)).ToList();
            List<string> uninvited = Strings(c.Arg(1)).Where(id => Remove(c.Caller, UNINVITED_KEY, id)).ToList();
            return new Dictionary<string, string>
            {
                { PENDING_KEY, Json(FriendList(c.Caller, PENDING_KEY)) },
                { ACCEPTED_KEY, Json(accepted) },
                { UNINVITED_KEY, Json(uninvited) }
            };
        }

        // null → bool
        private static object ResetFriendLists(Call c)
        {
            foreach (string key in new[] { PENDING_KEY, REQUESTS_KEY, ACCEPTED_KEY, UNINVITED_KEY })
            {
                c.Caller.SetData(c.Caller.ReadOnlyData, key, null, c.Now);
            }
            return true;
        }
    }
}
