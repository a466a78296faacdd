using UnityEngine;
using HutongGames.PlayMaker;

/// <summary>
/// Holds Stella at identity rotation every frame for about half a second, then finishes.
/// </summary>
public class StellaResetAngleAction : FsmStateAction
{
    /// <summary>
    /// Counts down from 0.5 seconds and is reset each time the state is entered.
    /// </summary>
    float _timeToWait = 0.5f;

    public override void OnEnter()
    {
        base.OnEnter();
        _timeToWait = 0.5f;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        _timeToWait -= Time.deltaTime;

        StellaCar.Instance.transform.rotation = Quaternion.identity;

        if (_timeToWait <= 0)
        {
            Finish();
        }

    }
}
