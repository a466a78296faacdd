/*
 * Drives the avatar's Animator from animation type enums, either locally or through Photon RPCs
 * sent to every client. On first use it caches the Animator and sorts its Trigger and Bool
 * parameters into two lookups. Each play or stop request becomes an RPC (or a direct call) to
 * PlayAnimationLogic or StopAnimationLogic. Those handlers choose between SetTrigger and SetBool
 * according to where the type was found. Both RPC handlers call Start themselves if the Animator
 * is not cached yet, so an RPC that arrives before Unity's Start still works.
 */
using TORBENIA.UnityExtensions;

using System.Collections.Generic;
using UnityEngine;

using System.Linq;

public class AnimationHandler : MonoBehaviour
{
	#region RPCs
    /// <summary>
    /// These strings must match the [PunRPC] method names below, because Photon resolves the RPC by
    /// name.
    /// </summary>
    private const string STOP_ANIMATION_RPC = "StopAnimationLogic";
    private const string PLAY_ANIMATION_RPC = "PlayAnimationLogic";
	#endregion

    /// <summary>
    /// Resources path passed to PhotonNetwork.Instantiate in RemoteEquipCurtain.
    /// </summary>
    private const string CURTAIN_RESOURCE_PATH = "InventoryItems/MyHangar/Curtain";
    
    #region Public Properties
	/// <summary>
	/// Value of true means no movement based animations can be played.
	/// </summary>
	public bool LockMovementAnimations;

    public Animator AnimatorInstance { get; private set; }

    #endregion

    #region Private Variables

    /// <summary>
    /// Holds the network-spawned curtain so a later RemoteEquipCurtain(false) can destroy it.
    /// </summary>
    private GameObject _curtainGameObject;

    /// <summary>
    /// Map each AnimationType to the nameHash of the Animator parameter with the same name, split
    /// by parameter kind; filled by GetParams.
    /// </summary>
    private Dictionary<AnimationHelper.AnimationType, int> _boolParams;
    private Dictionary<AnimationHelper.AnimationType, int> _triggerParams;

    #endregion

    #region Public Methods
    /// <summary>
    /// Lazily caches the Animator and builds the parameter maps; the null check lets the RPC
    /// handlers call this again without rebuilding.
    /// </summary>
    private void Start()
    {
        if (AnimatorInstance == null)
        {
            AnimatorInstance = GetComponent<Animator>();
            GetParams();
        }
    }

    #region Play and Stop Animations
    public void PlayAnimation(AnimationHelper.AnimationType animationType, bool networked = true)
    {
        // The lock blocks every type passed here, not just movement ones, and None is never sent.
        if (LockMovementAnimations || animationType == AnimationHelper.AnimationType.None)
			return;
        
        // The RPC goes through PlayerAPI's PhotonView to PhotonTargets.All, so the sender also
        // runs PlayAnimationLogic via the network; the enum travels as an int.
        if (networked)
            PlayerAPI.Instance.PhotonViewInstance.RPC(PLAY_ANIMATION_RPC, PhotonTargets.All, (int)animationType);
        else
            PlayAnimationLogic((int)animationType);
    }

    /// <summary>
    /// Unlike PlayAnimation, stopping ignores LockMovementAnimations, so a locked avatar can still
    /// clear a bool animation.
    /// </summary>
    public void StopAnimation(AnimationHelper.AnimationType animationType, bool isNetworked = true)
    {
        if (isNetworked)
            PlayerAPI.Instance.PhotonViewInstance.RPC(STOP_ANIMATION_RPC, PhotonTargets.All, (int)animationType);
        else
            StopAnimationLogic((int)animationType);
    }
    #endregion

    public void SetAnimatorOverrides(AnimationHelper.WalkStyle walkStyle)
    {
        // Swaps the whole controller; throws KeyNotFoundException if the walk style has no entry
        // in the dictionary.
        AnimatorInstance.runtimeAnimatorController = AnimationHelper.AnimatorOverridesDictionary[walkStyle];
    }

	/// <summary>
	/// Wrap curtain in a pun RPC call. This function should only be used by proxy clients that needs to
	/// show a curtain.
	/// </summary>
	public void RemoteEquipCurtain(bool state)
    {
        // PhotonNetwork.Instantiate spawns the curtain on all clients; passing false while no
        // curtain is held does nothing.
        if (state)
            _curtainGameObject = PhotonNetwork.Instantiate(CURTAIN_RESOURCE_PATH, transform.position, Quaternion.identity, 0);
        else if (_curtainGameObject != null)
            PhotonNetwork.Destroy(_curtainGameObject);
    }

    #endregion
    #region RPCs
    [PunRPC]
    void PlayAnimationLogic(int animationIndex)
    {
        if (AnimatorInstance == null)
            Start();

        AnimationHelper.AnimationType animationType = (AnimationHelper.AnimationType)animationIndex;

        //Workaround to handle the sit/stand toggle - if anyone knows how to control this with 1 bool, please do... otherwise I'm not sure of a way with playmaker
        if (animationType == AnimationHelper.AnimationType.Sit || animationType == AnimationHelper.AnimationType.Stand)
        {
            ResetTriggers();

            bool isSitting = AnimatorInstance.GetBool(AnimationHelper.SittingBoolHashId);
            AnimatorInstance.SetBool(AnimationHelper.SittingBoolHashId, !isSitting);
        }
        
        // The trigger lookup is checked first, so a type found in both maps is fired as a trigger.
        // The hash used comes from AnimationDictionary, not from the cached nameHash.
        if(_triggerParams.ContainsKey(animationType))
            AnimatorInstance.SetTrigger(AnimationHelper.AnimationDictionary[animationType]);
        else if(_boolParams.ContainsKey(animationType))
            AnimatorInstance.SetBool(AnimationHelper.AnimationDictionary[animationType], true);
        else
            TORBENIADebug.LogWarning(string.Format("AnimationHandler.PlayAnimationLogic() - Trying to play animation {0} but its not in Trigger or Bool dictionary.", animationType));
    }

    [PunRPC]
    private void StopAnimationLogic(int animationIndex)
    {
        if (AnimatorInstance == null)
            Start();

        AnimationHelper.AnimationType animationType = (AnimationHelper.AnimationType)animationIndex;

        // Only clears a bool; throws KeyNotFoundException if the type has no AnimationDictionary
        // entry.
        AnimatorInstance.SetBool(AnimationHelper.AnimationDictionary[animationType], false);
    }

    /// <summary>
    /// Every Trigger and Bool parameter name must exactly match an AnimationType name, because
    /// Enum.Parse is case-sensitive here and throws on an unknown name. Parameters of other kinds
    /// are ignored.
    /// </summary>
    private void GetParams()
    {
        AnimatorControllerParameter[] animatorParams = AnimatorInstance.parameters;

        _boolParams = new Dictionary<AnimationHelper.AnimationType, int>();
        _triggerParams = new Dictionary<AnimationHelper.AnimationType, int>();

        foreach (AnimatorControllerParameter param in animatorParams)
        {
            if (param.type == AnimatorControllerParameterType.Trigger)
            {
                AnimationHelper.AnimationType animType = (AnimationHelper.AnimationType) System.Enum.Parse(typeof(AnimationHelper.AnimationType), param.name);
                _triggerParams.Add(animType, param.nameHash);
            }
            if (param.type == AnimatorControllerParameterType.Bool)
            {
                AnimationHelper.AnimationType animType = (AnimationHelper.AnimationType) System.Enum.Parse(typeof(AnimationHelper.AnimationType), param.name);
                _boolParams.Add(animType, param.nameHash);
            }
        }
    }

    /// <summary>
    /// Uses the cached trigger hashes, so only triggers that were present when GetParams ran are
    /// reset.
    /// </summary>
    private void ResetTriggers()
    {
        foreach (int id in _triggerParams.Values)
        {
            AnimatorInstance.ResetTrigger(id);
        }
    }

    #endregion
}
