/*
 * Plays a random clip from one of Tilly's dialogue playlists, skipping it with a log when
 * PlayIfOnAJob is false and Tilly's current job is anything but None; every path finishes on
 * entry.
 */
using HutongGames.PlayMaker;

[ActionCategory(ActionCategory.Audio)]
public class PlayTillyRandomClipFromPlaylist : FsmStateAction
{
    [RequiredField]
    public TillyController.DialoguePlaylistName PlaylistName;

    [Tooltip("If true, playlist name will have _AP appended to it.")]
    public bool PlayOverPaIfNotInSameRoom;

    [Tooltip("If false, clip will not play if Tilly is on a job.")]
    public bool PlayIfOnAJob = true;

    /// <summary>
    /// Code that runs on entering the state.
    /// </summary>
    public override void OnEnter()
    {
        string playlistName = PlaylistName.ToString();

        // With PlayIfOnAJob true the job check is skipped entirely, so clips play whatever the
        // job.
        if (!PlayIfOnAJob && TillyController.Instance.CurrentJob != TillyController.TillyInteraction.None)
        {
            TORBENIADebug.Log(string.Format("PlayTillyRandomClipFromPlaylist.OnEnter() Will not be playing {0} on {1} as Tilly is currently on a job.", playlistName, Owner.name));
            Finish();
            return;
        }

        // When Tilly is in another room, "P" becomes "P_AP", the public-address variant.
        if (PlayOverPaIfNotInSameRoom && !TillyController.Instance.IsInSameRoom)
        {
            playlistName += "_AP";
        }

        // There is no loading-screen check or poke timestamp here, unlike the matching Andy
        // action.
        DarkTonic.MasterAudio.MasterAudio.TriggerRandomPlaylistClip(playlistName);

        TORBENIADebug.Log(string.Format("PlayTillyRandomClipFromPlaylist.OnEnter() Playing from playlist {0} on {1}", playlistName, Owner.name));
        Finish();
    }
}
