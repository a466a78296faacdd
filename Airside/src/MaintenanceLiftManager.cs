using UnityEngine;
using System.Collections;
using TORBENIA.UnityExtensions;

/// <summary>
/// Controls the access between Lifty and the Maintenance Lift based off of what state he's in.
/// </summary>
public class MaintenanceLiftManager : TORBENIASingleton<MaintenanceLiftManager> 
{
	#region Constants

	private const float EXTENDED_Y_POS = -4.0f;
	private const float RETRACTED_Y_POS = -6.0f;
	/// <summary>
	/// Units moved per frame, so the 2-unit travel takes about 20 frames whatever the frame rate.
	/// </summary>
	private const float ANIMATION_SPEED = 0.1f;

	#endregion // Constants

	#region Inspector Assigned Member Variables

	public Transform AnchorPoint;

	#endregion // Inspector Assigned Member Variables

	#region Private Member Variables

	private Vector3 _myPosition;
	private Coroutine _animation;

	#endregion // Private Member Variables

	#region Monobehaviour Methods

	private void Awake()
	{
		MonobehaviourHelpers.CheckReferenceSet(this, AnchorPoint);

		_myPosition = transform.position;
	}

	#endregion // Monobehaviour Methods

	#region Public Methods

	/// <summary>
	/// Animates up.
	/// </summary>
	public void AnimateUp()
	{
		// Any running up or down coroutine is stopped first; both write the same cached
		// position.
		if(_animation != null) StopCoroutine(_animation);
		_animation = StartCoroutine(AnimatingUp());
	}

	/// <summary>
	/// Animates down.
	/// </summary>
	public void AnimateDown()
	{
		if(_animation != null) StopCoroutine(_animation);
		_animation = StartCoroutine(AnimatingDown());
	}

	/// <summary>
	/// Sets the state.
	/// </summary>
	/// <param name="isExtended">If set to <c>true</c> is extended.</param>
	public void SetState(bool isExtended)
	{
		if(isExtended)
		{
			_myPosition.y = EXTENDED_Y_POS;
			transform.position = _myPosition;
		}
		else
		{
			_myPosition.y = RETRACTED_Y_POS;
			transform.position = _myPosition;
		}
	}

	#endregion // Public Methods

	#region Private Methods

	private IEnumerator AnimatingUp()
	{
		// The last step may overshoot the target, so the position is set to it exactly after the
		// loop.
		while(_myPosition.y < EXTENDED_Y_POS)
		{
			_myPosition.y += ANIMATION_SPEED;
			transform.position = _myPosition;
			yield return new WaitForEndOfFrame();
		}
		
		_myPosition.y = EXTENDED_Y_POS;
		transform.position = _myPosition;
	}
	
	/// <summary>
	/// Animatings the down.
	/// </summary>
	/// <returns>The down.</returns>
	private IEnumerator AnimatingDown()
	{
		while(_myPosition.y > RETRACTED_Y_POS)
		{
			_myPosition.y -= ANIMATION_SPEED;
			transform.position = _myPosition;
			yield return new WaitForEndOfFrame();
		}
		
		_myPosition.y = RETRACTED_Y_POS;
		transform.position = _myPosition;

		// Called only after the lift is fully lowered, so Lifty is locked at its final position.
		LiftyShiftySwityCars.Instance.LockLiftyToMaintenanceLiftEnd();
	}

	#endregion // Private Methods
}
