using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// Updates the Plane State on the currently plane singleton instance.
/// </summary>
public class UpdateActivePlaneStateAction : FsmStateAction
{
    #region Properties and Members
    /// <summary>
    /// The Plane state to update to.
    /// </summary>
    public PlaneState StateToUpdate;
    #endregion Properties and Members

    /// <summary>
    /// Code that runs on entering the state.
    /// </summary>
    public override void OnEnter()
    {
        // Sets the state on whichever plane is active at entry, then finishes in the same frame.
        AirportManager.Instance.CurrentActivePlane.CurrentPlaneState = StateToUpdate;
        Finish();
    }
}
