/*
 * Tracks which chair the player is sitting on. StandUp releases that chair, plays the stand
 * animation only when the player can move, and clears the reference so that IsSitting becomes
 * false.
 */
using UnityEngine;

public class PlayerChairHelper : MonoBehaviour
{
    private ChairHandler _currentSittingOnChair;
    public bool IsSitting { get { return _currentSittingOnChair != null; } }

    public void SitDown(ChairHandler chair)
    {
        _currentSittingOnChair = chair;
    }

    public void StandUp()
    {
        if (IsSitting)
        {
            _currentSittingOnChair.ReleaseChair();
            if (PlayerAPI.Instance.PlayerMovement.CanMove)
            {
                PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.Stand, true);
            }
            _currentSittingOnChair = null;
        }
    }
}
