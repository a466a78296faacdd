using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fixed values shared by the game's classes.
/// </summary>
public static class GameConstants
{
    /// <summary>
    /// How far this client has come on the way into the world, in the order it gets there.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected = 0,
        LoggedIn,
        ConnectedToPlayFab,
        ConnectedToPhoton,
        ConnectedToRoom,
        ConnectedToChannels
    }

    /// <summary>
    /// The fixed PUN view IDs of the planes, so that every client addresses the same plane. They
    /// stay clear of the view IDs the NPCs and vehicles set in code (490-505) and of the chairs'.
    /// </summary>
    public enum PlanePhotonId
    {
        Plane01 = 480,
        Plane02 = 481,
        Plane03 = 482,
        Plane04 = 483,
        Plane05 = 484
    }

    /// <summary>
    /// The fixed PUN view IDs of the chairs in the rooms, one per chair.
    /// </summary>
    public enum ChairPhotonId
    {
        Chair01 = 600,
        Chair02 = 601,
        Chair03 = 602,
        Chair04 = 603,
        Chair05 = 604,
        Chair06 = 605,
        Chair07 = 606,
        Chair08 = 607,
        Chair09 = 608,
        Chair10 = 609,
        Chair11 = 610,
        Chair12 = 611
    }

    // Colours of a badge that is on (for example a friend's membership) or off.
    public static readonly Color ACTIVE_COLOR = Color.white;
    public static readonly Color INACTIVE_COLOR = new Color(1f, 1f, 1f, 0.25f);

    /// <summary>
    /// The customisation items a boy avatar wears in each slot the player has not set.
    /// </summary>
    public static readonly IDictionary<InventoryHelpers.InventoryItemClass, string> DefaultBoyItems = new Dictionary<InventoryHelpers.InventoryItemClass, string>
    {
        { InventoryHelpers.InventoryItemClass.Crown, "Avatar_Crown_1" },
        { InventoryHelpers.InventoryItemClass.Face, "Avatar_Face_1" },
        { InventoryHelpers.InventoryItemClass.Torso, "Avatar_Torso_1" },
        { InventoryHelpers.InventoryItemClass.Legs, "Avatar_Legs_1" },
        { InventoryHelpers.InventoryItemClass.Feet, "Avatar_Feet_1" }
    };

    /// <summary>
    /// The customisation items a girl avatar wears in each slot the player has not set.
    /// </summary>
    public static readonly IDictionary<InventoryHelpers.InventoryItemClass, string> DefaultGirlItems = new Dictionary<InventoryHelpers.InventoryItemClass, string>
    {
        { InventoryHelpers.InventoryItemClass.Crown, "Avatar_Crown_2" },
        { InventoryHelpers.InventoryItemClass.Face, "Avatar_Face_2" },
        { InventoryHelpers.InventoryItemClass.Torso, "Avatar_Torso_2" },
        { InventoryHelpers.InventoryItemClass.Legs, "Avatar_Legs_2" },
        { InventoryHelpers.InventoryItemClass.Feet, "Avatar_Feet_2" }
    };
}
