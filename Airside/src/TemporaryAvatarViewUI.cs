/*
 * Connects a UI avatar view to the shared TemporaryAvatarViewManager. Horizontal drags orbit the
 * manager's camera while the base class still records the drag size. The other methods forward to
 * the manager, and only PlayAnimation checks IsInitialised first, logging a warning if it is not
 * set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TemporaryAvatarViewUI : InteractiveAvatarViewUI
{
    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);

        TemporaryAvatarViewManager.Instance.ChangeCameraRotation(eventData.delta.x);
    }

    public void Retarget()
    {
        TemporaryAvatarViewManager.Instance.Retarget();
    }

    public void PlayAnimation(AnimationHelper.AnimationType animation)
    {
        if (TemporaryAvatarViewManager.Instance.IsInitialised)
        {
            TemporaryAvatarViewManager.Instance.PlayAnimation(animation);
        }
        else
        {
            TORBENIADebug.LogWarningFormat("TemporaryAvatarViewUI.PlayAnimation - Cannot play animation '{0}' until initialized.", animation);
        }
    }

    public void UpdateAvatarModel(CharacterVisualData characterVisualData)
    {
        TemporaryAvatarViewManager.Instance.UpdateAvatarModel(characterVisualData);
    }
}
