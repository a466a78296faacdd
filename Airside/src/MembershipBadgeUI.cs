using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Exactly one of the two badge images shows; the images are only refreshed when the object is
/// enabled.
/// </summary>
public class MembershipBadgeUI : MonoBehaviour
{
    public Image MemberImage;
    public Image NotAMemberImage;
    private void OnEnable()
    {
        if (PlayerDataManager.Instance == null) { return; }

        MemberImage.enabled = PlayerDataManager.Instance.IsMember;
        NotAMemberImage.enabled = !PlayerDataManager.Instance.IsMember;
    }
}
