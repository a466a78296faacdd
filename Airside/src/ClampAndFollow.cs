using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// While following is on, rotation follows the target pivot in FixedUpdate and position follows it
/// in LateUpdate. SetClampingProperties must run first, since both updates and StartFollowing use
/// the fields it sets.
/// </summary>
public class ClampAndFollow : MonoBehaviour
{
	private bool _shouldFollow;
	private Transform _myPivotPoint;
	private Transform _myDestinationPoint;

	public float RotationSpeed = 0.05f;
	private Transform _targetPivotPoint;
	private Transform _targetDestinationPoint;

	private Vector3 _originalPivotPosition;
	private Vector3 _originalDestinationPivotPosition;

	public Coroutine LerpingCoroutine;

	private Vector3 _myOldPosition;
	private Quaternion _myOldRotation;
	private Vector3 _myOldScale;

	public void ResetState()
	{
		_shouldFollow = false;
		// Stops the lerp started by StartFollowing, if one was started.
		if (LerpingCoroutine != null)
		{
			StopCoroutine(LerpingCoroutine);
		}
	}
	
	public void StartFollowing(bool state, bool shouldLock = false)
	{
		_shouldFollow = state;
		// Only stopping with shouldLock restores the pivot's saved local placement and starts the
		// lerp. Passing true just turns following on.
		if(!state && shouldLock) //Should lock in the current position of the Pivot!
		{
			//Remember our position to BLEND all the way back to the original Pivots position!
			_myPivotPoint.localPosition = _myOldPosition;
			_myPivotPoint.localRotation = _myOldRotation;
			_myPivotPoint.localScale = _myOldScale;

			// The lerp also reads _targetDestinationPoint and the target pivot's grandparent.
			if(_myDestinationPoint != null)
			{
				//Start the lerping coroutine!
				LerpingCoroutine = StartCoroutine(LerpToStaticLocation());
			}
		}
	}

	IEnumerator LerpToStaticLocation()
	{
		// Each frame covers deltaTime of the remaining gap, so at 60 fps about 1/60 of it and the
		// motion eases out. The loop ends once this object is within the 0.2 tolerance of its
		// destination, whether or not the target has arrived.
		do
		{
			//Lerp our transforms!
			this.transform.position = Vector3.Lerp(this.transform.position, _myDestinationPoint.position, 1 * Time.deltaTime);
			this.transform.rotation = Quaternion.Lerp(this.transform.rotation, _myDestinationPoint.rotation, 1 * Time.deltaTime);

			// Moves the target pivot's grandparent, not the pivot itself.
			_targetPivotPoint.parent.parent.position = Vector3.Lerp(_targetPivotPoint.parent.parent.position, _targetDestinationPoint.position, 1 * Time.deltaTime);
			_targetPivotPoint.parent.parent.rotation = Quaternion.Lerp(_targetPivotPoint.parent.parent.rotation, _targetDestinationPoint.rotation, 1 * Time.deltaTime);

			yield return new WaitForEndOfFrame();
		}
		while(!transform.position.AlmostEquals(_myDestinationPoint.position, 0.2f));
	}

	public void SetClampingProperties(Transform myPivot, Transform target, Transform myDestinationPoint = null, Transform targetDestinationPoint = null)
	{
		// The pivot's local placement is saved here, before any following moves it, so
		// StartFollowing can restore it.
		_myPivotPoint = myPivot;
		_targetPivotPoint = target;
		//BEFORE doing anything else we have to remember where _myPivot originally was so we can lerp all the way to it!
		_myOldPosition = _myPivotPoint.transform.localPosition;
		_myOldRotation = _myPivotPoint.transform.localRotation;
		_myOldScale = _myPivotPoint.transform.localScale;

		_myDestinationPoint = myDestinationPoint;
		_targetDestinationPoint = targetDestinationPoint;
		// SetPosition restores these local positions every LateUpdate after reparenting.
		_originalPivotPosition = _myPivotPoint.localPosition;
		_originalDestinationPivotPosition = _targetPivotPoint.localPosition;
	}
	
	//This is just for updating the rotation for fast reactions
	public void FixedUpdate()
	{
		if (_shouldFollow == false)
			return;
		
		SetRotation();
	}
	
	//This is for updating the position for smooth linear animations
	public void LateUpdate()
	{
		if (_shouldFollow == false)
			return;
		
		SetPosition();
	}
	
	private void SetPosition()
	{
		// Placing the pivot on the target while this object is its child drags this object along
		// and keeps their offset. The parent swap is then undone.
		_myPivotPoint.SetParent(this.transform.parent);//Move our dummy to our new parent
		this.transform.SetParent(_myPivotPoint);

		_myPivotPoint.position = _targetPivotPoint.position;//set the start and end points the same
		
		this.transform.SetParent(_myPivotPoint.parent);//Put our menu back on track
		_myPivotPoint.SetParent(this.transform);//Put dummy back on it's parent
		
		//Set the local positions back to itself
		_myPivotPoint.localPosition = _originalPivotPosition;
		_targetPivotPoint.localPosition = _originalDestinationPivotPosition;
	}
	
	private void SetRotation()
	{
		//rotate to the next position
		Vector3 vA = this.transform.rotation * Vector3.forward;
		Vector3 vB =  _targetPivotPoint.transform.rotation * Vector3.forward;
		
		// Atan2(x, z) gives the yaw around Y in degrees and ignores pitch. DeltaAngle takes the
		// shortest signed difference, so going from 170 to -170 is +20.
		float angA = Mathf.Atan2(vA.x, vA.z) * Mathf.Rad2Deg;
		float angB = Mathf.Atan2(vB.x, vB.z) * Mathf.Rad2Deg;
		
		float angle = Mathf.DeltaAngle(angA, angB);
		
		// Turns only a fraction of the gap each physics step. With 0.05, a 20 degree gap closes by
		// 1 degree, so the turn slows as the gap shrinks.
		this.transform.RotateAround(this.transform.position,
		                            Vector3.up, angle * RotationSpeed);
	}
}
