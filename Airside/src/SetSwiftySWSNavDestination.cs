/*
 * Runs the inherited bezier path movement on the Swifty car's mover, assigned before base.OnEnter
 * so it is used instead of a component on the owner.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class SetSwiftySWSNavDestination : SetSWSNavDestination
{
    #region Public Methods

    
    public override void OnEnter ()
    {
        BezierMoveInstance = LiftyShiftySwityCars.Instance.SwiftyInstance.BezierMoveInstance;
        base.OnEnter();
    }

    #endregion Public Methods
	
}
