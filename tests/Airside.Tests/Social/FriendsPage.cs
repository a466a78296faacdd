/*
 * Builds the phone's friends page as real UI objects and plays the other player's side of
 * friendship. That side means writing the read-only lists that player's cloud script would write,
 * and sending chat status messages. Invited sets up a request and waits for its row, BecomeFriends
 * accepts it, and Tell and Summary build the messages and list entries. InviteAndWait, Notice and
 * Rows read back what the page shows. Build must run after the game has booted and before any
 * helper that takes the panel.
 */
using System;
using System.Linq;
using PlayFab.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Airside.Tests.Game;

namespace Airside.Tests.Social
{
    /// <summary>
    /// The phone's friends page as a scene holds it, and what the other players do on their side
    /// (their cloud script's writes and their chat messages).
    /// </summary>
    public static class FriendsPage
    {
        /// <summary>
        /// Bravo's display name, which the seeded account and the expected row text share.
        /// </summary>
        public const string BRAVO = "PilotBravo";

        // The other player invited this one (its cloud script wrote both lists) and says so.
        public static void Invited(FriendsListPanelUI panel, ChatPeer other, string otherId, string otherName, string myId)
        {
            // Each list is written whole as a one-entry JSON array, which replaces anything there
            // before.
            PlayFabServer.SetUserReadOnlyData(myId, "FriendRequestsList", Summary(otherId, otherName));
            // This player's own name in these tests is "CaptainZed", which FriendsTests also
            // expects to see in outgoing invites.
            PlayFabServer.SetUserReadOnlyData(otherId, "PendingInvitesList", Summary(myId, "CaptainZed"));
            // The chat message is what prompts the page to reload, and the written lists are what
            // it then shows.
            Tell(other, myId, FriendInviteStatusMessage.InviteStatusType.Invited, otherName);
            // Contains matches the full row text, so the row has to show exactly otherName.
            Assert.True(World.WaitUntil(() => Rows<RequestsListElementUI>(panel).Contains(otherName)));
        }

        public static void BecomeFriends(FriendsListPanelUI panel, ChatPeer other, string otherId, string myId)
        {
            // The invite always comes under the name BRAVO, so the row asserts only hold when
            // other is Bravo.
            Invited(panel, other, otherId, BRAVO, myId);
            panel.GetComponentInChildren<RequestsListElementUI>().Accept();
            // Exactly one friend row, and the manager ready, means the accept has gone through.
            Assert.True(World.WaitUntil(() => Rows<FriendListElementUI>(panel).Length == 1 && FriendsManager.Instance.IsReady));
            Assert.Empty(Rows<RequestsListElementUI>(panel));
            // The server's friend list for this player must hold only the other id.
            Assert.Equal(new[] { otherId }, PlayFabServer.GetFriendIds(myId));
        }

        public static void Tell(ChatPeer from, string to, FriendInviteStatusMessage.InviteStatusType what, string fromName)
        {
            FriendInviteStatusMessage message = new FriendInviteStatusMessage { StatusType = what, DisplayName = fromName };
            // The message goes privately to the id in to, sent from the peer's own chat identity.
            from.Tell(to, message);
        }

        public static string Summary(string playFabId, string displayName)
        {
            // The doubled braces are format escapes. For example, Summary("A1", "Bob") gives
            // [{"PlayFabId":"A1","DisplayName":"Bob"}]. The values go in unescaped, so names with
            // quotes would break the JSON.
            return string.Format("[{{\"PlayFabId\":\"{0}\",\"DisplayName\":\"{1}\"}}]", playFabId, displayName);
        }

        /// <summary>
        /// The result is the notice's localisation term, such as "FriendInviteSuccess", and the
        /// notice is dismissed before returning.
        /// </summary>
        public static string InviteAndWait(FriendsListPanelUI panel, string name)
        {
            panel.inviteField.text = name;
            panel.inviteButton.onClick.Invoke();
            // The wait's result is ignored, so a timeout returns PLEASE_WAIT itself as the result.
            World.WaitUntil(() => Notice(panel) != FriendsResponseUI.PLEASE_WAIT);
            string result = Notice(panel);
            // Pressing Ok clears the notice, so the next invite starts from a closed notice.
            panel.FriendsResponseUIInstance.OkButton.onClick.Invoke();
            return result;
        }

        public static string Notice(FriendsListPanelUI panel)
        {
            // Reads the term rather than the text, so checks hold whatever the language.
            return panel.FriendsResponseUIInstance.LocalisedMessageText.LocalisationTerm;
        }

        public static string[] Rows<T>(FriendsListPanelUI panel) where T : FriendListBaseElementUI
        {
            // Rows come in hierarchy order, and the entries are the shown names, not ids.
            return panel.GetComponentsInChildren<T>().Select(row => row.playerName.text).ToArray();
        }

        // The phone's friends page as its scene holds it: a tab and a list for friends, pending
        // invites, requests and account friends, the invite field and button, and the invite notice.
        public static FriendsListPanelUI Build()
        {
            GameObject page = new GameObject("FriendsPage", typeof(RectTransform));
            // Components added to an inactive object don't wake until it is activated. So every
            // field below is set before the panel's own start-up code runs.
            page.SetActive(false);
            // The page has to outlive the scene loads that room travel causes in the joining
            // tests.
            UnityEngine.Object.DontDestroyOnLoad(page);
            FriendsListPanelUI panel = page.AddComponent<FriendsListPanelUI>();
            panel.FriendsListToggle = Part<Toggle>(page, "FriendsTab");
            panel.PendingFriendsToggle = Part<Toggle>(page, "PendingTab");
            panel.FriendRequestsToggle = Part<Toggle>(page, "RequestsTab");
            panel.NativeAccountFriendsToggle = Part<Toggle>(page, "AccountTab");
            panel.inviteField = Part<InputField>(page, "InviteField");
            panel.inviteButton = Part<Button>(page, "InviteButton");
            // The button is wired by hand, so clicking it, or invoking onClick, calls Invite.
            panel.inviteButton.onClick.AddListener(panel.Invite);

            // The order fixes each list's index in the three arrays below: friends 0, pending 1,
            // requests 2, account friends 3.
            Type[] rows = { typeof(FriendListElementUI), typeof(PendingListElementUI), typeof(RequestsListElementUI), typeof(AccountFriendListElementUI) };
            panel.friendsListViews = new ScrollRect[rows.Length];
            panel.contentParentObjects = new ContentSizeFitter[rows.Length];
            panel.friendsListElementPrefabs = new GameObject[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                // List objects are named after their row type, for example "FriendListElementUI" +
                // "List" gives "FriendListElementUIList".
                panel.friendsListViews[i] = Part<ScrollRect>(page, rows[i].Name + "List");
                panel.contentParentObjects[i] = Part<ContentSizeFitter>(panel.friendsListViews[i].gameObject, "Content");
                GameObject row = new GameObject(rows[i].Name, typeof(RectTransform));
                FriendListBaseElementUI element = (FriendListBaseElementUI)row.AddComponent(rows[i]);
                element.playerName = Part<Text>(row, "Name");
                element.playfabID = Part<Text>(row, "Id");
                // Only friend rows get a status image and a View button, which the lanyard test
                // relies on.
                if (element is FriendListElementUI friendRow)
                {
                    friendRow.status = Part<Image>(row, "Status");
                    friendRow.viewButton = Part<Button>(row, "View");
                }
                // The row object acts as the template for that list's entries, and the page never
                // parents or activates it.
                panel.friendsListElementPrefabs[i] = row;
            }

            FriendsResponseUI notice = Part<FriendsResponseUI>(page, "Notice");
            notice.OkButton = Part<Button>(notice.gameObject, "Ok");
            notice.ParentImage = Part<Image>(notice.gameObject, "Background");
            notice.LocalisedTitleText = Part<Localise>(notice.ParentImage.gameObject, "Title");
            notice.LocalisedMessageText = Part<Localise>(notice.ParentImage.gameObject, "Message");
            panel.FriendsResponseUIInstance = notice;

            // Activating last wakes the panel with everything wired, and the short wait lets its
            // first frames run before it is used.
            page.SetActive(true);
            World.Wait(0.1f);
            return panel;
        }
    }
}
