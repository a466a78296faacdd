using System;
using System.Collections.Generic;

/// <summary>
/// The build's settings: services, environment, feature switches and timings.
/// </summary>
public static class GameSettings
{
    #region Environment
    // Shown after the application version, e.g. "v1.0.0" for Live.
    public const string ENVIRONMENT_VERSION_SUFFIX = "";

    // Rooms are named "{prefix}{Shard}_{Scene}", so the prefix must be empty or "{Environment}_".
    public const string SHARD_MANAGER_ROOM_PREFIX = "Live_";
    public const SceneConstants.Environment SHARD_MANAGER_CURRENT_ROOM_ENVIRONMENT = SceneConstants.Environment.Live;

    // Chat channels are named "{prefix}{channel}", so environments sharing the chat service stay apart.
    public const string COMM_MANAGER_CHANNEL_PREFIX = "Live_";
    public const SceneConstants.Environment COMM_MANAGER_FRIEND_ENVIRONMENT = SceneConstants.Environment.Live;
    #endregion Environment

    #region Game data
    // The PlayFab catalog version holding the game's items.
    public const string VERSION_MANAGER_CONTENT_VERSION_TYPE = "Live";
    // Refuse to play when the title data names a newer application version.
    public const bool VERSION_MANAGER_PERFORM_LATEST_APPLICATION_VERSION_CHECK = true;
    #endregion Game data

    #region Services
    // The game's PlayFab title.
    public const string PLAYFAB_TITLE_ID = "A1R5";

    // The PlayFab cloud script revision to run: the live one, not the one under test.
    public const bool PLAYERDATA_MANAGER_CLOUDSCRIPT_TESTING = false;

    // The parental consent (ParentView) service: the stand-in service on this machine.
    public const string PARENTVIEW_MANAGER_ROOT_URL = "http://localhost:48088/";
    // Key the requests to the ParentView service are signed with.
    public const string PARENTVIEW_MANAGER_HASH_KEY = "airside-parentview-key";

    // The localisation sheet the translations are read from.
    public const string LOCALISATION_SHEET_KEY = "AirsideLocalisation";
    public const string LOCALISATION_SHEET_NAME = "Localisation";
    #endregion Services

    #region Parental approval
    // Reminder e-mails go to the parent this long after the account was created, in ascending order.
    public static readonly IEnumerable<TimeSpan> PLAYERDATA_MANAGER_PARENTEMAIL_REMINDER_TIMESPANS = new[]
    {
        TimeSpan.FromDays(7),
        TimeSpan.FromDays(14)
    };
    // After the last reminder the parent has this long before the unapproved account is deleted.
    public static readonly TimeSpan PLAYERDATA_MANAGER_PARENTEMAIL_TIMEUP_TIMESPAN = TimeSpan.FromDays(7);
    // Tells the DeleteUser cloud script whether the short debug time spans are in use (they are not).
    public const bool PLAYERDATA_MANAGER_DELETE_USER_ISDEBUG_TIMESPAN = false;
    #endregion Parental approval

    #region Local notifications
    // One unit of the come-back reminders (sent after 3 and 7 units).
    public static readonly TimeSpan LOCALNOTIFICATION_COMEBACKTIMER_TIMESPAN = TimeSpan.FromDays(1);
    // One day of the goodie bag.
    public static readonly TimeSpan LOCALNOTIFICATION_GOODIEBACKTIMER_TIMESPAN = TimeSpan.FromDays(1);
    #endregion Local notifications

    #region Features
    // The full debug panel (inventory, membership and data resets) stays off in this build.
    public const bool DEBUGUI_MANAGER_FULL_ENABLED = false;
    public const bool HANGAR_FEATURE_ENABLED = false;
    public const bool FRIENDS_MANAGER_CAN_RESET_FRIENDS = false;
    #endregion Features
}
