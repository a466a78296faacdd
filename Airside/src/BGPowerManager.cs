///<summary>
///This Class runs the powerup system 
///</summary>

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class BGPowerManager : TORBENIASingleton<BGPowerManager>
{
    /// <summary>
    /// Serialized stuff active only at game time and is just references to object
    /// </summary>
    [SerializeField]
    private GameObject _power;

    //Coroutine
    public Coroutine SpawningCoroutine;

    //Time
    private float _time;

    //Spawns at certain intervals
    int _SpawnTimeIndex;

    //Public
    /// <summary>
    /// Spawn time per powerup, not the spawning of the power ups is the number that keeps increasing
    /// </summary>
    public int[] PowerSpawnTime = new int[10];

    //Amount of power ups we have
    private int _pooledAmount = 1;

    //Where they are stored post pool instantiation
    List<GameObject> powers;

    //Powerups caught
    public int PowerCatch { get; private set; }

    //repsonds to starting of the game
    private void Start()
    {
        TORBENIASingleton<BGGameManager>.Instance.OnGameStarting += StartGame;
    }

    /// <summary>
    /// The pool is built at game start, so the map borders read here are the ones in effect for
    /// this game.
    /// </summary>
    private void StartGame()
    {
        //Create the list of powers and add them to it
        powers = new List<GameObject>();

        for (int i = 0; i < _pooledAmount; i++)
        {
            GameObject obj = Instantiate(_power);
            // MapBorders.x and MapBorders.y are used as the two ends of the random horizontal
            // spawn range.
            obj.transform.position = new Vector3(Random.Range(TORBENIASingleton<BGGameManager>.Instance.MapBorders.x, TORBENIASingleton<BGGameManager>.Instance.MapBorders.y), 10, transform.position.z);
            obj.SetActive(false);
            powers.Add(obj);
        }

        SpawningCoroutine = StartCoroutine(StartSpawningPowerups());
    }

    //start spawning power ups
    private IEnumerator StartSpawningPowerups()
    {
        while (!TORBENIASingleton<BGGameManager>.Instance.IsGameOver)
        {
            //Find an unspawned on for the list and send it randomly down into the game
            for (int i = 0; i < powers.Count; i++)
            {
                if (!powers[i].activeInHierarchy)
                {
                    powers[i].transform.position = new Vector3(Random.Range(TORBENIASingleton<BGGameManager>.Instance.MapBorders.x, TORBENIASingleton<BGGameManager>.Instance.MapBorders.y), 10, transform.position.z);
                    powers[i].SetActive(true);

                    //Play Sound at proper position
                    MasterAudio.PlaySound3DAndForget
                        (SoundNames.AA_BaggageGame_PoweUpAlert_MONO.ToString(), transform);
                    break;
                }
            }
            // The index moves forward before the wait, so PowerSpawnTime[0] is never used as a
            // delay. Once the index reaches the end, the last entry repeats.
            _SpawnTimeIndex++;
            if (_SpawnTimeIndex >= PowerSpawnTime.Length)
            {
                _SpawnTimeIndex = PowerSpawnTime.Length - 1;
            }

            //Wait for respawn
            yield return new WaitForSeconds(PowerSpawnTime[_SpawnTimeIndex]);
        }
    }

    public void CatchPowerup(BGVehicleControlable vehicle)
    {
        PowerCatch++;
        vehicle.StartPowerup();
    }
}
