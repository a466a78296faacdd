/*
 * Plays a random clip from one of Andy's dialogue playlists unless Andy is on a job while
 * PlayIfOnAJob is false, or a loading screen is visible; both skips log and finish. When Andy is
 * in another room and PlayOverPaIfNotInSameRoom is set, the playlist with the _AP suffix is used
 * instead.
 */
using HutongGames.PlayMaker;

[ActionCategory(ActionCategory.Audio)]
public class PlayAndyRandomClipFromPlaylist : FsmStateAction
{
    #region Properties and Members
    [RequiredField]
    public AndyController.DialoguePlaylistName PlaylistName;

    [Tooltip("If true, playlist name will have _AP appended to it.")]
    public bool PlayOverPaIfNotInSameRoom;

    [Tooltip("If false, clip will not play if Andy is on a job.")]
    public bool PlayIfOnAJob = true;
    #endregion Properties and Members

    /// <summary>
    /// Code that runs on entering the state.
    /// </summary>
    public override void OnEnter()
    {
        // if a loading screen is busy on, won't trigger.
        string playlistName = PlaylistName.ToString();

        if (!PlayIfOnAJob && AndyController.Instance.CurrentJob != AndyController.AndyInteraction.None)
        {
            TORBENIADebug.Log(string.Format("PlayAndyRandomClipFromPlaylist.OnEnter() Will not be playing {0} on {1} as Andy is currently on a job.", playlistName, Owner.name));
            Finish();
            return;
        }

        if (UIManager.Instance.LoadingScreenUIInstance.IsShowing)
        {
            TORBENIADebug.Log(string.Format("PlayAndyRandomClipFromPlaylist.OnEnter() Will not be playing {0} on {1} as loading screen is currently visible.", playlistName, Owner.name));
            Finish();
            return;
        }

        // The enum name gains the suffix, so playlist P becomes P_AP.
        if (PlayOverPaIfNotInSameRoom && !AndyController.Instance.IsInSameRoom)
        {
            playlistName += "_AP";
        }

        DarkTonic.MasterAudio.MasterAudio.TriggerRandomPlaylistClip(playlistName);

        // The time is stamped only when a clip is triggered; skipped paths leave the earlier time
        // in place.
        AndyController.Instance.LastDateTimeNPCPoked = System.DateTime.Now;

        TORBENIADebug.Log(string.Format("PlayAndyRandomClipFromPlaylist.OnEnter() Playing from playlist {0} on {1}", playlistName, Owner.name));
        Finish();
    }
}
