/*
 * Treats a tap on the avatar (not a drag) on the logged-in screen as a request to connect to the
 * initial shard.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TORBENIA.UnityExtensions;

public class LoggedInAvatarViewUI : TemporaryAvatarViewUI
{
	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);

		if (!IsADrag)
		{
			UIManager.Instance.LoggedInUIInstance.ConnectToInitialShard();
		}
	}
}
