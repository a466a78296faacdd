/*
 * A singleton that shows or hides a background image. Update polls until HerculesCar exists and
 * copies its towing-interaction flag once. After that, the image changes only through the public
 * UpdateImageState.
 */
using UnityEngine;
using TORBENIA.UnityExtensions;
using UnityEngine.UI;

public class HerculesBinocVisualInteraction : TORBENIASingleton<HerculesBinocVisualInteraction>
{
	public Image BackgroundImageComponent;

	private bool _init;

	void Start ()
	{
		this.CheckReferenceSet(BackgroundImageComponent);
	}
	void Update()
	{
		if (HerculesCar.Instance && _init == false)
		{
			_init = true;
			UpdateImageState(HerculesCar.Instance.IsTowinInteractionShowing);
		}
    }
	public void UpdateImageState (bool IsTowinInteractionShowing)
	{
		if (IsTowinInteractionShowing)
		{
			BackgroundImageComponent.gameObject.SetActive(true);
		}
		else
		{
			BackgroundImageComponent.gameObject.SetActive(false);
		}
	}
}
