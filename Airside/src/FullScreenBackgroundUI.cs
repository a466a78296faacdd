/*
 * Makes the background's CanvasGroup interactable and raycast-blocking in Awake; Toggle reads or
 * sets the GameObject's active state.
 */
using UnityEngine;

using TORBENIA.UnityExtensions;

[RequireComponent(typeof(CanvasGroup))]
public class FullScreenBackgroundUI : MonoBehaviour
{
	private CanvasGroup _canvasGroup;

	private void Awake()
	{
		_canvasGroup = this.CheckComponentExists<CanvasGroup>();

		_canvasGroup.interactable = true;
		_canvasGroup.blocksRaycasts = true;
	}

	public bool Toggle
	{
		get { return gameObject.GetActive(); }
		set { gameObject.SetActive(value); }
	}
}
