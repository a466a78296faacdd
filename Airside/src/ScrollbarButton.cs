/*
 * Moves a ScrollRect toward 1 or 0 by Step per ApplyStep, clamped; e.g. 0.9 + 0.25 becomes 1, so
 * Update then disables the button. In Awake, Step is forced into the range 0.1 to 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Button))]
public class ScrollbarButton : MonoBehaviour
{
	public ScrollRect ScrollRect;

	private Button _CurrentButton;
	public float Step = 0.25f;
	public bool IncrementStep = true;
	public bool IsVertical = true;

	private void Awake()
	{
		this.CheckReferenceSet(ScrollRect);
		this._CurrentButton = this.CheckComponentExists<Button>();
		Step = Mathf.Clamp(Step, 0.1f, 0.5f);
	}

	private void Update()
	{
		if (IsVertical)
		{
			_CurrentButton.interactable = (Mathf.Clamp01(ScrollRect.verticalNormalizedPosition) != (IncrementStep ? 1 : 0));
		}
		else
		{
			_CurrentButton.interactable = (Mathf.Clamp01(ScrollRect.horizontalNormalizedPosition) != (IncrementStep ? 1 : 0));
		}
	}

	public void ApplyStep()
	{
		var amount = IncrementStep ? Step : -Step;
		if (IsVertical)
		{
			ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition + amount, 0, 1);
		}
		else
		{
			ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition + amount, 0, 1);
		}
	}
}
