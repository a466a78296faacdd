/*
 * Keeps a list of pending buffs, each a resource path, wait timer and collision type, and carries
 * it across a disconnect. When the shard manager reports a Photon disconnect, Save writes the list
 * to PlayerPrefs as a JSON array. Init calls Load, which reads that array back once and deletes
 * the key. SpawnBuffs then spawns every pending buff through the player's network spawner, copies
 * its wait timer into the spawned object's PlayMaker FSM and empties the list, so Init must run
 * before SpawnBuffs for saved buffs to come back. Start and end notifications are only passed on
 * to subscribers.
 */
using TORBENIA.GeneralExtensions;
using HutongGames.PlayMaker;
using PlayFab.Json;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BuffManager : TORBENIASingleton<BuffManager>
{
    /// <summary>
    /// Plain record of one pending buff. ToJson and FromJson share the three property-name
    /// constants below, so renaming one stops data already saved under the old name from loading
    /// into that field.
    /// </summary>
    [Serializable]
    public class BuffInfo
    {
        private const string RESOURCE_PATH = "ResourcePath";
        private const string WAIT_TIMER = "WaitTimer";
        private const string COLLISION_TYPE = "CollisionType";

        public string ResourcePath;
        public float WaitTimer;
        public NetworkSpawner.CollisionType CollisionType;

        public void ToJson(JsonWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(RESOURCE_PATH);
            writer.WriteValue(ResourcePath);

            writer.WritePropertyName(WAIT_TIMER);
            writer.WriteValue(WaitTimer);

            writer.WritePropertyName(COLLISION_TYPE);
            // The enum is stored as its integer value and FromJson casts it back, so reordering
            // NetworkSpawner.CollisionType changes what existing saves mean.
            writer.WriteValue((int)CollisionType);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Consumes one JSON token per call and fills the matching field, so Load calls it
        /// repeatedly. For {"ResourcePath":"X","WaitTimer":2} the calls land on StartObject, the
        /// ResourcePath name, the WaitTimer name and EndObject, and the reader is then left on the
        /// next object or the array end.
        /// </summary>
        public void FromJson(JsonReader reader)
        {
            // Steps past the closing brace so the caller's loop sees the next item or the array
            // end.
            if (reader.TokenType == JsonToken.EndObject)
            {
                reader.Read();
                return;
            }

            if (reader.TokenType == JsonToken.StartObject)
            {
                // Go to start of property
                reader.Read();
            }
            else if (reader.TokenType == JsonToken.PropertyName)
            {
                string curProperty = reader.Value as string;
                reader.Read(); // Advance to property value

                // Unrecognised property names match no case; their single value token is skipped
                // by the Read below.
                switch (curProperty)
                {
                    case RESOURCE_PATH:
                        ResourcePath = reader.Value as string;
                        break;

                    case WAIT_TIMER:
                        // The reader gives the numbers ToJson wrote as numbers (double, long).
                        WaitTimer = Convert.ToSingle(reader.Value);
                        break;

                    case COLLISION_TYPE:
                        CollisionType = (NetworkSpawner.CollisionType)Convert.ToInt32(reader.Value);
                        break;
                }
                // Moves to the next property name or the closing brace, ready for the next call.
                reader.Read();
            }
        }
    }
    // ----------------------------------------------
    // Constants
    // ----------------------------------------------
    public const string TINY_FOOTSTEPS_CONSUMABLE = "Consumable_Small";
    public const string GIANT_FOOTESTEPS_CONSUMABLE = "Consumable_Large";
    public const string ZOMBIE_FOOTSTEPS_CONSUMABLE = "Consumable_Zombie";
    
    private const string PLAYERPREFS_SAVE_PATH = "Buffs";

    //----------------------------------------------
    // Instance Variable
    //----------------------------------------------
    private List<BuffInfo> _buffsRunning = new List<BuffInfo>();

    // ----------------------------------------------
    // Events
    // ----------------------------------------------
    public event Action<string> OnStartBuff;
    public event Action<string> OnEndBuff;


    // ----------------------------------------------
    // Functions
    // ----------------------------------------------
    void Start()
    {
        // Save is tied to the disconnect event, so pending buffs are written only then; OnDestroy
        // removes the handler so a destroyed manager is not called later.
        ShardManager.Instance.OnDisconnectedFromPhotonServer += Save;
    }

    private void OnDestroy()
    {
        ShardManager.Instance.OnDisconnectedFromPhotonServer -= Save;
    }

    public void Init()
    {
        Load();
    }

    public void AddBuff(BuffInfo info)
    {
        // Buffs live only in memory until a disconnect saves them or SpawnBuffs consumes them;
        // adding the same buff twice keeps both entries.
        _buffsRunning.Add(info);

        TORBENIADebug.LogFormat("[BM:o] Added Buff : {0}", _buffsRunning.Count);
    }

    public void SpawnBuffs()
    {
        TORBENIADebug.LogFormat("[BM:o] Spawning Buffs : {0}", _buffsRunning.Count);
        for (int i = 0; i < _buffsRunning.Count; i++)
        {
            // Each pending buff becomes a new network object. Its timer is applied only when the
            // object has an EmoteItem, or failing that a ConsumableItem, whose FSM defines a
            // WAITTIME float.
            GameObject buffObject = PlayerAPI.Instance.NetworkSpawner.SpawnResourceObject(_buffsRunning[i].ResourcePath, _buffsRunning[i].CollisionType);
            EmoteItem emote = buffObject.GetComponent<EmoteItem>();
            if(emote != null)
            {
                FsmFloat waitTimeVariable = emote.FSM.Fsm.GetFsmFloat("WAITTIME");
                if (waitTimeVariable != null)
                {
                    emote.FSM.Fsm.GetFsmFloat("WAITTIME").Value = _buffsRunning[i].WaitTimer;
                }
                
                TORBENIADebug.LogFormat("[BM:o] Wait Timer : {0}", _buffsRunning[i].WaitTimer);
            }
            else
            {
                ConsumableItem consumable = buffObject.GetComponent<ConsumableItem>();
                if (consumable != null)
                {
                    FsmFloat waitTimeVariable = consumable.FSM.Fsm.GetFsmFloat("WAITTIME");
                    if (waitTimeVariable != null)
                    {
                        consumable.FSM.Fsm.GetFsmFloat("WAITTIME").Value = _buffsRunning[i].WaitTimer;
                    }
                }
            }
        }

        // Clear to avoid duplication
        _buffsRunning.Clear();
    }

    /// <summary>
    /// Raises OnEndBuff with the item id; nothing happens when no one has subscribed.
    /// NotifyStartBuff does the same for OnStartBuff.
    /// </summary>
    public void NotifyEndBuff(string itemId)
    {
        if (OnEndBuff != null)
        {
            OnEndBuff(itemId);
        }
    }

    public void NotifyStartBuff(string itemId)
    {
        if (OnStartBuff != null)
        {
            OnStartBuff(itemId);
        }
    }

    /// <summary>
    /// Serialises the whole pending list as an indented JSON array and overwrites the PlayerPrefs
    /// entry. The list is saved even when empty, so after SpawnBuffs has cleared it an empty array
    /// replaces the earlier save.
    /// </summary>
    private void Save()
    {
        TORBENIADebug.LogFormat("[BM:o] Saving Buffs : {0}", _buffsRunning.Count);
        var sb = new StringBuilder();
        var textWriter = new System.IO.StringWriter(sb);
        using (JsonWriter writer = new JsonTextWriter(textWriter))
        {
            writer.Formatting = PlayFab.Json.Formatting.Indented;
            writer.WriteStartArray();
            for (int i = 0; i < _buffsRunning.Count; i++)
            {
                _buffsRunning[i].ToJson(writer);
            }
            writer.WriteEndArray();
        }

        TORBENIADebug.LogFormat("[BM:o] {0} ", sb.ToString());
        PlayerPrefs.SetString(PLAYERPREFS_SAVE_PATH, sb.ToString());
    }

    private void Load()
    {
        TORBENIADebug.Log("[BM:o] Loading Buffs");
        if (PlayerPrefs.HasKey(PLAYERPREFS_SAVE_PATH))
        {
            string savedBuffs = PlayerPrefs.GetString(PLAYERPREFS_SAVE_PATH);
            // The key is deleted before parsing, so saved buffs are restored at most once, even if
            // parsing ends early.
            PlayerPrefs.DeleteKey(PLAYERPREFS_SAVE_PATH);

            var textReader = new System.IO.StringReader(savedBuffs);
            using (JsonReader reader = new JsonTextReader(textReader))
            {
                // Stops at the first token that is not an object or an array start, such as the
                // array end.
                bool done = !reader.Read();
                // For [{A},{B}] the loop steps over the opening bracket, builds A, builds B, then
                // stops at the closing bracket. An empty string gives no token; the body still
                // runs once and ends there.
                do
                {
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        BuffInfo info = new BuffInfo();
                        // FromJson reads one token a call, so it is called until the object is read.
                        do { info.FromJson(reader); } while (reader.TokenType != JsonToken.StartObject && reader.TokenType != JsonToken.EndArray);
                        // Added even if some properties were absent; absent fields keep their
                        // default values.
                        _buffsRunning.Add(info);
                    }
                    else if (reader.TokenType == JsonToken.StartArray)
                    {
                        // Skip this one and move to the next array item
                        reader.Read();
                    }
                    else
                    {
                        done = true;
                    }

                } while (!done);
            }
        }
        
        TORBENIADebug.LogFormat("[BM:o] Loaded Buffs : {0}", _buffsRunning.Count);
    }
}
