/*
 * Bends the music pitch when the object is dragged fast. A horizontal drag delta beyond MinDelta
 * starts a forward or backward scratch, and Update moves the mixer's MusicPitch parameter away
 * from 1 by PitchDelta over TimeToAnimate seconds, then back over the same time. New drags are
 * ignored until the scratch ends, when Reset restores a pitch of 1.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScratchMusicOnDrag : MonoBehaviour, IDragHandler {

    public enum ScratchMode { None, Forward, Backward }

    private ScratchMode _currentScratchMode;
    private float _elapsedTimeScratching;

    //------------------------------------------------------------------------------------//

    [Range(50f,250f)]
    public float MinDelta = 140f;
    [Range(1f,3f)]
    public float PitchDelta = 1.2f;
    [Range(0.05f,1f)]
    public float TimeToAnimate = 0.3f;

    //------------------------------------------------------------------------------------//

    public virtual void OnDrag(PointerEventData eventData)
    {
        // Drags during a scratch are ignored, so each scratch runs its full out-and-back curve.
        if (_currentScratchMode != ScratchMode.None)
        {
            return;
        }

        // The delta is the pointer's x movement since the previous drag event, so MinDelta acts as
        // a speed threshold.
        if (eventData.delta.x > MinDelta)
        {
            Reset();
            _currentScratchMode = ScratchMode.Forward;
        }
        else if (eventData.delta.x < -MinDelta)
        {
            Reset();
            _currentScratchMode = ScratchMode.Backward;
        }
    }

    private void Update()
    {
        if (_currentScratchMode == ScratchMode.None)
        {
            return;
        }

        _elapsedTimeScratching += Time.deltaTime;

        float targetValue = 1.0f;
        switch (_currentScratchMode)
        {
            case ScratchMode.Forward:
                // With the defaults, PitchDelta 1.2 and TimeToAnimate 0.3, a forward scratch at
                // 0.15 s gives a pitch of 1.6, rising to 2.2 at 0.3 s.
                targetValue = 1.0f + _elapsedTimeScratching / TimeToAnimate * PitchDelta;
                break;
            case ScratchMode.Backward:
                targetValue = 1.0f - _elapsedTimeScratching / TimeToAnimate * PitchDelta;
                break;
        }

        if (_elapsedTimeScratching > TimeToAnimate)
        {
            switch (_currentScratchMode)
            {
                case ScratchMode.Forward:
                    // The second half runs the same line back: at 0.45 s, forward gives 2.2 - 0.6
                    // = 1.6, reaching 1 at 0.6 s.
                    targetValue = 1.0f + PitchDelta - (_elapsedTimeScratching - TimeToAnimate) / TimeToAnimate * PitchDelta;
                    break;
                case ScratchMode.Backward:
                    targetValue = 1.0f - PitchDelta + (_elapsedTimeScratching - TimeToAnimate) / TimeToAnimate * PitchDelta;
                    break;
            }
        }

        AudioManager.Instance.AudioMixerInstance.SetFloat("MusicPitch", targetValue);

        if (_elapsedTimeScratching > TimeToAnimate * 2.0f)
        {
            // After twice TimeToAnimate the scratch ends, and Reset sets the pitch back to exactly
            // 1.
            _currentScratchMode = ScratchMode.None;
            Reset();
        }
    }

    /// <summary>
    /// Also runs when a scratch starts, so its timing begins from zero.
    /// </summary>
    private void Reset()
    {
        _elapsedTimeScratching = 0.0f;
        AudioManager.Instance.AudioMixerInstance.SetFloat("MusicPitch", 1.0f);
    }
}
