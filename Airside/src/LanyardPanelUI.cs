/*
 * Shows or hides the lanyard panel. Setting Toggle activates the object, then asks the inventory
 * view to set up or tear down the player and the configurations.
 */
using UnityEngine;
using UnityEngine.UI;
using TORBENIA.UnityExtensions;

public class LanyardPanelUI : MonoBehaviour 
{
	public LanyardInventoryViewUI LanyardInventoryViewUI;

	private void Awake()
	{
		this.CheckReferenceSet(LanyardInventoryViewUI);
	}

	public bool Toggle
	{
		set
		{
			// Set our state
			this.gameObject.SetActive(value);

			// Prepare player appearance, items and colors 
			if(value)
			{
				LanyardInventoryViewUI.Show();
			}
			else
			{
				LanyardInventoryViewUI.Hide();
			}	
		}

		get {return this.gameObject.GetActive(); }
	}
}
