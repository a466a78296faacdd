/*
 * Lets the player tap or drag on a rendered avatar image. A tap is mapped from screen space to the
 * avatar camera's viewport, a ray is cast into the scene, and the first hit object whose parent
 * holds a PropItem is reported through OnAvatarViewPress. A horizontal drag rotates the avatar
 * instead.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(RectTransform))]
public class LanyardAvatarViewUI : InteractiveAvatarViewUI
{
	private RectTransform	_rectTransform;

	public System.Action<PropItem>	OnAvatarViewPress;

	protected override void Awake()
	{
		base.Awake();

		_rectTransform = this.CheckComponentExists<RectTransform>();
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);

		if (IsADrag) return;

		// Convert Raw Screen point into Avatar View point
		Vector2 localPoint;

		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out localPoint)) return;

		// Shifts the local point by half the rect size and divides, giving a 0–1 viewport value
		// when the pivot is centred: with width 200, x = -100 gives 0 and x = 0 gives 0.5.
		Vector3 viewPosition = new Vector3((localPoint.x + _rectTransform.rect.width / 2) / _rectTransform.rect.width, (localPoint.y + _rectTransform.rect.height / 2) / _rectTransform.rect.height, 0);

		// Project from AvatarView point to World point via Raycast.
		Ray ray = PlayerAPI.Instance.LanyardAvatarView.Camera.ViewportPointToRay(viewPosition);

		RaycastHit[] raycastHits = Physics.RaycastAll(ray);

		// Is there a prop at that position?
		for (int index = 0; index < raycastHits.Length; index++)
		{
			// The PropItem is looked up on the collider's parent, so hits on root objects cannot
			// be props and are skipped.
			if (raycastHits[index].transform.parent == null) continue;

			PropItem prop = raycastHits[index].transform.parent.GetComponent<PropItem>();

			if (prop == null) continue;

			if (OnAvatarViewPress != null)
			{
				OnAvatarViewPress(prop);
				// Only the first prop in RaycastAll's array order is reported, and that array is
				// not sorted by distance.
				break;
			}
		}
	}

	public override void OnDrag(PointerEventData eventData)
	{
		base.OnDrag(eventData);

		PlayerAPI.Instance.LanyardAvatarView.Rotate(eventData.delta.x);
	}
}
