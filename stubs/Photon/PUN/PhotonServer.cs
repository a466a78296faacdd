// Stand-in for Photon PUN classic (PhotonServer: the Photon server it connects to; not a Photon API): the rooms,
// in memory, in this process. The local client (PhotonNetwork) joins and leaves them; tests and the host can put
// other players into a room (as other clients joining) and reset everything between runs.
using System.Collections.Generic;
using System.Linq;

public static class PhotonServer
{
    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

    // Clears every room and sets the local client back to disconnected.
    public static void Reset()
    {
        rooms.Clear();
        PhotonNetwork.ResetClient();
    }

    // Another client joins the named room (made with the given options if it does not exist yet). Returns the
    // new player, or null when the room is full or closed.
    public static PhotonPlayer AddRemotePlayer(string roomName, string playerName, string userId, RoomOptions options = null)
    {
        var newPlayer = new PhotonPlayer(false, -1, playerName, userId);
        bool created;
        int errorCode;
        Room room = JoinOrCreate(roomName, options ?? new RoomOptions(), newPlayer, out created, out errorCode);
        if (room == null)
        {
            return null;
        }
        PhotonNetwork.OnRemotePlayerEntered(room, newPlayer);
        PhotonNetwork.OnRoomListChanged();
        return newPlayer;
    }

    // That other client leaves its room.
    public static void RemoveRemotePlayer(PhotonPlayer remotePlayer)
    {
        Room room = rooms.Values.FirstOrDefault(r => r.Players.Contains(remotePlayer));
        if (room == null)
        {
            return;
        }
        bool wasMaster = room.MasterClient == remotePlayer;
        Leave(room, remotePlayer);
        PhotonNetwork.OnRemotePlayerLeft(room, remotePlayer, wasMaster && room.Players.Count > 0);
        PhotonNetwork.OnRoomListChanged();
    }

    internal static int PlayersInRooms
    {
        get { return rooms.Values.Sum(r => r.Players.Count); }
    }

    // The lobby lists the visible rooms.
    internal static RoomInfo[] ListRooms()
    {
        return rooms.Values.Where(r => r.isVisible).Select(r => r.Snapshot()).ToArray();
    }

    // Puts the player into the room, making it first if there is none of that name. The player gets the next
    // actor number of the room. Null (and the error code) when the room is closed or full.
    internal static Room JoinOrCreate(string roomName, RoomOptions options, PhotonPlayer newPlayer, out bool created, out int errorCode)
    {
        Room room;
        created = !rooms.TryGetValue(roomName, out room);
        errorCode = 0;
        if (created)
        {
            room = new Room(roomName, options);
            rooms.Add(roomName, room);
        }
        else if (!room.isOpen)
        {
            errorCode = ErrorCode.GameClosed;
            return null;
        }
        else if (room.IsFull)
        {
            errorCode = ErrorCode.GameFull;
            return null;
        }

        room.LastActorNumber++;
        newPlayer.ID = room.LastActorNumber;
        room.Players.Add(newPlayer);
        return room;
    }

    // Takes the player out of the room; an empty room is closed down.
    internal static void Leave(Room room, PhotonPlayer leaving)
    {
        room.Players.Remove(leaving);
        if (room.Players.Count == 0)
        {
            rooms.Remove(room.name);
        }
    }
}
