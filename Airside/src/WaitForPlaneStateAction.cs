using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Checks if the plane state is set.
/// </summary>
public class WaitForPlaneStateAction : FsmStateAction
{
    #region Properties and Members
    /// <summary>
    /// Checks if the plane state is set.
    /// </summary>
    public PlaneState PlaneStateToWaitFor;

    /// <summary>
    /// Time to wait between each poll.
    /// </summary>
    public float TimeToWaitBetweenPollChecks = 5f;

    /// <summary>
    /// Elapsed time for the poll.
    /// </summary>
    private float _elapsedTime;
    #endregion Properties and Members

    /// <summary>
    /// Called on the state is entered.
    /// </summary>
    public override void OnEnter()
    {
        // Checks once on entry so an already-matching state finishes without waiting for the first
        // interval.
        base.OnEnter();
        CheckState();
    }

    /// <summary>
    /// Called each frame.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        // only poll every x seconds
        _elapsedTime += Time.deltaTime;

        // With the default of 5, the state is checked on entry and then roughly every five
        // seconds. The timer restarts at zero, so leftover time from the frame is dropped.
        if (_elapsedTime > TimeToWaitBetweenPollChecks)
        {
            CheckState();
            _elapsedTime = 0;
        }
    }

    /// <summary>
    /// Checks if the state is set.
    /// </summary>
    private void CheckState()
    {
        // With no planes there is nothing to compare, so the action stays running and checks again
        // at the next interval.
        if (AirportManager.Instance.Planes == null || AirportManager.Instance.Planes.Count == 0)
        {
            return;
        }
        
        if(AirportManager.Instance.CurrentActivePlane.CurrentPlaneState == PlaneStateToWaitFor)
        {
            Finish();
        }
    }
}
