/*
 * Fades the mixer's voice and effects volume parameters down when a room transition starts and
 * back up when the next room is activated, driven by two static ShardManager events. The handlers
 * only flip the fade flags and reset a shared timer. Update does the per-frame interpolation
 * between the captured levels and -80 over TIME_TO_FADE_OUT seconds. Other code reaches the mixer
 * through the static Instance.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour {

    /// <summary>
    /// Duration of each fade in seconds; the elapsed time is divided by it to get the lerp
    /// fraction.
    /// </summary>
    private const float TIME_TO_FADE_OUT = 1.0f;

    /// <summary>
    /// Assigned in Awake, so Instance returns whichever instance awoke last.
    /// </summary>
    private static AudioManager _instance;

    public static AudioManager Instance
    {
        get { return _instance; }
    }

    
    public AudioMixer AudioMixerInstance;

    private bool _isFadingIn;
    private bool _isFadingOut;
    // From the start of a room transition until the next room is activated.
    private bool _isAwayFromRoom;

    /// <summary>
    /// Levels the fade-in returns to, read from the mixer in OnStartingRoomTransition.
    /// </summary>
    private float _currentVoVolume;
    private float _currentSfxVolume;
    /// <summary>
    /// Shared by both fades and zeroed whenever either one starts; the handlers set one fade flag
    /// and clear the other.
    /// </summary>
    private float _elapsedTimeFading;

    //------------------------------------------------------------------------------------//

    public void Awake()
    {
        _instance = this;

        this.CheckReferenceSet(AudioMixerInstance);
    }

    //------------------------------------------------------------------------------------//

    private void OnEnable()
    {
        ShardManager.OnRoomActivated += OnRoomActivated;
        ShardManager.OnStartingRoomTransition += OnStartingRoomTransition;
    }

    //------------------------------------------------------------------------------------//

    public void Update () {
        if (_isFadingIn)
        {
            _elapsedTimeFading += Time.deltaTime;
            // Mathf.Lerp clamps the fraction to 1, so the last frame past one second lands exactly
            // on the captured level; e.g. at 0.5 s with a captured 0 the value is -40.
            var percentage = _elapsedTimeFading / TIME_TO_FADE_OUT;
            float targetVoVolume = Mathf.Lerp(-80, _currentVoVolume, percentage);
            float targetSfxVolume = Mathf.Lerp(-80, _currentSfxVolume, percentage);

            AudioMixerInstance.SetFloat("voVolume", targetVoVolume);
            AudioMixerInstance.SetFloat("sfxVolume", targetSfxVolume);

            if (_elapsedTimeFading > TIME_TO_FADE_OUT)
            {
                _isFadingIn = false;
            }
        }

        if (_isFadingOut)
        {
            _elapsedTimeFading += Time.deltaTime;
            var percentage = _elapsedTimeFading / TIME_TO_FADE_OUT;
            float targetVoVolume = Mathf.Lerp(_currentVoVolume, -80, percentage);
            float targetSfxVolume = Mathf.Lerp(_currentSfxVolume, -80, percentage);

            AudioMixerInstance.SetFloat("voVolume", targetVoVolume);
            AudioMixerInstance.SetFloat("sfxVolume", targetSfxVolume);

            if (_elapsedTimeFading > TIME_TO_FADE_OUT)
            {
                _isFadingOut = false;
            }
        }
	}

    private void OnRoomActivated()
    {
        _isAwayFromRoom = false;
        _isFadingIn = true;
        _isFadingOut = false;
        // Restarting the timer from zero makes the fade-in begin at -80, even if the fade-out had
        // not yet reached it.
        _elapsedTimeFading = 0;
    }

    private void OnStartingRoomTransition()
    {
        // Volumes are captured only when leaving a room at its levels, so the fade-in restores
        // these levels even after a transition that starts mid-fade (a failed join goes back at
        // once). With no transition yet, both are zero.
        if (!_isAwayFromRoom && !_isFadingIn)
        {
            AudioMixerInstance.GetFloat("sfxVolume", out _currentSfxVolume);
            AudioMixerInstance.GetFloat("voVolume", out _currentVoVolume);
        }
        _isAwayFromRoom = true;

        _isFadingIn = false;
        _isFadingOut = true;
        _elapsedTimeFading = 0;
    }
}
