using UnityEngine;
using UnityEngine.UI;

using TORBENIA.UnityExtensions;

/// <summary>
/// UI for displaying the completed voting option with
/// a timer counting down to 0 seconds, to signify that
/// this voting option board will become active.
/// </summary>
public class AirportExpansionVotingCompletedUI : MonoBehaviour
{
    /// <summary>
    /// InvokeRepeating finds the method by name, so this must match RunTimer exactly if the method
    /// is renamed.
    /// </summary>
    private const string AIRPORT_EXPANSION_VOTING_COMPLETED_TIMER_FUNC_NAME = "RunTimer";

    // Set in the inspector
    public Image votingOptionImage;
    public Text votingOptionName;
    public Text timer;

    private AirportExpansionVotingUI _votingUI;
    private int _secondsLeft;
    private bool _timerRunning;


    void Awake()
    {
        this.CheckReferenceSet(votingOptionImage);
        this.CheckReferenceSet(votingOptionName);
        this.CheckReferenceSet(timer);

        _timerRunning = false;
        _secondsLeft = 0;

        // This is so we don't have to wire the expansion voting UI.
        _votingUI = GetComponentInParent<AirportExpansionVotingUI>();
        if (_votingUI == null)
        {
            TORBENIADebug.LogError("AirportExpansionVotingCompletedUI.Awake: Unable to find AirportExpansionVotingUI component in parent.");
        }
    }

    void Start()
    {
        // Ticks once per second from the first frame. Ticks only count down after Timer has been
        // set.
        InvokeRepeating(AIRPORT_EXPANSION_VOTING_COMPLETED_TIMER_FUNC_NAME, 0f, 1.0f);
    }

    public string VotingOption
    {
        set
        {
            // The comparison ignores case. Setting the same name again, in any casing, skips the
            // Resources.Load and keeps the current sprite.
            if (string.Compare(votingOptionName.text, value, true) != 0) // Checks we are not overriding the image
            {
                votingOptionName.text = value;

                // Load the image sprite from the string passed in
                votingOptionImage.sprite = Resources.Load<Sprite>(string.Format("Voting/{0}", value));
            }
        }

        get { return votingOptionName.text; }
    }

    public float Timer
    {
        set
        {
            // The cast truncates. For example, 12.9 becomes 12 seconds shown.
            _secondsLeft = (int)value;
            timer.text = _secondsLeft.ToString();
            _timerRunning = true;
        }
    }

    private void RunTimer()
    {
        if (!_timerRunning)
        {
            return;
        }

        // With 3 seconds set, the display goes 2, 1, 0 on the next three ticks, and the fourth
        // tick fires OnTimerExpired once and stops the timer.
        if (_secondsLeft > 0)
        {
            _secondsLeft--;
            timer.text = _secondsLeft.ToString();
        }
        else
        {
            _votingUI.OnTimerExpired();
            _timerRunning = false;
        }
    }
}
