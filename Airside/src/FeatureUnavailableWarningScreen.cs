/*
 * Shows the feature-unavailable warning. Unapproved accounts also see how many whole days of the
 * approval period remain, with a singular message key for exactly one day. Every other approval
 * status gets only the approval-required message. Both cases use the shared OK button that hides
 * the warning.
 */
using TORBENIA.Airside.CommonCode;
using System;

public static class FeatureUnavailableWarningScreen
{
    public static void ShowFeatureUnavailableWarning()
    {
        //Show the right warning depending on account approval.
        if (PlayerDataManager.Instance.AccountStatusData.ApprovalStatus == ApprovalStatus.Unapproved)
        {
            int parentDaysLeft;

            TimeSpan approvalTimeLeft = PlayerDataManager.Instance.PlayerApprovalTimeLeft;
            // The cast truncates toward zero, so 2.9 days shows 2 and 0.5 days shows 0.
            parentDaysLeft = (int)approvalTimeLeft.TotalDays;


            WarningScreensUI.WarningMessageKeys messageForDaysLeft = WarningScreensUI.WarningMessageKeys.FeatureRequiresParentApprovalDaysLeft;
            // Only exactly 1 uses the singular key; 0 and 2 or more use the plural one.
            if (parentDaysLeft == 1) messageForDaysLeft = WarningScreensUI.WarningMessageKeys.FeatureRequiresParentApprovalDayLeft;

            WarningScreensUI.WarningScreenMessageInfo messageInfo = new WarningScreensUI.WarningScreenMessageInfo
            {
                Key = WarningScreensUI.WarningMessageKeys.FeatureRequiresParentApproval,
            };
            WarningScreensUI.WarningScreenMessageInfo parentApprovalMessageInfo = new WarningScreensUI.WarningScreenMessageInfo
            {
                Key = messageForDaysLeft,
                Params = new object[] { parentDaysLeft }
            }; 

            // The first message states that parent approval is needed, and the second adds the day
            // count as its parameter.
            UIManager.Instance.WarningScreensInstance.ShowWarning
            (
                WarningScreensUI.WarningTitles.FeatureUnavailable,
                messageInfo,
                parentApprovalMessageInfo,
                WarningScreensUI.HIDEWARNING_OK_BUTTONINFO
            );
        }
        else
        {
            // In this case we don't want to show the days remaining
            
            UIManager.Instance.WarningScreensInstance.ShowWarning
            (
                WarningScreensUI.WarningTitles.FeatureUnavailable,
                WarningScreensUI.WarningMessageKeys.FeatureRequiresParentApproval,
                WarningScreensUI.WarningMessageKeys.None,
                WarningScreensUI.HIDEWARNING_OK_BUTTONINFO
            );
        }
    }
}
