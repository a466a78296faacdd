/*
 * Chooses and plays footstep sounds for an avatar. Once a second it raycasts straight down and
 * reads the floor type from the hit collider's name, then rebuilds the left and right clip names
 * from prefix, foot, floor and gender. A buff from BuffManager swaps in special clip names and
 * stops floor changes from overwriting them until it ends. PlayNormalFootstep alternates feet on
 * each call and plays the clip through MasterAudio at the player or proxy volume share.
 */
using TORBENIA.UnityExtensions;
using System;
using UnityEngine;

public class PlayerFootsteps : MonoBehaviour
{
    /// <summary>
    /// Member names are matched case-insensitively against collider names and, upper-cased, form
    /// the floor part of clip names.
    /// </summary>
    private enum Floor  { Tile, Metal, Concrete, GrittyConcrete }

    private const string MALE  	= "MALE";
    private const string FEMALE 		= "FEMALE";
    private const string LEFT_FOOT		= "LEFT_FOOT";
    private const string RIGHT_FOOT 	= "RIGHT_FOOT";
    private const string CLIP_PREFIX 	= "AA_Sneaker";

    private const string LEFT_FOOT_TINY_SOUND_NAME 	= "AA_TINY_FOOT_Left";
    private const string RIGHT_FOOT_TINY_SOUND_NAME = "AA_TINY_FOOT_Right";
    private const string LEFT_FOOT_GIANT_SOUND_NAME 	= "AA_GIANT_FOOT_Left";
    private const string RIGHT_FOOT_GIANT_SOUND_NAME = "AA_GIANT_FOOT_Right";
    private const string LEFT_FOOT_ZOMBIE_SOUND_NAME 	= "AA_Player_Zombie_Footstep_Left";
    private const string RIGHT_FOOT_ZOMBIE_SOUND_NAME = "AA_Player_Zombie_Footstep_Right";

    [Range(0f,1f)]
    public float PercentageOfVolumeForPlayerFootsteps = 0.9f;
    [Range(0f,1f)]
    public float PercentageOfVolumeForProxyFootsteps = 0.5f;

    /// <summary>
    /// While true, floor checks leave the buff's clip names in place.
    /// </summary>
    private bool _isOnBuff;
    /// <summary>
    /// Parity picks the foot: the first call raises it to 1 and plays the right clip, the second
    /// plays the left.
    /// </summary>
    private int _stepCount;

    private Floor _currentFloorType = Floor.Concrete;
    private String _leftFootSoundName = "AA_Sneaker_LEFT_FOOT_CONCRETE_MALE";
    private String _rightFootSoundName = "AA_Sneaker_RIGHT_FOOT_CONCRETE_MALE";
    private String _genderString;
    private bool _shouldPlayAtFullVolume;

    //------------------------------------------------------------------------------------//

    public void Start()
    {
        _shouldPlayAtFullVolume = gameObject.IsPlayerAvatar();
        // Runs the first floor check at once and then every second; InvokeRepeating finds
        // GetFloorType by its name string.
        InvokeRepeating("GetFloorType", 0, 1.0f);

        // Gender is read once, so it is fixed for this component's lifetime.
        _genderString = PlayerDataManager.Instance.CharacterVisualDataInstance.characterGender == CharacterVisualData.CharacterGender.Male ? MALE : FEMALE;
    }

    public void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so a disabled object does not react to buffs.
        BuffManager.Instance.OnStartBuff += OnStartBuff;
        BuffManager.Instance.OnEndBuff += OnEndBuff;
    }

    public void OnDisable()
    {
        BuffManager.Instance.OnStartBuff -= OnStartBuff;
        BuffManager.Instance.OnEndBuff -= OnEndBuff;
    }

    //------------------------------------------------------------------------------------//

    private void OnStartBuff(String buffName)
    {
        // Unrecognised buff names leave the clips unchanged and _isOnBuff unset.
        if (buffName.Equals("Consumable_Small"))
        {
            _isOnBuff = true;
            _leftFootSoundName = LEFT_FOOT_TINY_SOUND_NAME;
            _rightFootSoundName = RIGHT_FOOT_TINY_SOUND_NAME;
        }
        else if (buffName.Equals("Consumable_Large"))
        {
            _isOnBuff = true;
            _leftFootSoundName = LEFT_FOOT_GIANT_SOUND_NAME;
            _rightFootSoundName = RIGHT_FOOT_GIANT_SOUND_NAME;
        }
        else if (buffName.Equals("Consumable_Zombie"))
        {
            _isOnBuff = true;
            _leftFootSoundName = LEFT_FOOT_ZOMBIE_SOUND_NAME;
            _rightFootSoundName = RIGHT_FOOT_ZOMBIE_SOUND_NAME;
        }
    }

    private void OnEndBuff(String buffName)
    {
        // Any buff ending clears the flag, but the buff clip names stay until a floor check that
        // matches a floor rebuilds them.
        _isOnBuff = false;
    }

    //------------------------------------------------------------------------------------//

    private void GetFloorType()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, -Vector3.up, out hit))
        {
            // E.g. a collider named "Floor_Metal" splits into two parts and selects Metal; names
            // with one or three parts set Concrete but leave the clip names as they are.
            String[] subStrings = hit.collider.name.Split('_');
            if (subStrings.Length != 2)
            {
                _currentFloorType = Floor.Concrete;
                return;
            }

            // If the second part matches no member, the floor type and clips stay unchanged.
            foreach (var enumType in Enum.GetValues(typeof(Floor)))
            {
                if (enumType.ToString().ToLower().Equals(subStrings[1].ToLower()))
                {
                    _currentFloorType = (Floor)enumType;
                    GetSoundClipForFloor();
                    break;
                }
            }
        }
    }

    private void GetSoundClipForFloor()
    {
        if (_isOnBuff)
        {
            return;
        }

        // For Metal and a male character, the left clip is "AA_Sneaker_LEFT_FOOT_METAL_MALE".
        _leftFootSoundName = string.Format("{0}_{1}_{2}_{3}", CLIP_PREFIX, LEFT_FOOT, _currentFloorType.ToString().ToUpper(), _genderString);
        _rightFootSoundName = string.Format("{0}_{1}_{2}_{3}", CLIP_PREFIX, RIGHT_FOOT, _currentFloorType.ToString().ToUpper(), _genderString);
    }

    //------------------------------------------------------------------------------------//

    public void PlayNormalFootstep()
    {
        _stepCount++;

        DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(_stepCount % 2 == 0 ? _leftFootSoundName : _rightFootSoundName, transform, false,
                _shouldPlayAtFullVolume ? PercentageOfVolumeForPlayerFootsteps : PercentageOfVolumeForProxyFootsteps);
    }
}
