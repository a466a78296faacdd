using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.SceneManagement;

/// <summary>
/// Picks where the local player's avatar appears, preferring spawn areas whose entry list holds the
/// scene the player came from, else a jittered default point.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    // ----------------------------------------------
    // Serialized Variables
    // ----------------------------------------------
    public Vector3 DefaultSpawnPointInRoom;

    // ----------------------------------------------
    // Instance Variables
    // ----------------------------------------------
    private static SpawnManager _instance;

    /// <summary>
    /// Guards against spawning more than once per manager; it is never reset, so a new scene needs
    /// a new SpawnManager.
    /// </summary>
    private bool _hasSpawned;

    private SpawnArea[] SpawnAreasInRoom { get; set; }
    private DroneSpawnArea DroneSpawnAreaInRoom { get; set; }

    // ----------------------------------------------
    // Instance Properties
    // ----------------------------------------------
    public static SpawnManager Instance { get { return _instance; } }

    public Vector3 Variance = Vector3.one;

    // ----------------------------------------------
    // Functions
    // ----------------------------------------------
    void Awake()
    {
        // A newer manager replaces an older one: the old instance's whole GameObject is destroyed,
        // so anything else on that object goes with it.
        if (_instance != null)
        {
            Destroy(_instance.gameObject);
            TORBENIADebug.LogWarning("There should be 1 instance of SpawnManager ONLY.");
        }

        _instance = this;

        // Cache the available spawn areas in this scene
        SpawnAreasInRoom = FindObjectsOfType<SpawnArea>();

        // Gives each SpawnArea a back-reference to this manager; areas loaded after Awake are not
        // found or linked.
        foreach (SpawnArea spawnArea in SpawnAreasInRoom)
            spawnArea.SpawnManagerInstance = this;

        // Cache the available spawn area for drones (if any)
        DroneSpawnAreaInRoom = FindObjectOfType<DroneSpawnArea>();

    }

    /// <summary>
    /// Spawning waits until Photon reports being in a room and no local PlayerAPI exists yet, so an
    /// avatar already carried over is not duplicated.
    /// </summary>
    void Update()
    {
        // Routine to spawn the player when they enter the/a scene
        if (PhotonNetwork.inRoom && !_hasSpawned && PlayerAPI.Instance == null)
        {
            TORBENIADebug.LogFormat("SpawnManager.Update() - Spawning player in {0} now...",
                SceneManager.GetActiveScene().name);

            SpawnPlayerInRoom();
            // Set after the call, so if spawning throws, the next frame tries again.
            _hasSpawned = true;
        }
    }

    /// <summary>
    /// Spawns the player in room, at a random location among the cached SpawnArea(s)
    /// </summary>
    public void SpawnPlayerInRoom()
    {
        // Obtain a spawn point
        Vector3 spawnPoint = GetSpawnPoint();

        // Spawn the 'Avatar' prefab in this spawn point
        PhotonNetwork.Instantiate("Avatar", spawnPoint, Quaternion.identity, 0);
    }

    private Vector3 GetSpawnPoint()
    {
        // Without a known origin scene no entry list can match, so the default point is used.
        if (ShardManager.Instance.PreviousScene == SceneConstants.Scene.None)
        {
            TORBENIADebug.LogWarning("SpawnManager.SpawnPlayerInRoom. - Origin point not defined.");
            return GetDefaultSpawnPoint();
        }

        if (SpawnAreasInRoom == null || SpawnAreasInRoom.Length == 0 )
        {
            TORBENIADebug.LogError("SpawnManager.SpawnPlayerInRoom error. - No spawn points found");
            return GetDefaultSpawnPoint();
        }

        // Build a list of spawn points the player can be spawned at
        System.Collections.Generic.List<SpawnArea> eligibleSpawnAreas = new System.Collections.Generic.List<SpawnArea>();

        for (int i = 0; i < SpawnAreasInRoom.Length; i++)
        {
            SpawnArea eligibleSpawnArea = SpawnAreasInRoom[i];

            // An area that lists the same previous scene twice is added twice and so gets double
            // weight in the random pick.
            foreach (SceneConstants.Scene entryLobby in eligibleSpawnArea.EntryLobbyList)
            {
                // Check if the eligible spawn area contains this lobby entry
                if (ShardManager.Instance.PreviousScene == entryLobby)
                {
                    // Add it to the spawning list
                    eligibleSpawnAreas.Add(eligibleSpawnArea);
                }
            }
        }

        // Also reached when areas exist but none list the previous scene.
        if (eligibleSpawnAreas.Count == 0)
        {
            TORBENIADebug.LogWarning(string.Format("SpawnManager.SpawnPlayerInRoom - " +
                "No Eligible spawn areas found in destination: {0} when coming from: {1}.",
                ShardManager.Instance.DestinationScene, ShardManager.Instance.PreviousScene));
            return GetDefaultSpawnPoint();
        }

        // Spawn the player in a random eligible location
        int random = UnityEngine.Random.Range(0, eligibleSpawnAreas.Count);

        // Range with int bounds excludes the maximum, so the index stays within 0..Count-1.
        return eligibleSpawnAreas[random].GetRandomPosition();
    }

    /// <summary>
    /// Jitters only x and z, so the avatar keeps the authored height; with Variance (1,1,1) and
    /// default (5,0,5), x and z land in 4..6.
    /// </summary>
    private Vector3 GetDefaultSpawnPoint()
    {
        Vector3 spawnPoint = 
            new Vector3(DefaultSpawnPointInRoom.x, DefaultSpawnPointInRoom.y, DefaultSpawnPointInRoom.z);

        spawnPoint.x += UnityEngine.Random.Range(-Variance.x, Variance.x);
        spawnPoint.z += UnityEngine.Random.Range(-Variance.z, Variance.z);

        return spawnPoint;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(DefaultSpawnPointInRoom, 0.25f);

        Gizmos.color = Color.blue;
        // The cube is twice Variance in size, so it outlines the full ±Variance jitter range
        // around the default point.
        Gizmos.DrawCube(DefaultSpawnPointInRoom, Variance * 2);
    }
}
