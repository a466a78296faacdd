// Stand-in for Photon PUN classic (PhotonServer: the Photon server it connects to; not a Photon API): the rooms,
// in memory, in this process. The local client (PhotonNetwork) joins and leaves them; tests and the host can put
// other players into a room (as other clients joining), let them make networked objects and call RPCs, read the
// RPCs this client sent them, and reset everything between runs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class PhotonServer
{
    static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    static readonly List<RelayedRpc> sentToOthers = new List<RelayedRpc>();

    // Clears every room and sets the local client back to disconnected.
    public static void Reset()
    {
        rooms.Clear();
        sentToOthers.Clear();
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

    // That other client makes a networked object from a prefab in Resources (PhotonNetwork.Instantiate on its
    // side): this client, in the same room, gets its copy, whose views belong to that player. Null otherwise.
    public static GameObject InstantiateForRemotePlayer(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
    {
        return PhotonNetwork.InstantiateFor(owner, prefabName, position, rotation);
    }

    // That other client calls an RPC on a view: the server relays it, and it runs on this client (a call to All,
    // to Others, or to this player).
    public static void RpcFromRemotePlayer(PhotonPlayer sender, PhotonView view, string methodName, params object[] parameters)
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.room.Players.Contains(sender))
        {
            view.ExecuteRpc(methodName, parameters, sender);
        }
    }

    // The RPCs this client sent to the other players of its room, oldest first: what the server relays to them.
    public static IReadOnlyList<RelayedRpc> SentToOthers
    {
        get { return sentToOthers; }
    }

    internal static void Relay(PhotonView view, string methodName, object[] parameters, PhotonPlayer target)
    {
        sentToOthers.Add(new RelayedRpc(view.viewID, methodName, parameters, target));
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

// An RPC this client sent to other players: the view, the method, its arguments, and the one player it went to
// (null: every other player of the room).
public class RelayedRpc
{
    internal RelayedRpc(int viewID, string methodName, object[] parameters, PhotonPlayer target)
    {
        ViewID = viewID;
        MethodName = methodName;
        Parameters = parameters;
        Target = target;
    }

    public int ViewID { get; private set; }
    public string MethodName { get; private set; }
    public object[] Parameters { get; private set; }
    public PhotonPlayer Target { get; private set; }
}
