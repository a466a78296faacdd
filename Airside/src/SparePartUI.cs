/*
 * Shows whether the player has a spare part by enabling one of two images. Both images stay hidden
 * from Awake until UpdatePartState is first called, which PlayerHUDUI does when player data
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class SparePartUI : MonoBehaviour
{
    public Image PartMissingImage;
    public Image PartAvailableImage;
    
    private void Awake()
    {
        PartMissingImage.enabled = false;
        PartAvailableImage.enabled = false;
    }

    public void UpdatePartState()
    {
        SetPartIsAvailable(PlayerDataManager.Instance.HasSparePart());
    }

    /// <summary>
    /// The two images are always set to opposite states, so exactly one is visible after any
    /// update.
    /// </summary>
    private void SetPartIsAvailable(bool state)
    {
        PartMissingImage.enabled = !state;
        PartAvailableImage.enabled = state;
    }
}
