/*
 * Refreshes the reward text on every membership purchase button whenever the one-time membership
 * toggle changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MembershipUI : MonoBehaviour
{
	public Toggle IsOneTimeMembershipToggle;

	private MembershipIAPButton[]	_allMembershipButtons;

	private void Awake()
	{
		// The buttons are gathered once, so buttons added as children after Awake are not
		// refreshed.
		_allMembershipButtons = GetComponentsInChildren<MembershipIAPButton>();
		IsOneTimeMembershipToggle.gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		IsOneTimeMembershipToggle.onValueChanged.AddListener(ClickedOneTimeMembershipToggle);
	}

	private void OnDisable()
	{
		IsOneTimeMembershipToggle.onValueChanged.RemoveListener(ClickedOneTimeMembershipToggle);
	}

	private void ClickedOneTimeMembershipToggle(bool state)
	{
		for (int index = 0; index < _allMembershipButtons.Length; ++index)
		{
			_allMembershipButtons[index].LocaliseRewardText();
		}
	}
}
