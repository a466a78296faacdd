/*
 * Triggers a named clip from one of Tilly's dialogue playlists and finishes at once, checking
 * neither job nor room.
 */
using HutongGames.PlayMaker;

[ActionCategory(ActionCategory.Audio)]
public class PlayTillyPlaylistClipByName : FsmStateAction
{
    #region Properties
    [RequiredField]
    public TillyController.DialoguePlaylistName PlaylistName;

    // ReSharper disable once InconsistentNaming
    [RequiredField]
    public SoundNames ClipName;
    #endregion Properties

    /// <summary>
    /// Code that runs on entering the state.
    /// </summary>
    public override void OnEnter()
    {
        const string DialoguePrefix = "Dialogue/";
        // Dialogue/, the playlist enum name, a slash and the clip enum name: playlist P and clip C
        // give Dialogue/P/C.
        string playlistClipName = string.Format("{0}{1}/{2}", DialoguePrefix, PlaylistName, ClipName);

        DarkTonic.MasterAudio.MasterAudio.TriggerPlaylistClip(PlaylistName.ToString(), playlistClipName);

        TORBENIADebug.Log(string.Format("PlayAndyPlaylistClipByName.OnEnter() Playing {0} from playlist {1} on {2}", playlistClipName, PlaylistName, Owner.name));

        Finish();
    }
}
