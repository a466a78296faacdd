/*
 * Spawns a Resources prefab as a child of this object on every client. SpawnResourceObject sends
 * an RPC to the other clients, then runs the same logic locally. Each spawned object is recorded
 * under its CollisionType, so CanSpawnResource can refuse a new spawn while an object of the same
 * type still exists. Only on the local player's spawner is SaveAllBuffs hooked to room
 * transitions, so live emote and consumable items save their state.
 */
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;

public class NetworkSpawner : MonoBehaviour
{
    public enum CollisionType
    {
        IgnoreCollision = 0,
        HairCollision = 1,
        SkinCollision = 2,
        ScaleCollision = 3,
        ShaderCollision = 4,
        SpeedCollision = 5,
        AOCCollision = 6
    }

    private Dictionary<CollisionType, List<GameObject>> _spawnedObjects = new Dictionary<CollisionType, List<GameObject>>();

    private void Start()
    {
        // The comparison with the singleton limits the subscription to the local player's spawner;
        // OnDestroy applies the same test, so subscribe and unsubscribe stay paired.
        if (this == PlayerAPI.Instance.NetworkSpawner)
        {
            ShardManager.OnStartingRoomTransition += SaveAllBuffs;
        }
    }

    private void OnDestroy()
    {
        if (this == PlayerAPI.Instance.NetworkSpawner)
        {
            ShardManager.OnStartingRoomTransition -= SaveAllBuffs;
        }
    }

    private const string SPAWN_RPC_CALL = "SpawnResourceObjectLogic";

    public GameObject SpawnResourceObject(string resourcePath, CollisionType collision = CollisionType.IgnoreCollision)
    {
        // The RPC is matched by method name against the PunRPC method below, and the enum travels
        // as an int.
        PlayerAPI.Instance.PhotonViewInstance.RPC(SPAWN_RPC_CALL, PhotonTargets.Others, resourcePath, (int)collision);
        return SpawnResourceObjectLogic(resourcePath, (int)collision);
    }

    public bool CanSpawnResource(CollisionType collisionType)
    {
        // IgnoreCollision is always allowed, even while tracked objects exist.
        if (collisionType == CollisionType.IgnoreCollision)
        {
            return true;
        }

        if (_spawnedObjects.ContainsKey(collisionType))
        {
            // Drops the spawned objects that are gone (a destroyed object compares equal to null).
            _spawnedObjects[collisionType].RemoveAll(p => p == null);

            if (_spawnedObjects[collisionType].Count > 0)
            {
                // Each blocking object's name is logged before the spawn is refused.
                _spawnedObjects[collisionType].ForEach((p) => TORBENIADebug.LogFormat("[NetSpawner:c] {0}", p.name));
                return false;
            }
        }

        return true;
    }

    public void SaveAllBuffs()
    {
        foreach (KeyValuePair<CollisionType, List<GameObject>> kvp in _spawnedObjects)
        {
            List<GameObject> gameObjects = kvp.Value;
            for (int i = 0; i < gameObjects.Count; ++i)
            {
                if (gameObjects[i] == null)
                {
                    continue;
                }
                // An object with an EmoteItem is saved only as an emote; ConsumableItem is checked
                // only when there is no EmoteItem.
                EmoteItem emoteItem = gameObjects[i].GetComponent<EmoteItem>();
                if (emoteItem != null)
                {
                    emoteItem.SaveBuffState();
                }
                else
                {
                    ConsumableItem consumableItem = gameObjects[i].GetComponent<ConsumableItem>();
                    if (consumableItem != null)
                    {
                        consumableItem.SaveBuffState();
                    }
                }
            }
        }
    }

    [PunRPC]
    private GameObject SpawnResourceObjectLogic(string resourcePath, int collision)
    {
        GameObject spawnedObj = Resources.Load<GameObject>(resourcePath);

        GameObject newObj = Instantiate(spawnedObj);
        // Parenting and zeroing the local pose make the object follow this transform.
        newObj.transform.SetParent(transform);
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localRotation = Quaternion.identity;

        CollisionType collisionType = (CollisionType)collision;
        if (_spawnedObjects.ContainsKey(collisionType))
        {
            _spawnedObjects[collisionType].Add(newObj);
        }
        else
        {
            // The first object of a type creates that type's list.
            _spawnedObjects.Add(collisionType, new List<GameObject>() { newObj });
        }

        return newObj;
    }
}
