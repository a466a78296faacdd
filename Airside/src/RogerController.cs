/*
 * Plays spoken lines through MasterAudio in response to game events. For each line it picks either
 * the normal playlist or its _AP variant, depending on whether the destination scene is the
 * control room. Every clip request first checks ShouldPlay and is dropped while the loading screen
 * is showing. The event methods and the thanks clips reset a timer that Update advances each
 * frame; after 30 seconds without such a reset, a random miscellaneous clip is tried. The instance
 * survives scene loads and is reached through the static Instance.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;

public class RogerController : MonoBehaviour
{
    private const string THANKS_ANDY_CLIP_NAME = "AA_DIAL_ROGER_Thanks_andy";
    private const string THANKS_TEAM_CLIP_NAME = "AA_DIAL_ROGER_Thanks_Team";
    private const string THANKS_TILLY_CLIP_NAME = "AA_DIAL_ROGER_Thanks_tilly";

    /// <summary>
    /// Set by the latest Awake; null until one has run.
    /// </summary>
    private static RogerController _instance;
    public static RogerController Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// Member names are turned into strings and used as MasterAudio playlist names, so they must
    /// match the playlists exactly; the _AP members are the variants used outside the control room.
    /// </summary>
    public enum DialoguePlaylistName
    {
        RogerAfterPlaneLaunched,
        RogerAfterPlaneLaunched_AP,
        RogerMiscellaneous,
        RogerSignalsAPlanesArrival,
        RogerSignalsAPlanesArrival_AP,
        RogerSignalsWhenAMachineIsBroken,
        RogerSignalsWhenAPlaneIsReadyToTakeOff,
        RogerSignalsWhenAPlaneIsReadyToTakeOff_AP,
        RogerThanksTeam,
        RogerThanksTeam_AP,
        RogerWaitingForPlayersToHelp,
        RogerWaitingForPlayersToHelp_AP
    }

    /// <summary>
    /// Decides between each line's normal and _AP variant.
    /// </summary>
    public bool IsInSameRoom
    {
        get
        {
            return ShardManager.Instance.DestinationScene == SceneConstants.Scene.ControlRoom;
        }
    }

    private float _elapsedTimeSinceLastClipPlay;

    #region MonoBehaviour functions

    public void Awake()
    {
        _instance = this;
        // Keeps the object, and so its idle timer, alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    public void Update()
    {
        _elapsedTimeSinceLastClipPlay += Time.deltaTime;

        // Each event clip request resets the timer and delays this; PlayRandomMiscellaneousClip
        // resets it too, so this check runs at most once every 30 seconds even when nothing plays.
        if (_elapsedTimeSinceLastClipPlay > 30)
        {
            PlayRandomMiscellaneousClip();
        }
    }

    #endregion

    #region Dialogue functions

    public void PlayRandomClipOnIncomingPlane()
    {
        // The timer is reset before the loading-screen check, so a skipped clip still counts as
        // recent activity.
        _elapsedTimeSinceLastClipPlay = 0;

        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayRandomClipOnIncomingPlane - Won't play clip as UI is showing."));

            return;
        }

        MasterAudio.TriggerRandomPlaylistClip(IsInSameRoom ? DialoguePlaylistName.RogerSignalsAPlanesArrival.ToString() : DialoguePlaylistName.RogerSignalsAPlanesArrival_AP.ToString());
    }

    public void PlayRandomClipWhenPlaneIsReadyForTakeoff()
    {
        _elapsedTimeSinceLastClipPlay = 0;

        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayRandomClipWhenPlaneIsReadyForTakeoff - Won't play clip as UI is showing."));

            return;
        }
        
        MasterAudio.TriggerRandomPlaylistClip(IsInSameRoom ? DialoguePlaylistName.RogerSignalsWhenAPlaneIsReadyToTakeOff.ToString() : DialoguePlaylistName.RogerSignalsWhenAPlaneIsReadyToTakeOff_AP.ToString());
    }

    public void PlayRandomClipAfterTakeoff()
    {
        _elapsedTimeSinceLastClipPlay = 0;

        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayRandomClipAfterTakeoff - Won't play clip as UI is showing."));

            return;
        }

        MasterAudio.TriggerRandomPlaylistClip(IsInSameRoom ? DialoguePlaylistName.RogerAfterPlaneLaunched.ToString() : DialoguePlaylistName.RogerAfterPlaneLaunched_AP.ToString());
    }

    public void PlayRandomClipAskingPlayersForHelp()
    {
        _elapsedTimeSinceLastClipPlay = 0;

        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayRandomClipAskingPlayersForHelp - Won't play clip as UI is showing."));

            return;
        }

        MasterAudio.TriggerRandomPlaylistClip(IsInSameRoom ? DialoguePlaylistName.RogerWaitingForPlayersToHelp.ToString() : DialoguePlaylistName.RogerWaitingForPlayersToHelp_AP.ToString());
    }

    public void PlayClipSayThanksToAndy()
    {
        RogerPlayThanksClip(THANKS_ANDY_CLIP_NAME);
    }

    public void PlayClipSayThanksToTeam()
    {
        RogerPlayThanksClip(THANKS_TEAM_CLIP_NAME);
    }

    public void PlayClipSayThanksToTilly()
    {
        RogerPlayThanksClip(THANKS_TILLY_CLIP_NAME);
    }

    public void PlayClipSomethingIsBroken()
    {
        // Unlike the event methods, this one does not reset the idle timer, and neither does
        // PlayClipSomethingIsFixed.
        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayClipSomethingIsBroken - Won't play clip as UI is showing."));

            return;
        }

        // Two separate 50% draws decide the outcome: half of all calls stop here, and of the rest
        // about half take each branch, so each branch runs on roughly one call in four.
        if (!RandomShouldPlay())
        {
            return;
        }

        if (RandomShouldPlay())
        {
            TORBENIADebug.Log("Morgan - Do I ever get here 1?");
            // Outside the control room this branch plays nothing, while the other branch has an
            // _AP variant.
            if (IsInSameRoom)
            {
                MasterAudio.PlaySound3DAndForget(SoundNames.AA_DIAL_ROGER_I_think_I_can_see_something_broken_down_there.ToString());
            }
        }
        else
        {
            TORBENIADebug.Log("Morgan - Do I ever get here 2?");
            MasterAudio.PlaySound3DAndForget(IsInSameRoom ? SoundNames.AA_DIAL_ROGER_Tilly_please_send_a_part_to_the_airfield.ToString() : SoundNames.AA_DIAL_ROGER_Tilly_please_send_a_part_to_the_airfield_AP.ToString());
        }
    }

    public void PlayClipSomethingIsFixed()
    {
        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayClipSomethingIsFixed - Won't play clip as UI is showing."));

            return;
        }

        // Plays on about half of the calls that pass the loading-screen check.
        if (RandomShouldPlay())
        {
            MasterAudio.PlaySound3DAndForget(IsInSameRoom ? SoundNames.AA_DIAL_TILLY_Andy_the_part_has_been_delivered.ToString() : SoundNames.AA_DIAL_TILLY_Andy_the_part_has_been_delivered_AP.ToString());
        }
    }

    #endregion

    #region Private functions

    private void RogerPlayThanksClip(string clipName)
    {
        _elapsedTimeSinceLastClipPlay = 0;

        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.RogerPlayThanksClip - Won't play {0} as UI is showing.", clipName));

            return;
        }

        // Example: THANKS_ANDY_CLIP_NAME outside the control room becomes clip
        // AA_DIAL_ROGER_Thanks_andy_AP in playlist RogerThanksTeam_AP, looked up as
        // Dialogue/RogerThanksTeam/AA_DIAL_ROGER_Thanks_andy_AP; the folder part keeps the plain
        // enum name in both cases.
        var playlistName = DialoguePlaylistName.RogerThanksTeam.ToString();

        if (!IsInSameRoom )
        {
            clipName = clipName + "_AP";
            playlistName = playlistName + "_AP";
        }

        clipName = string.Format("Dialogue/{0}/{1}", DialoguePlaylistName.RogerThanksTeam, clipName);

        MasterAudio.TriggerPlaylistClip(playlistName, clipName);
    }

    private void PlayRandomMiscellaneousClip()
    {
        _elapsedTimeSinceLastClipPlay = 0;

        if (!ShouldPlay())
        {
            TORBENIADebug.LogWarning(string.Format("RogerController.PlayRandomMiscellaneousClip - Won't play clip as UI is showing."));

            return;
        }

        // Miscellaneous lines play only in the control room, and they have no _AP variant.
        if (IsInSameRoom && ShouldPlay())
        {
            MasterAudio.TriggerRandomPlaylistClip(DialoguePlaylistName.RogerMiscellaneous.ToString());
        }
    }

    private bool RandomShouldPlay()
    {
        // True for values below 0.5, which happens about half the time.
        var randomValue = UnityEngine.Random.Range(0f, 1f);
        return randomValue < 0.5f;
    }

    private bool ShouldPlay()
    {
        // Clips are blocked only while the loading screen UI is showing.
        return !UIManager.Instance.LoadingScreenUIInstance.IsShowing;
    }

    #endregion
}
