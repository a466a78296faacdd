/*
 * Pending-invite element with no members of its own. The separate type lets FriendsListPanelUI's
 * Awake check the pending prefab.
 */
using UnityEngine;
using UnityEngine.UI;


public class PendingListElementUI : InviteListElementUI
{
}
