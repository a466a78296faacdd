/*
 * Handles a button click by playing a selection sound, then opening the IAP screen for approved
 * accounts or otherwise showing a feature-unavailable warning if one is not already showing. The
 * listener is added on enable and removed on disable, so it is registered once while the object is
 * active.
 */
using TORBENIA.Airside.CommonCode;
using UnityEngine.UI;
using UnityEngine;
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Button))]
public class LanyardBuyMembershipButton : MonoBehaviour
{
    private Button _button;

    private void Awake()
    {
        _button = this.CheckComponentExists<Button>();
    }

    private void OnEnable()
    {
        _button.onClick.AddListener(OnButtonClick);
    }

    private void OnDisable()
    {
        _button.onClick.RemoveListener(OnButtonClick);
    }

    /// <summary>
    /// Virtual, so subclasses can replace the click response and still reuse the warning helper.
    /// </summary>
    protected virtual void OnButtonClick()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
        if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Approved)
        {
            UIManager.Instance.IAPUIInstance.ShowUI(true);
        }
        else
        {
            ShowFeatureUnavailableWarning();
        }
    }

    protected void ShowFeatureUnavailableWarning()
    {
        // Checks approval on its own, separately from OnButtonClick: for an approved account it
        // only logs a warning and returns.
        if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Approved)
        {
            TORBENIADebug.LogWarning("HUDBarButtonUI.ShowFeatureUnavailableWarning - Something went wrong... should not be showing this warning if the account is approved already.");
            return;
        }

        if (!UIManager.Instance.WarningScreensInstance.IsShowingScreen(WarningScreensUI.WarningTitles.FeatureUnavailable))
        {
            FeatureUnavailableWarningScreen.ShowFeatureUnavailableWarning();
        }
    }
}
