// Stand-in for Photon PUN classic (RoomInfo, Room, RoomOptions, TypedLobby, ErrorCode): the rooms that the
// in-memory server (PhotonServer) holds, the options a room is made with, and the lobby they are listed in.
using System.Collections.Generic;

// A room as the lobby lists it: a copy of its state when the list was read.
public class RoomInfo
{
    internal RoomInfo(string name, int maxPlayers, bool isOpen, bool isVisible, int playerCount)
    {
        this.name = name;
        this.maxPlayers = maxPlayers;
        this.isOpen = isOpen;
        this.isVisible = isVisible;
        this.playerCount = playerCount;
    }

    public string name { get; private set; }
    public virtual int playerCount { get; private set; }
    public int maxPlayers { get; internal set; }
    public bool isOpen { get; internal set; }
    public bool isVisible { get; internal set; }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", name, isVisible ? "visible" : "hidden", isOpen ? "open" : "closed", playerCount, maxPlayers);
    }
}

// A room on the server, with the players in it. PhotonNetwork.room is the one the local client is in.
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal int LastActorNumber;

    internal Room(string name, RoomOptions options)
        : base(name, options.maxPlayers, options.isOpen, options.isVisible, 0)
    {
    }

    public override int playerCount { get { return Players.Count; } }

    // The master client is the player who has been in the room longest (the lowest actor number).
    internal PhotonPlayer MasterClient
    {
        get
        {
            PhotonPlayer master = null;
            foreach (PhotonPlayer player in Players)
            {
                if (master == null || player.ID < master.ID)
                {
                    master = player;
                }
            }
            return master;
        }
    }

    internal bool IsFull { get { return maxPlayers > 0 && Players.Count >= maxPlayers; } }

    internal RoomInfo Snapshot()
    {
        return new RoomInfo(name, maxPlayers, isOpen, isVisible, Players.Count);
    }
}

public class RoomOptions
{
    public bool isOpen = true;
    public bool isVisible = true;
    // 0: no limit.
    public byte maxPlayers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();

    public string Name = string.Empty;

    public override string ToString()
    {
        return string.Format("lobby '{0}'", Name);
    }
}

// The return codes the server answers a failed operation with.
public class ErrorCode
{
    public const int GameFull = 32765;
    public const int GameClosed = 32764;
}
