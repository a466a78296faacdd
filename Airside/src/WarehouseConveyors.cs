/*
 * Runs a warehouse loading sequence. PlayAnimation sends conveyor bags along two alternating
 * Bezier paths, and each arrival swaps the moving bag for a copy inside the machine. Once enough
 * bags have arrived, the machine copies are pushed out one by one while the Swifty visuals fill
 * up, and then the LSS loading step is finished. A conveyor material's texture offset scrolls
 * every frame, faster while the sequence runs. Reset and CallFinishLssLoading share _isAnimating
 * and the two coroutine handles to stop work and restore the bags.
 */
using DarkTonic.MasterAudio;
using TORBENIA.GeneralExtensions;
using SWS;
using System.Collections;
using UnityEngine;

public class WarehouseConveyors : MonoBehaviour
{
    #region Private Fields

    private const float BAGGAGES_ON_CONVEYOR_SPEED = 1.2f;
    private const string WAREHOUSE_CONVEYORS_PLAYLIST_NAME = "Warehouse_Conveyors";
    private static readonly int MoveBaggageOutOfMachineTriggerId = Animator.StringToHash("MoveBaggageOutOfMachine");

    private bool _isAnimating;

    /// <summary>
    /// Counts arrivals, not which bag arrived, so OnLuggageInMachine assumes bags finish their
    /// paths in the order they were launched.
    /// </summary>
    private int _currentBaggageIndex;
    private Vector2 _initialTextureOffset;
    private System.Random _randomGenerator;

    private BezierPathManager _warehousePath1;
    private BezierPathManager _warehousePath2;

    private Coroutine _moveBaggeageOntoSwiftyCoroutine;
    private Coroutine _baggagesDownTheConveyorCoroutine;

    /// <summary>
    /// World positions of the machine bags captured in Awake; each arrival puts its machine copy
    /// back here, because MoveBaggageOntoSwifty reparents and moves them.
    /// </summary>
    private Vector3[] _baggagesInMachineOriginalPositions;

    #endregion //Private Fields

    #region Public Fields

    public float ActiveConveyorMoveSpeed = -0.3f;
    public float PassiveConveyorMoveSpeed = -0.1f;

    public bezierMove[] BaggagesArray;
    public bezierMove[] BaggagesInMachine;

    public Material ConveyorsRollMaterial;

    public Animator BaggageMachineAnimator;
    public Transform BaggageMachineParentTransform;
    public Transform BaggageMachineBaggageIdleTransform;

    #endregion //Public Fields

    #region MonoBehaviour Functions

    private void Awake()
    {
        // A fixed seed gives the same colour sequence on every run; WarehouseHose uses the same
        // seed and the same two draws per bag, so its colours follow this same sequence.
        _randomGenerator = new System.Random(8852227);

        // Set initial idle positions
        _baggagesInMachineOriginalPositions = new Vector3[BaggagesInMachine.Length];
        for (int index = 0; index < BaggagesInMachine.Length; index++)
        {
            _baggagesInMachineOriginalPositions[index] = BaggagesInMachine[index].transform.position;

            // Set initial random colours
            int red = _randomGenerator.Next(0, 255);
            int green = _randomGenerator.Next(0, 255 - red);
            int blue = 255 - green - red;

            // Indexes BaggagesArray by the machine array's length, so BaggagesArray needs at least
            // as many entries; each conveyor bag and its machine copy share one colour.
            BaggagesArray[index].GetComponent<Renderer>().material.SetColor("_GColor", new Color(red / 255f, green / 255f, blue / 255f));
            BaggagesInMachine[index].GetComponent<Renderer>().material.SetColor("_GColor", new Color(red / 255f, green / 255f, blue / 255f));
        }
    }

    private void OnEnable()
    {
        // Saved so OnDisable can put the scroll back where it started.
        _initialTextureOffset = ConveyorsRollMaterial.mainTextureOffset;

        if (_warehousePath1 == null)
        {
            _warehousePath1 = NavHelper.Instance.GetSwsNavPath(NavHelper.WayPointsPath.BaggagesInWarehouse1);
        }

        if (_warehousePath2 == null)
        {
            _warehousePath2 = NavHelper.Instance.GetSwsNavPath(NavHelper.WayPointsPath.BaggagesInWarehouse2);
        }
    }

    private void Update()
    {
        // The speeds are negative, so subtracting them raises the y offset: 0.3 per second while
        // animating, 0.1 per second when idle.
        ConveyorsRollMaterial.mainTextureOffset = _isAnimating
            ? new Vector2(0, ConveyorsRollMaterial.mainTextureOffset.y - (ActiveConveyorMoveSpeed * Time.deltaTime))
            : new Vector2(0, ConveyorsRollMaterial.mainTextureOffset.y - (PassiveConveyorMoveSpeed * Time.deltaTime));
    }

    private void OnDisable()
    {
        ConveyorsRollMaterial.mainTextureOffset = _initialTextureOffset;
    }

    #endregion //MonoBehaviour Functions

    #region Public Functions

    public void PlayAnimation()
    {
        _isAnimating = true;
        _currentBaggageIndex = 0;

        foreach (bezierMove machineBaggage in BaggagesInMachine)
        {
            machineBaggage.gameObject.SetActive(false);
        }

        MasterAudio.StartPlaylist(WAREHOUSE_CONVEYORS_PLAYLIST_NAME, WAREHOUSE_CONVEYORS_PLAYLIST_NAME);

        // The handle is kept so Reset and CallFinishLssLoading can stop this coroutine.
        _baggagesDownTheConveyorCoroutine = StartCoroutine(AnimateBaggagesDownTheConveyor());
    }

    public void Reset()
    {
        if (_baggagesDownTheConveyorCoroutine != null)
        {
            StopCoroutine(_baggagesDownTheConveyorCoroutine);
        }

        if (_moveBaggeageOntoSwiftyCoroutine != null)
        {
            StopCoroutine(_moveBaggeageOntoSwiftyCoroutine);
        }

        // Cleanup runs only while a sequence is active; CallFinishLssLoading clears _isAnimating
        // after it has already cleaned up.
        if (_isAnimating)
        {
            _isAnimating = false;

            CleanupBaggages();
        }
    }

    #endregion //Public Functions

    #region Event Functions

    private IEnumerator AnimateBaggagesDownTheConveyor()
    {
        Vector3 spawnPoint1 = _warehousePath1.GetPathPoints()[0];
        Vector3 spawnPoint2 = _warehousePath2.GetPathPoints()[0];

        yield return new WaitForSeconds(1f);

        // Even indices start on path 1 and odd ones on path 2, launched 0.75 s apart. With 6 bags,
        // the last launch comes 4.75 s after start and the final clip change at 15.5 s.
        for (int index = 0; index < BaggagesArray.Length; index++)
        {
            if (index % 2 == 0)
            {
                BaggagesArray[index].transform.position = spawnPoint1;

                BaggagesArray[index].SetPath(_warehousePath1);
            }
            else
            {
                BaggagesArray[index].transform.position = spawnPoint2;

                BaggagesArray[index].SetPath(_warehousePath2);
            }

            // Added on every launch; CleanupBaggages removes it, and without that removal repeated
            // plays would run OnLuggageInMachine several times per arrival.
            BaggagesArray[index].OnFinishedPathAction += OnLuggageInMachine;

            BaggagesArray[index].speed = BAGGAGES_ON_CONVEYOR_SPEED;
            BaggagesArray[index].gameObject.SetActive(true);
            BaggagesArray[index].StartMove();

            yield return new WaitForSeconds(.75f);
        }

        yield return new WaitForSeconds(10f);
        MasterAudio.TriggerNextPlaylistClip(WAREHOUSE_CONVEYORS_PLAYLIST_NAME);
    }

    private void OnLuggageInMachine()
    {
        TORBENIADebug.Log($"Baggage {_currentBaggageIndex} in machine...");

        // Hides the conveyor bag and shows its same-colour machine copy at its stored starting
        // position.
        BaggagesArray[_currentBaggageIndex].gameObject.SetActive(false);

        BaggagesInMachine[_currentBaggageIndex].transform.position = _baggagesInMachineOriginalPositions[_currentBaggageIndex];
        BaggagesInMachine[_currentBaggageIndex].gameObject.SetActive(true);

        _currentBaggageIndex++;

        // Unloading starts after Length - 1 arrivals: with 6 bags, when the counter reaches 5.
        if (_currentBaggageIndex == BaggagesArray.Length - 1)
        {
            _moveBaggeageOntoSwiftyCoroutine = StartCoroutine(MoveBaggageOntoSwifty());
        }
    }

    private IEnumerator MoveBaggageOntoSwifty()
    {
        yield return new WaitForSeconds(2.5f);

        TORBENIADebug.Log($"//TODO - Play animation to animate machine here.");

        // Runs from the last machine bag to the first; each is reparented to the machine at its
        // local origin and pushed out by the animator trigger, 0.6 s apart.
        for (int index = BaggagesInMachine.Length - 1; index >= 0; index--)
        {
            TORBENIADebug.Log($"playing...{index}.");

            BaggagesInMachine[index].transform.parent = BaggageMachineParentTransform;
            BaggagesInMachine[index].transform.localPosition = Vector3.zero;
            BaggagesInMachine[index].transform.localRotation = Quaternion.identity;

            BaggageMachineAnimator.SetTrigger(MoveBaggageOutOfMachineTriggerId);

            yield return new WaitForSeconds(.6f);

            MasterAudio.PlaySound3DAndForget("AA_Small_Drop_onto_Large_Luggage_Drop", BaggagesInMachine[index].transform);

            // Fraction of bags delivered, with 1f forcing float division: with 4 bags, indices 3,
            // 2, 1 and 0 give 0.25, 0.5, 0.75 and 1.
            LiftyShiftySwityCars.Instance.SwiftyInstance.UpdateSwiftyVisuals(((BaggagesInMachine.Length - index) / (BaggagesInMachine.Length * 1f)));
        }

        CallFinishLssLoading(true);
    }

    private void CallFinishLssLoading(bool resetLuggages)
    {
        if (resetLuggages)
        {
            CleanupBaggages();
        }

        _isAnimating = false;

        // The conveyor coroutine may still be in its final 10 s wait; stopping it here skips that
        // clip change.
        if (_baggagesDownTheConveyorCoroutine != null)
        {
            StopCoroutine(_baggagesDownTheConveyorCoroutine);
        }

        // Completion is reported only while the LSS state still has the LssLoading flag, and the
        // visuals are forced to full first.
        if (LiftyShiftySwityCars.Instance.CurrentLssState.HasFlag(LssState.LssLoading))
        {
            LiftyShiftySwityCars.Instance.SwiftyInstance.UpdateSwiftyVisuals(1f);
            LiftyShiftySwityCars.Instance.FinishedLssLoading();
        }
    }

    private void CleanupBaggages()
    {
        for (int index = 0; index < BaggagesArray.Length; index++)
        {
            BaggagesArray[index].gameObject.SetActive(false);

            BaggagesArray[index].OnFinishedPathAction -= OnLuggageInMachine;
        }

        for (int index = 0; index < BaggagesInMachine.Length; index++)
        {
            // Returns machine bags to the idle parent, since MoveBaggageOntoSwifty moved them
            // under the machine.
            BaggagesInMachine[index].transform.parent = BaggageMachineBaggageIdleTransform;
            BaggagesInMachine[index].gameObject.SetActive(false);
        }
    }

    #endregion //Event Functions
}
