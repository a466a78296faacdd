/*
 * Sets up the player's avatar in the baggage game. On Start it subscribes to BGGameManager's
 * mode-change and wave-start events, then rebuilds the character from a copy of the player's saved
 * customisation data. A mode change moves the avatar to the anchor for that side, and each wave
 * start plays the wave animation.
 */
using UnityEngine;
using System.Collections.Generic;
using TORBENIA.UnityExtensions;

public class BGPlayerAvatar : MonoBehaviour
{
    [SerializeField]
    private Transform _rightToLeftPosition, _leftToRightPosition;
    private AnimationHandler _animationHandler;

    //------------------------------------------------------------------------------------//

    private void Start()
    {
        _animationHandler = GetComponentInChildren<AnimationHandler>();
        this.CheckReferenceSet(_animationHandler);

        BGGameManager.Instance.OnGameModeChange += OnGameModeChange;
        BGGameManager.Instance.OnWaveStart += OnWaveStart;


        var charBuilder = GetComponentInChildren<CharacterBuilder>();
        var data = new CharacterVisualData();

        // Building a new dictionary gives the builder its own copy of the customisation map rather
        // than the player's live one.
        data.CustomisationItemIds = new Dictionary<InventoryHelpers.InventoryItemClass, string>(PlayerDataManager.Instance.CharacterVisualDataInstance.CustomisationItemIds);
        data.HairColorItemId = PlayerDataManager.Instance.CharacterVisualDataInstance.HairColorItemId;
        data.SkinColorItemId = PlayerDataManager.Instance.CharacterVisualDataInstance.SkinColorItemId;

        charBuilder.LoadDataToRebuildCharacter(data);
    }

    /// <summary>
    /// The int argument is not used.
    /// </summary>
    private void OnWaveStart(int obj)
    {
        _animationHandler.PlayAnimation(AnimationHelper.AnimationType.Wave, false);
        TORBENIADebug.Log("Playing Animaton Wave");
    }
	
    /// <summary>
    /// Modes other than the two listed leave the position unchanged.
    /// </summary>
    private void OnGameModeChange(BGGameMode mode)
    {
        switch (mode)
        {
            case BGGameMode.RightToLeft:
                transform.position = _rightToLeftPosition.position;
                break;
            case BGGameMode.LeftToRight:
                transform.position = _leftToRightPosition.position;
                break;
        }
    }
}
