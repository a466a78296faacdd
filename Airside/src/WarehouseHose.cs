/*
 * Plays the warehouse unloading step. PlayAnimation lowers the hose, marks the Swifty as full and
 * starts VacuumLuggageUpHose. After 7 s that coroutine shows each bag at the hose anchor, fires
 * the BaggageUp trigger and lowers the fill level by one share per bag. WaitAndResetHose then
 * advances the playlist, raises the hose and reports that unloading is finished. _isHoseDown and
 * the two coroutine handles let Reset stop the sequence partway through and hide the bags.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class WarehouseHose : MonoBehaviour
{
    #region Private Fields

    private const string WAREHOUSE_HOSE_PLAYLIST_NAME = "Warehouse_Hose";
    private const string VACUUM_AUDIO_GROUP_NAME = "AA_Warehouse_Baggage_Vacuum_Suck_Thump";
    private static readonly int HoseUpTriggerId = Animator.StringToHash("HoseUp");
    private static readonly int HoseDownTriggerId = Animator.StringToHash("HoseDown");
    private static readonly int BaggageUpTriggerId = Animator.StringToHash("BaggageUp");

    private Animator _animator;
    private float _changePerBaggage;
    private bool _isHoseDown;
    private float _currentBaggageState;
    private System.Random _randomGenerator;
    private Coroutine _waitAndResetHoseCoroutine;
    private Coroutine _vacuumLuggageUpHoseCoroutine;

    #endregion //Private Fields

    #region Public Fields

    public Transform BaggageAnchorPoint;
    public GameObject[] BaggagesToGoUpHose;

    #endregion //Public Fields

    #region MonoBehaviour Functions

    private void Awake()
    {
        // Same seed and draws as WarehouseConveyors, so the bag colours follow the same sequence,
        // with channels summing to 255.
        _randomGenerator = new System.Random(8852227);

        for (int index = 0; index < BaggagesToGoUpHose.Length; index++)
        {
            // Set initial random colours
            int red = _randomGenerator.Next(0, 255);
            int green = _randomGenerator.Next(0, 255 - red);
            int blue = 255 - green - red;

            BaggagesToGoUpHose[index].GetComponent<Renderer>().material.SetColor("_GColor", new Color(red / 255f, green / 255f, blue / 255f));
        }

        _animator = GetComponent<Animator>();

        // The share of the fill level removed per bag: 5 bags give 0.2 each.
        _changePerBaggage = 1f / (BaggagesToGoUpHose.Length * 1f);
    }

    #endregion //MonoBehaviour Functions

    #region Public Functions

    public void PlayAnimation()
    {
        // 1 means full; VacuumLuggageUpHose counts it down toward 0.
        _currentBaggageState = 1f;
        _animator.SetTrigger(HoseDownTriggerId);
        _isHoseDown = true;

        LiftyShiftySwityCars.Instance.SwiftyInstance.UpdateSwiftyVisuals(_currentBaggageState);

        MasterAudio.StartPlaylist(WAREHOUSE_HOSE_PLAYLIST_NAME, WAREHOUSE_HOSE_PLAYLIST_NAME);

        _vacuumLuggageUpHoseCoroutine = StartCoroutine(VacuumLuggageUpHose());
    }

    public void Reset()
    {
        if (_vacuumLuggageUpHoseCoroutine != null)
        {
            StopCoroutine(_vacuumLuggageUpHoseCoroutine);
        }

        if (_waitAndResetHoseCoroutine != null)
        {
            StopCoroutine(_waitAndResetHoseCoroutine);
        }

        // Raises the hose and hides the bags only if the hose was still down; on normal completion
        // WaitAndResetHose clears the flag itself.
        if (_isHoseDown)
        {
            _isHoseDown = false;
            _animator.SetTrigger(HoseUpTriggerId);
            _animator.applyRootMotion = false;

            for (int index = 0; index < BaggagesToGoUpHose.Length; index++)
            {
                BaggagesToGoUpHose[index].SetActive(false);
            }
        }
    }

    #endregion //Public Functions

    #region Event Functions

    private IEnumerator VacuumLuggageUpHose()
    {
        yield return new WaitForSeconds(7f);

        for (int index = 0; index < BaggagesToGoUpHose.Length; index++)
        {
            // Root motion stays on while bags travel up, and it is turned off again whenever the
            // hose is raised.
            _animator.applyRootMotion = true;

            BaggagesToGoUpHose[index].transform.parent = BaggageAnchorPoint;
            BaggagesToGoUpHose[index].transform.localPosition = Vector3.zero;
            BaggagesToGoUpHose[index].transform.localRotation = Quaternion.identity;
            BaggagesToGoUpHose[index].SetActive(true);

            _animator.SetTrigger(BaggageUpTriggerId);
            MasterAudio.PlaySound3DAndForget(VACUUM_AUDIO_GROUP_NAME, transform);

            // With 5 bags the level goes 0.8, 0.6, 0.4, 0.2 and then about 0, since float steps
            // may not land exactly on zero.
            _currentBaggageState -= _changePerBaggage;

            LiftyShiftySwityCars.Instance.SwiftyInstance.UpdateSwiftyVisuals(_currentBaggageState);

            yield return new WaitForSeconds(.5f);

            BaggagesToGoUpHose[index].SetActive(false);
        }

        // Started from inside this coroutine so the reset timing follows the last bag.
        _waitAndResetHoseCoroutine = StartCoroutine(WaitAndResetHose());
    }

    private IEnumerator WaitAndResetHose()
    {
        // Waits 2 s before switching the playlist clip and 2 s more before raising the hose, so
        // the hose rises 4 s after the last bag.
        yield return new WaitForSeconds(2f);

        MasterAudio.TriggerNextPlaylistClip(WAREHOUSE_HOSE_PLAYLIST_NAME);

        yield return new WaitForSeconds(2f);

        _isHoseDown = false;
        _animator.SetTrigger(HoseUpTriggerId);
        _animator.applyRootMotion = false;

        CallFinishLssUnloading();
    }

    private void CallFinishLssUnloading()
    {
        // Completion is reported only while the LssUnloading flag is set.
        if (LiftyShiftySwityCars.Instance.CurrentLssState.HasFlag(LssState.LssUnloading))
        {
            LiftyShiftySwityCars.Instance.FinishedLssUnloading();
        }
        if (_vacuumLuggageUpHoseCoroutine != null)
        {
            StopCoroutine(_vacuumLuggageUpHoseCoroutine);
        }
    }

    #endregion //Event Functions
}
