using System;
using TORBENIA.UnityExtensions;
using HutongGames.PlayMaker;
using UnityEngine;

[ActionCategory("TORBENIA/Lerp")]
public class LerpScaleAction : FsmStateAction
{
    #region Properties and Members
    public FsmGameObject GameObjectToScale;

    [Tooltip("If set to true, we'll lock our player always, else we'll use the AnimationHandler above.")]
    public bool UsePlayer;

    public FsmVector3 DesiredSize;

    public FsmFloat LerpSpeed;

    public FsmVector3 OriginalSize;

    private Vector3 _scaleStep;

    private Vector3 _scale;

    private TORBENIAWait _timer;
    #endregion Properties and Members

    /// <summary>
    /// Called when entering this state/
    /// </summary>
    public override void OnEnter()
    {
        if (UsePlayer)
        {
            // UsePlayer overwrites the target variable itself, so the FSM variable then refers to
            // the player.
            GameObjectToScale.Value = PlayerAPI.Instance.gameObject;
        }

        _scale = GameObjectToScale.Value.transform.localScale;

        if (OriginalSize != null)
        {
            // Stores the starting scale so a later state can scale back to it.
            OriginalSize.Value = new Vector3(_scale.x, _scale.y, _scale.z);
        }

        // Fixed step per tick. Going from (1,1,1) to (2,2,2) with LerpSpeed 0.1 gives a step of
        // (0.1,0.1,0.1), so about ten ticks.
        _scaleStep = (DesiredSize.Value - _scale) * LerpSpeed.Value;

        // The timer component is added to the scaled object and destroyed again on completion.
        _timer = GameObjectToScale.Value.AddComponent<TORBENIAWait>();
        _timer.TimerSpeed = LerpSpeed.Value;
        _timer.OnTick += OnTickEvent;
        _timer.OnCompletion = OnCompletionEvent;
        _timer.Init();
    }

    public override void OnExit()
    {
        // A state left before its lerp is over takes its timer along, so the old timer cannot
        // scale the object or end the next visit.
        if (_timer != null)
        {
            UnityEngine.Object.Destroy(_timer);
        }
    }

    /// <summary>
    /// On Tick, interpolate till we reach target.
    /// </summary>
    /// <returns>True: done, False: continue.</returns>
    private bool OnTickEvent()
    {
        // The step is constant, so growth is linear rather than easing toward the target; the last
        // step stops on the target instead of passing it.
        _scale = Vector3.MoveTowards(_scale, DesiredSize.Value, _scaleStep.magnitude);
        GameObjectToScale.Value.transform.localScale = _scale;

        if (_scale == DesiredSize.Value)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Called on completion of the timer.
    /// Stops the Lerp.
    /// </summary>
    private void OnCompletionEvent()
    {
        // Removes the timer component added in OnEnter before the state moves on.
        UnityEngine.Object.Destroy(_timer);

        Finish();
    }
}
