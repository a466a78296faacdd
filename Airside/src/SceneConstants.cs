using System;
using UnityEngine;

/// <summary>
/// The game's scenes, shards (servers) and environments. Room names are built as
/// "{prefix}{Shard}_{Scene}[@playerId]" and parsed back by name (TorbeniaRoom), so no member name
/// here may contain '_'. Scenes, shards and environments travel as ints between clients, so the
/// order of the members is part of the protocol.
/// </summary>
public static class SceneConstants
{
    /// <summary>
    /// Each member's name is the name of its Unity scene. The build order is the boot scene
    /// (index 0), then the scenes in this order from CharacterCreation on, so a member's value is
    /// its build index.
    /// </summary>
    public enum Scene
    {
        None = 0,
        CharacterCreation,
        Empty,
        Workshop,
        ControlRoom,
        Airfield,
        Warehouse,
        Store,
        Office,
        MyHangar,
        HangarStore,
        BGMinigame
    }

    /// <summary>
    /// Server names shown to the players ("server Alpha"). None (0) is never handed out, and the
    /// others run from 1 without gaps (ShardHelper hands out the first unused value).
    /// </summary>
    public enum Shard
    {
        None = 0,
        Alpha,
        Bravo,
        Charlie,
        Delta,
        Echo,
        Foxtrot,
        Golf,
        Hotel,
        India,
        Juliett,
        Kilo,
        Lima,
        Mike,
        November,
        Oscar,
        Papa,
        Quebec,
        Romeo,
        Sierra,
        Tango,
        Uniform,
        Victor,
        Whiskey,
        Xray,
        Yankee,
        Zulu
    }

    /// <summary>
    /// The environment rooms and friend statuses belong to; clients ignore rooms and friends of
    /// other environments.
    /// </summary>
    public enum Environment
    {
        Live = 0
    }

    /// <summary>
    /// The public rooms of a shard. Each reports its own fullness, and a shard's fullness is their
    /// average.
    /// </summary>
    public static readonly Scene[] RoomScenes =
    {
        Scene.Workshop,
        Scene.ControlRoom,
        Scene.Airfield,
        Scene.Warehouse,
        Scene.Store,
        Scene.Office
    };

    /// <summary>
    /// Build index of the last scene that is not a room: the boot scene and CharacterCreation.
    /// Loads at or below it are not room arrivals.
    /// </summary>
    public static readonly int DefaultScenesLastIndex = (int)Scene.CharacterCreation;

    private static readonly Vector2 DefaultPlayerOHDSize = new Vector2(160f, 24f);
    // The airfield is seen from farther away, so its name tags are larger.
    private static readonly Vector2 AirfieldPlayerOHDSize = new Vector2(240f, 36f);

    /// <summary>
    /// The Unity scene name of a scene.
    /// </summary>
    public static string GetSceneName(Scene scene)
    {
        return scene.ToString();
    }

    /// <summary>
    /// Parses a scene name. Only exact member names are accepted: other texts (for example the
    /// "Offline" and "InLobby" status terms) and numbers give false.
    /// </summary>
    public static bool TryGetScene(string sceneName, out Scene scene)
    {
        scene = Scene.None;
        if (string.IsNullOrEmpty(sceneName) || !Enum.IsDefined(typeof(Scene), sceneName))
        {
            return false;
        }

        scene = (Scene)Enum.Parse(typeof(Scene), sceneName);
        return true;
    }

    /// <summary>
    /// True for the scenes players stand in together with the HUD shown: the public rooms and the
    /// player hangar rooms. The boot, character creation, empty and minigame scenes are not rooms.
    /// </summary>
    public static bool IsRoomScene(Scene scene)
    {
        return Array.IndexOf(RoomScenes, scene) >= 0 || scene == Scene.MyHangar || scene == Scene.HangarStore;
    }

    public static bool IsRoomScene(string sceneName)
    {
        Scene scene;
        return TryGetScene(sceneName, out scene) && IsRoomScene(scene);
    }

    /// <summary>
    /// True for the temporary minigame instances, which friends cannot join.
    /// </summary>
    public static bool IsMinigameScene(Scene scene)
    {
        return scene == Scene.BGMinigame;
    }

    public static bool IsMinigameScene(string sceneName)
    {
        Scene scene;
        return TryGetScene(sceneName, out scene) && IsMinigameScene(scene);
    }

    /// <summary>
    /// Size of the name tag above the avatars in the scene; its height is also the font size.
    /// </summary>
    public static Vector2 PlayerOHDSizeForRoom(Scene scene)
    {
        return scene == Scene.Airfield ? AirfieldPlayerOHDSize : DefaultPlayerOHDSize;
    }
}
