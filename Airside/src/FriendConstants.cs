/*
 * Holds friend-list constants: a format string that puts a value into a status image path, and
 * five localisation term keys.
 */
using UnityEngine;

	public class FriendConstants
	{
		public const string FRIENDLIST_ELEMENT_UI_IMAGEPATH_FORMAT = "Status/{0}";

        public const string FULL_LOCALISATION_TERM = "Full";
        public const string JOIN_LOCALISATION_TERM = "Join";
		public const string SAME_LOCALISATION_TERM = "Same";
        public const string IN_LOBBY_LOCALISATION_TERM = "InLobby";
        public const string OFFLINE_LOCALISATION_TERM = "Offline";
	}
