/*
 * Coroutine timer that Init starts. It calls OnTick, waits TimerSpeed seconds, and repeats until
 * OnTick returns true. OnCompletion then comes one wait after that tick.
 */
using System;
using System.Collections;
using UnityEngine;

public class TORBENIAWait : MonoBehaviour
{
    public Action OnCompletion;
    public Func<bool> OnTick;

    public float TimerSpeed;
    public float MaxTime;

    private bool _isDone;
    private float _time;

    public void Init()
    {
        StartCoroutine(Timer());
    }

    IEnumerator Timer()
    {
        do
        {
            _isDone = OnTick();
            yield return new WaitForSeconds(TimerSpeed);
        } while (!_isDone);

        OnCompletion();
    }
}
