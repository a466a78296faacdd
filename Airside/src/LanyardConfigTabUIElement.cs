/*
 * Turns a tab toggle into a tab selection on the lanyard screen. It reacts only when the toggle
 * switches on, plays a sound and sets CurrentTab, which raises OnNewTabSelected.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Toggle))]
public class LanyardConfigTabUIElement : MonoBehaviour
{
	public LanyardConfigurationTabName TabName;

	private Toggle _toggle;

	void Awake()
	{
		_toggle = this.CheckComponentExists<Toggle>();
	}

	void OnEnable()
	{
		_toggle.onValueChanged.AddListener(OnTabToggleValueChanged);
	}

	void OnDisable()
	{
		_toggle.onValueChanged.RemoveListener(OnTabToggleValueChanged);
	}

	void OnTabToggleValueChanged(bool state)
	{
		// Only do this when our state is on otherwise it would activate when we're activating.
		if (state == false)
			return;

		// During a rebuild the click is dropped, so the toggle can appear selected while
		// CurrentTab keeps its old value.
		if (PlayerAPI.Instance.SkinnedMeshCombiner.IsRebuildingCharacter)
		{
			TORBENIADebug.LogWarning("LanyardConfigurationTabUI.OnClick - We are currently rebuilding character, ignoring tab click - if this happens character building is taking too long and should be looked into.");
			return;
		}
			
		DarkTonic.MasterAudio.MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
		UIManager.Instance.LanyardUIInstance.CurrentTab = TabName;
	}
}
