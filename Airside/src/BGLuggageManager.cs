/*
 * Pools baggage objects per type and releases them wave by wave. At game start each type's pool is
 * sized to the total that all waves of that type spawn. Each wave activates the next unused slice
 * of its type's list, one item every TimeBetweenLuggageSpawn seconds, at the hub for the current
 * game mode. _activeLuggages rises by the wave size at launch and falls per caught or dropped
 * item; IsWaveFinished reports zero. StartGame must build the pools before LaunchWave indexes
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TORBENIA.UnityExtensions;
using UnityEngine;

///<summary>
///Creates all the luggage, and sends them to the right place when required
///</summary>
public class BGLuggageManager : TORBENIASingleton<BGLuggageManager> {

    /// <summary>
    /// Seconds between activations within one wave: a wave of 5 activates items at 0, 0.3, 0.6, 0.9
    /// and 1.2 seconds.
    /// </summary>
    public float TimeBetweenLuggageSpawn = 0.3f;

    /// <summary>
    /// Hub this manager moves to in right-to-left mode, and so where that mode's luggage appears.
    /// </summary>
    [SerializeField] private Transform _rightToLeftHubPosition;

    [SerializeField] private Transform _leftToRightHubPosition;

    [SerializeField] private BGBaggage _tinyPrefab;
    [SerializeField] private BGBaggage _smallPrefab;
    [SerializeField] private BGBaggage _mediumPrefab;
    [SerializeField] private BGBaggage _largePrefab;
    [SerializeField] private BGBaggage _jumboPrefab;

    //These numbers reference what luggage last spawned of which type, the next 
    private int _tinySpawnIndex;
    private int _smallSpawnIndex;
    private int _mediumSpawnIndex;
    private int _largeSpawnIndex;
    private int _jumboSpawnIndex;

    //The amount of active luggage we have
    private int _activeLuggages;
    /// <summary>
    /// One random offset per wave, drawn from the first spawned item's variance ranges and read by
    /// GetWaveVariance; a later wave's coroutine overwrites it.
    /// </summary>
    private Vector2 _waveVariance;

    private List<BGBaggage> _tinyLuggages = new List<BGBaggage>();
    private List<BGBaggage> _smallLuggages = new List<BGBaggage>();
    private List<BGBaggage> _mediumLuggages = new List<BGBaggage>();
    private List<BGBaggage> _largeLuggages = new List<BGBaggage>();
    private List<BGBaggage> _jumboLugagges = new List<BGBaggage>();

    public int LuggagesCatch { get; private set; }
    public int LuggagesDrop { get; private set; }

    private System.Random _random;

    private void Start()
    {
        //Lets check some prefab values
        this.CheckReferenceSet(_tinyPrefab);
        this.CheckReferenceSet(_smallPrefab);
        this.CheckReferenceSet(_mediumPrefab);
        this.CheckReferenceSet(_largePrefab);
        this.CheckReferenceSet(_jumboPrefab);

        // Fixed seed 19 makes GetRandomNumberForColor return the same sequence every run.
        _random = new System.Random(19);

        _waveVariance = Vector2.zero;

        TORBENIASingleton<BGGameManager>.Instance.OnGameModeChange += SetSpawnPosition;

        //Added new Delegates for Game start and Wave Start
        TORBENIASingleton<BGGameManager>.Instance.OnGameStarting += StartGame;
        TORBENIASingleton<BGGameManager>.Instance.OnWaveStart += LaunchWave;
    }

    public void CaughtBaggage()
    {
        _activeLuggages--;
        LuggagesCatch++;
    }

    public void DroppedBaggage()
    {
        _activeLuggages--;
        LuggagesDrop++;
    }

    public bool IsWaveFinished()
    {
        return _activeLuggages == 0;
    }

    public Vector2 GetWaveVariance()
    {
        return _waveVariance;
    }

    /// <summary>
    /// Next excludes its upper bound, so the default gives 0 to 254.
    /// </summary>
    public int GetRandomNumberForColor(int max = 255)
    {
        return _random.Next(0, max);
    }

    private void StartGame()
    {
        CreatePoolObjects();
    }

    private void LaunchWave(int waveCounter)
    {
        // waveCounter is used directly as an index into Waves.
        BGWave wave = TORBENIASingleton<BGWaveManager>.Instance.Waves[waveCounter];

        // Raised before any item appears, so IsWaveFinished is already false while the staggered
        // spawns are pending.
        _activeLuggages += wave.QuantityToSpawn;

        switch (wave.BaggageTypeInstance)
        {
            case BGBaggageType.Tiny:
                // The coroutine gets the index before it is advanced, so this wave uses items from
                // there on and the next Tiny wave starts just after them.
                StartCoroutine(SpawnWithDelay(wave.QuantityToSpawn, _tinyLuggages, _tinySpawnIndex));
                _tinySpawnIndex += wave.QuantityToSpawn;
                break;
            case BGBaggageType.Small:
                StartCoroutine(SpawnWithDelay(wave.QuantityToSpawn, _smallLuggages, _smallSpawnIndex));
                _smallSpawnIndex += wave.QuantityToSpawn;
                break;
            case BGBaggageType.Medium:
                StartCoroutine(SpawnWithDelay(wave.QuantityToSpawn, _mediumLuggages, _mediumSpawnIndex));
                _mediumSpawnIndex += wave.QuantityToSpawn;
                break;
            case BGBaggageType.Large:
                StartCoroutine(SpawnWithDelay(wave.QuantityToSpawn, _largeLuggages, _largeSpawnIndex));
                _largeSpawnIndex += wave.QuantityToSpawn;
                break;
            case BGBaggageType.Jumbo:
                StartCoroutine(SpawnWithDelay(wave.QuantityToSpawn, _jumboLugagges, _jumboSpawnIndex));
                _jumboSpawnIndex += wave.QuantityToSpawn;
                break;
            default:
                TORBENIADebug.LogError("We don't know how to handle baggage type: " + wave.BaggageTypeInstance);
                break;
        }

    }

    /// <summary>
    /// Tops a type's list up to maxOfType; a list already at or above it is left as is.
    /// </summary>
    private void CreateItemsIfRequired(BGBaggageType baggageType, int maxOfType)
    {
        switch (baggageType)
        {
            case BGBaggageType.Tiny:
                if (_tinyLuggages.Count < maxOfType)
                    CreateItems(_tinyLuggages, BGBaggageType.Tiny, _tinyPrefab, maxOfType - _tinyLuggages.Count);
                break;
            case BGBaggageType.Small:
                if (_smallLuggages.Count < maxOfType)
                    CreateItems(_smallLuggages, BGBaggageType.Small, _smallPrefab, maxOfType - _smallLuggages.Count);
                break;
            case BGBaggageType.Medium:
                if (_mediumLuggages.Count < maxOfType)
                    CreateItems(_mediumLuggages, BGBaggageType.Medium, _mediumPrefab, maxOfType - _mediumLuggages.Count);
                break;
            case BGBaggageType.Large:
                if (_largeLuggages.Count < maxOfType)
                    CreateItems(_largeLuggages, BGBaggageType.Large, _largePrefab, maxOfType - _largeLuggages.Count);
                break;
            case BGBaggageType.Jumbo:
                if (_jumboLugagges.Count < maxOfType)
                    CreateItems(_jumboLugagges, BGBaggageType.Jumbo, _jumboPrefab, maxOfType - _jumboLugagges.Count);
                break;
            default:
                TORBENIADebug.LogError("We don't know how to handle baggage type: " + baggageType);
                break;
        }
    }

    //These spawn in all of the different type of luggage
    private void CreatePoolObjects()
    {
        // Walks the integers 0 to count−1, matching waves by the enum's integer value and casting
        // i back to the type.
        for (int i = 0; i < Enum.GetValues(typeof(BGBaggageType)).Length; i++)
        {
            // Total of QuantityToSpawn over the waves of this type: Medium waves of 2 and 5 give a
            // pool of 7.
            int maximumOfTypeNeeded = 0;

            foreach (BGWave wave in TORBENIASingleton<BGWaveManager>.Instance.Waves)
            {
                if ((int)wave.BaggageTypeInstance == i)
                    maximumOfTypeNeeded += wave.QuantityToSpawn;
            }

            CreateItemsIfRequired((BGBaggageType)i, maximumOfTypeNeeded);
        }
    }

    //Create Items for the luggages
    private void CreateItems(List<BGBaggage> luggageList, BGBaggageType baggageType, BGBaggage baggagePrefab, int countToCreate)
    {
        for (int i = 0; i < countToCreate; i++)
        {
            // Each copy starts inactive, parented under the manager and named after its type, so
            // it waits hidden until SpawnWithDelay enables it.
            BGBaggage instantiatedPrefab = Instantiate(baggagePrefab);
            instantiatedPrefab.gameObject.SetActive(false);
            instantiatedPrefab.transform.SetParent(transform);
            instantiatedPrefab.transform.name = baggageType.ToString();
            instantiatedPrefab.SpawnDisplay();
            luggageList.Add(instantiatedPrefab);
        }
    }

    //Spawn with a delay
    private IEnumerator SpawnWithDelay(int quantityToSpawn, List<BGBaggage> luggageList, int spawnIndex)
    {
        // The variance range comes from the first item of this wave's slice.
        BGLuggageMovement lugMovement = luggageList[spawnIndex].LuggageMovement;
        _waveVariance = new Vector2
            (UnityEngine.Random.Range(lugMovement.VarianceX.x, lugMovement.VarianceX.y),
            UnityEngine.Random.Range(lugMovement.VarianceY.x, lugMovement.VarianceY.y));

        // Each item is placed at the manager's current hub position as it is enabled. The wait
        // also follows the last item.
        for (int i = spawnIndex; i < spawnIndex + quantityToSpawn; i++)
        {
            luggageList[i].transform.position = transform.position;
            luggageList[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(TimeBetweenLuggageSpawn);
        }
    }

    /// <summary>
    /// Modes other than these two leave the spawn position unchanged.
    /// </summary>
    private void SetSpawnPosition(BGGameMode mode)
    {
        switch (mode)
        {
            case BGGameMode.RightToLeft:
                transform.position = _rightToLeftHubPosition.position;
                break;
            case BGGameMode.LeftToRight:
                transform.position = _leftToRightHubPosition.position;
                break;
        }
    }
}
