/*
 * One litter spot: it shows a randomly chosen litter prefab, walks the player to itself when
 * tapped, and pays a reward once picked up. ShowLitter activates or deactivates this GameObject
 * and loads the visual from Resources only the first time it is shown. Tapping sets a movement
 * target whose arrival callback stops the player, plays the pickup animation and schedules
 * DelayedCleanLitter after CleanAfterSeconds. DelayedCleanLitter hides the spot, asks
 * LitterManager for the reward and plays the pickup sound.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class LitterObject : MonoBehaviour
{
    //---------------------------------------------------------------------
    // Constants
    //---------------------------------------------------------------------

    private const string DELAYED_CLEAN_LITTER = "DelayedCleanLitter";
    /// <summary>
    /// Litter prefabs are loaded from Resources at "Litter/&lt;name&gt;" for a name picked from
    /// LitterNames.
    /// </summary>
    private const string LITTER_FOLDER = "Litter";

    //---------------------------------------------------------------------
    // Fields
    //---------------------------------------------------------------------
    public string[] LitterNames;

    /// <summary>
    /// Created on the first show and kept, so later shows reuse the same visual instead of choosing
    /// a new prefab.
    /// </summary>
    private GameObject _visual;

    /// <summary>
    /// Delay in seconds between the pickup animation starting and the reward being granted.
    /// </summary>
    public float CleanAfterSeconds = 2.0f;

    //---------------------------------------------------------------------
    // Public methods
    //---------------------------------------------------------------------
    public void ShowLitter(bool state)
    {
        if (state)
        {
            if (_visual != null)
            {
                this.gameObject.SetActive(true);
                return;
            }

            // LitterNames must be non-empty and each name must match a prefab under
            // Resources/Litter; otherwise the index or the Instantiate call fails.
            GameObject asset = Resources.Load<GameObject>(LITTER_FOLDER + "/" + LitterNames[Random.Range(0, LitterNames.Length)]);

            _visual = GameObject.Instantiate(asset);
            // worldPositionStays is false, so the prefab keeps its local offset and sits at this
            // spot's position.
            _visual.transform.SetParent(this.transform,false);
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
        // OnCloseToTarget runs when the player arrives near this spot.
        PlayerAPI.Instance.PlayerMovement.SetTargetPosition(this.transform.position,null,OnCloseToTarget);
    }

    //---------------------------------------------------------------------
    // Private methods
    //---------------------------------------------------------------------
    private void CleanLitter()
    {
        PlayerAPI.Instance.PlayerMovement.StopMoving();
        PlayerAPI.Instance.AnimationHandler.PlayAnimation(AnimationHelper.AnimationType.Pickup);
        // Invoke finds the method by name, so DELAYED_CLEAN_LITTER must match DelayedCleanLitter
        // exactly.
        Invoke(DELAYED_CLEAN_LITTER, CleanAfterSeconds);
    }

    private void DelayedCleanLitter()
    {
        // Hidden before the reward is granted, so this spot cannot be tapped again in between.
        ShowLitter(false);
        LitterManager.Instance.GrantReward();
        MasterAudio.PlaySound3DAndForget(SoundNames.AA_Generic_Litter_Pickup_3.ToString(), transform);
    }

    //---------------------------------------------------------------------
    // Callback functions
    //---------------------------------------------------------------------

    private void OnCloseToTarget()
    {
        PlayerAPI.Instance.PlayerMovement.StopMoving();
        CleanLitter();
    }
}
