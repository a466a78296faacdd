/*
 * Base for the HUD bar buttons. Awake finds the Button on the same object, the click handler is
 * wired only while enabled, and a click plays the selection sound. Update calls
 * CheckButtonInteractivity every frame until an override reaches the base version. The base
 * version sets isInitialized, which stops the polling.
 */
using UnityEngine;
using UnityEngine.UI;

using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;

[RequireComponent(typeof(Button))]
public class HUDBarButtonUI : MonoBehaviour
{
    public Button Button { get; private set; }

    protected bool isInitialized;
    protected virtual void Awake()
    {
        Button = this.CheckComponentExists<Button>();
        isInitialized = false;
    }

    private void Update()
    {
        if (isInitialized) { return; }
        CheckButtonInteractivity();
    }

    private void OnEnable()
    {
        Button.onClick.AddListener(OnButtonClick);
    }
    private void OnDisable()
    {
        Button.onClick.RemoveListener(OnButtonClick);
    }
    protected virtual void OnButtonClick()
    {
        MasterAudio.PlaySound(SoundNames.AA_UI_General_Selection.ToString());
    }
    protected virtual void CheckButtonInteractivity() 
    {
        isInitialized = true;
    }
    /// <summary>
    /// Logs a warning and returns for already approved accounts. Otherwise it opens the
    /// feature-unavailable screen, unless that screen is already showing, so the screen is never
    /// opened twice.
    /// </summary>
    protected void ShowFeatureUnavailableWarning()
    {
        if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == TORBENIA.Airside.CommonCode.ApprovalStatus.Approved)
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
