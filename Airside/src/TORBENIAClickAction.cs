/*
 * Polls touches on every update and sends EventToFireOnTouchEnded when a touch ends over the
 * target collider. Each touch is raycast from the main camera, up to RayHitDistance. Touches that
 * miss or hit another object are skipped. The action finishes only when there is no main camera.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class TORBENIAClickAction : FsmStateAction
{
	[RequiredField]
	[CheckForComponent(typeof(Collider))]
	[Tooltip("The Game Object to detect touches on.")]
	public FsmOwnerDefault GameObjectInstance;

	[Tooltip("Event to send on touch ended/click.")]
	public FsmEvent EventToFireOnTouchEnded;

	[RequiredField]
	[Tooltip("How far from the camera is the Game Object pickable.")]
	public FsmFloat RayHitDistance = 100f;

	public override void OnUpdate()
	{
		if (Camera.main == null)
		{
			LogError("No MainCamera defined!");
			Finish();
			return;
		}

		var go = Fsm.GetOwnerDefaultTarget(GameObjectInstance);

		if (go == null)
			return;

		// cast a ray towards the mouse position
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touches.Length; i++)
			{
				Vector2 position = Input.touches[i].position;
				RaycastHit hitInfo;
				Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(position.x, position.y)), out hitInfo, RayHitDistance.Value);
				// Every raycast result, misses included, is written here, so it holds the result
				// for the last touch tested.
				Fsm.RaycastHitInfo = hitInfo;
				if (hitInfo.transform == null)
					continue;

				if (hitInfo.transform.gameObject != go)
					continue;

				// A blocked hit returns instead of continuing, so later touches in the same frame
				// are not checked.
				if (InputManager.Instance.IsElementBlockingHit(new Vector3(position.x, position.y)))
				{
					//It's blocked
					return;
				}

				if (Input.touches[i].phase == TouchPhase.Ended)
				{
					Fsm.Event(EventToFireOnTouchEnded);
				}

			}
		}
	}
}
