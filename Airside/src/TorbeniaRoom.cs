/*
 * Builds and parses Photon room names that encode a shard, a scene and an optional owner player
 * id. GetFullRoomName writes the settings prefix followed by "shard_scene", adding "@id" for a
 * player's own room. Every Get...FromFullRoomName accessor reparses the whole name through
 * ParseFullRoomName and returns one piece of it. SceneIsPlayerRoomScene combines two of them to
 * test whether a room is a given player's copy of a scene.
 */
using System;

public class TorbeniaRoom
{
    public int TotalPlayerCount;
    public int MaxPlayersInRoom;

    public SceneConstants.Environment EnvironmentName;
    public SceneConstants.Scene RoomName;
    public SceneConstants.Shard ShardName;
    public string PlayerRoomPlayerID;

    public static string GetFullRoomName(SceneConstants.Shard shardName, SceneConstants.Scene roomName, string playerRoomPlayerID)
    {
        if (String.IsNullOrEmpty(playerRoomPlayerID))
            return string.Format("{0}{1}_{2}", GameSettings.SHARD_MANAGER_ROOM_PREFIX, shardName,roomName);

        return string.Format("{0}{1}_{2}@{3}", GameSettings.SHARD_MANAGER_ROOM_PREFIX, shardName, roomName, playerRoomPlayerID);
    }

    public static SceneConstants.Environment GetEnvironmentNameFromFullRoomName(string fullRoomName)
    {
        SceneConstants.Environment environment;
        SceneConstants.Shard shard;
        SceneConstants.Scene scene;
        string playerRoomPlayerID;

        ParseFullRoomName(fullRoomName, out environment, out shard, out scene, out playerRoomPlayerID);

        return environment;
    }

    public static SceneConstants.Shard GetShardNameFromFullRoomName(string fullRoomName)
    {
        SceneConstants.Environment environment;
        SceneConstants.Shard shard;
        SceneConstants.Scene scene;
        string playerRoomPlayerID;

        ParseFullRoomName(fullRoomName, out environment, out shard, out scene, out playerRoomPlayerID);

        return shard;
    }

    public static SceneConstants.Scene GetSceneFromFullRoomName(string fullRoomName)
    {
        SceneConstants.Environment environment;
        SceneConstants.Shard shard;
        SceneConstants.Scene scene;
        string playerRoomPlayerID;

        ParseFullRoomName(fullRoomName, out environment, out shard, out scene, out playerRoomPlayerID);

        return scene;
    }

    public static string GetPlayerRoomPlayerIdFromFullRoomName(string fullRoomName)
    {
        SceneConstants.Environment environment;
        SceneConstants.Shard shard;
        SceneConstants.Scene scene;
        string playerRoomPlayerID;

        ParseFullRoomName(fullRoomName, out environment, out shard, out scene, out playerRoomPlayerID);

        return playerRoomPlayerID;
    }

    /// <summary>
    /// False for an empty id, a different scene, or a room without an owner id; otherwise the ids
    /// are compared ignoring case.
    /// </summary>
    public static bool SceneIsPlayerRoomScene(string fullRoomName, SceneConstants.Scene scene, string playerRoomPlayerID)
    {
        if (string.IsNullOrEmpty(playerRoomPlayerID))
            return false;

        SceneConstants.Scene roomScene = GetSceneFromFullRoomName(fullRoomName);
        if (scene != roomScene)
            return false;

        string roomPlayerId = GetPlayerRoomPlayerIdFromFullRoomName(fullRoomName);
        if (string.IsNullOrEmpty(roomPlayerId))
            return false;

        return (string.Compare(playerRoomPlayerID, roomPlayerId, true) == 0);
    }

    /// <summary>
    /// Defaults apply to anything absent: environment Live, empty player id. A name with two '_'
    /// parts is read as shard then scene; any other count is read as environment, shard, scene.
    /// Enum.Parse ignores case and throws on an unknown name.
    /// </summary>
    private static void ParseFullRoomName(string fullRoomName, out SceneConstants.Environment environment, out SceneConstants.Shard shard, out SceneConstants.Scene scene, out string playerRoomPlayerID)
    {
        environment = SceneConstants.Environment.Live;
        shard = SceneConstants.Shard.None;
        scene = SceneConstants.Scene.None;
        playerRoomPlayerID = string.Empty;

        var split = fullRoomName.Split('_');
        int splitIdx = 0;
        if (split.Length == 2)
        {
            shard = (SceneConstants.Shard)Enum.Parse(typeof(SceneConstants.Shard), split[0], true);
            splitIdx = 1;
        }
        else
        {
            environment = (SceneConstants.Environment)Enum.Parse(typeof(SceneConstants.Environment), split[0], true);
            shard = (SceneConstants.Shard)Enum.Parse(typeof(SceneConstants.Shard), split[1], true);
            splitIdx = 2;
        }

        string sceneInfoString = split[splitIdx];

        // Text after '@' is the owner id; e.g. "R@p1" gives scene R and id "p1".
        if (!sceneInfoString.Contains("@"))
        {
            scene = (SceneConstants.Scene)Enum.Parse(typeof(SceneConstants.Scene), sceneInfoString, true);
        }
        else
        {
            var splitSceneString = sceneInfoString.Split('@');
            scene = (SceneConstants.Scene)Enum.Parse(typeof(SceneConstants.Scene), splitSceneString[0], true);
            playerRoomPlayerID = splitSceneString[1];
        }
    }
}
