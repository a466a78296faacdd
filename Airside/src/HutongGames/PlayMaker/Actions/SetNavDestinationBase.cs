/*
 * Moves the owner from the pose captured in OnEnter to TargetTransform by interpolating position
 * and rotation over TimeToGetToDestination seconds, then finishes. Subclasses assign
 * TargetTransform in their OnEnter. OnExit snaps the owner exactly onto the target, so leaving
 * early still ends at the target pose.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory( ActionCategory.AI )]
	public class SetNavDestinationBase : FsmStateAction
	{
		#region Public Variables

		public float TimeToGetToDestination = 5f;
		public Transform TargetTransform;

		#endregion

		#region Private Variables

		private float _elapsedTime;
		private Vector3 _startPosition;
		private Quaternion _startRotation;

		#endregion

		#region Overrides

		public override void OnEnter()
		{
			base.OnEnter();
			_elapsedTime = 0f;
			_startPosition = Owner.transform.position;
			_startRotation = Owner.transform.rotation;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			if ( TargetTransform == null )
			{
				TORBENIADebug.LogError( $"Target Transform is null on {Owner.name}." );
				Finish();
				return;
			}

			_elapsedTime += Time.deltaTime;
			// With 5 s and 1.2 s elapsed this is 0.24; both Lerp calls clamp it to 0..1, so frames
			// past the duration land exactly on the target.
			float normalizedTime = _elapsedTime / TimeToGetToDestination;
			Owner.transform.position = Vector3.Lerp( _startPosition, TargetTransform.position, normalizedTime );
			Owner.transform.rotation = Quaternion.Lerp( _startRotation, TargetTransform.rotation, normalizedTime );

			if ( _elapsedTime >= TimeToGetToDestination )
			{
				Finish();
			}
		}

		public override void OnExit()
		{
			base.OnExit();

			// With no target there is nothing to snap to, and the owner keeps its interpolated
			// pose.
			if ( TargetTransform == null )
			{
				return;
			}

			Owner.transform.position = TargetTransform.position;
			Owner.transform.rotation = TargetTransform.rotation;
		}

		#endregion
	}
}
