/*
 * Base for panels that scroll a row of buttons horizontally. Awake reads the template button's
 * width, and SetButtonWidth works out how many buttons fit in the visible scroll area. A subclass
 * fills Catalog and then calls Populate here, which turns the catalog size into a normalized
 * ScrollStep. SetScrollPosition sets the ScrollRect position directly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ButtonControlledScrollablePanel : MonoBehaviour
{
	public ScrollRect ScrollRect;
	public GameObject ButtonTemplate;
	public HorizontalLayoutGroup HorizontalGridLayoutInstance;
	public RectTransform ContentTransform;

	[HideInInspector]
	public float ScrollStep;

	protected bool Loaded;
	protected int ElementsDisplayed;
	protected float ButtonWidth;

	protected List<string> Catalog;

    private void Awake()
	{
		if (ButtonTemplate != null)
		{
			SetButtonWidth(ButtonTemplate.GetComponent<RectTransform>().rect.width);
		}
	}

	protected void SetButtonWidth(float width)
	{
		ButtonWidth = width;
		if (ScrollRect != null)
		{
			// The count is truncated, so partly visible buttons are not counted: a 600-wide view
			// with 100-wide buttons and 20 spacing gives 600 / 120 = 5.
			ElementsDisplayed = (int)(ScrollRect.GetComponent<RectTransform>().sizeDelta.x / (ButtonWidth + HorizontalGridLayoutInstance.spacing));
		}
	}

	protected virtual void Populate(InventoryHelpers.InventoryItemClass inventoryClass)
	{
		if (ButtonTemplate == null || ContentTransform == null)
		{
			return;
		}

		// Catalog must already be filled by the subclass. One step moves one button's worth of the
		// scrollable range: 8 items with 5 visible gives 1 / 3.
		ScrollStep = 1f / (Catalog.Count - ElementsDisplayed);
	}

	public void SetScrollPosition(float newPosition)
	{
		ScrollRect.horizontalNormalizedPosition = newPosition;
	}
}
