// Stand-in for Photon PUN classic (PhotonNetwork): the one local client of the game. It talks to the in-memory
// server (PhotonServer): connect with the AuthValues, the lobby and its room list, JoinOrCreateRoom, LeaveRoom,
// the players of the room and its master client, networked Instantiate/Destroy. Each answer of the server
// arrives on a later frame (UnityRuntime.RunLater) and goes out as a PUN callback, a Unity message to every
// MonoBehaviour (UnityRuntime.Broadcast), as PUN does.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PhotonNetwork
{
    internal enum ClientState
    {
        Disconnected,
        Connecting,
        ConnectedToServer,   // the connection is up, authentication is under way
        ConnectedToMaster,
        JoinedLobby,
        Joining,
        Joined,
        Leaving,
        Disconnecting
    }

    static ClientState state = ClientState.Disconnected;
    // Raised on every connect and disconnect: an answer from an earlier connection is dropped.
    static int session;
    static Room currentRoom;
    static PhotonPlayer localPlayer = NewLocalPlayer();
    static RoomInfo[] roomList = new RoomInfo[0];
    static int lastViewNumber;
    // The networked objects of the room on this client (its own and its copies of the others'); they go when it
    // leaves the room, as in PUN.
    static readonly List<GameObject> instantiated = new List<GameObject>();

    public static bool autoJoinLobby = true;
    // Kept as set: the game loads its scenes itself (no PhotonNetwork.LoadLevel), so a room has no level to sync.
    public static bool automaticallySyncScene = false;
    public static AuthenticationValues AuthValues { get; set; }
    public static readonly ServerSettings PhotonServerSettings = new ServerSettings();

    public static bool connected
    {
        get
        {
            return state != ClientState.Disconnected && state != ClientState.Connecting && state != ClientState.Disconnecting;
        }
    }

    public static bool connecting
    {
        get { return state == ClientState.Connecting; }
    }

    public static bool insideLobby
    {
        get { return state == ClientState.JoinedLobby; }
    }

    public static TypedLobby lobby
    {
        get { return TypedLobby.Default; }
    }

    public static bool inRoom
    {
        get { return state == ClientState.Joined; }
    }

    public static Room room
    {
        get { return state == ClientState.Joined || state == ClientState.Leaving ? currentRoom : null; }
    }

    public static PhotonPlayer player
    {
        get { return localPlayer; }
    }

    public static PhotonPlayer masterClient
    {
        get { return currentRoom == null ? null : currentRoom.MasterClient; }
    }

    public static bool isMasterClient
    {
        get { return inRoom && currentRoom.MasterClient == localPlayer; }
    }

    // Every player the server knows of: those in rooms and this client when it is connected but in no room.
    public static int countOfPlayers
    {
        get { return PhotonServer.PlayersInRooms + (connected && !inRoom ? 1 : 0); }
    }

    // The round trip to the in-process server, in milliseconds.
    public static int GetPing()
    {
        return 0;
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (state != ClientState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + state);
            return false;
        }

        state = ClientState.Connecting;
        int connection = ++session;
        AuthenticationValues authValues = AuthValues;
        Later(connection, () =>
        {
            state = ClientState.ConnectedToServer;
            UnityRuntime.Broadcast("OnConnectedToPhoton");
            Later(connection, () => Authenticate(connection, authValues));
        });
        return true;
    }

    // Custom authentication hands the provider the user name and token the client sends; without them the
    // server turns the client away.
    static void Authenticate(int connection, AuthenticationValues authValues)
    {
        if (authValues != null && authValues.AuthType == CustomAuthenticationType.Custom &&
            (string.IsNullOrEmpty(authValues.GetParameter("username")) || string.IsNullOrEmpty(authValues.GetParameter("token"))))
        {
            state = ClientState.Disconnected;
            session++;
            UnityRuntime.Broadcast("OnCustomAuthenticationFailed", "Custom authentication needs the username and token parameters.");
            UnityRuntime.Broadcast("OnDisconnectedFromPhoton");
            return;
        }

        localPlayer.UserId = authValues != null && !string.IsNullOrEmpty(authValues.UserId) ? authValues.UserId : Guid.NewGuid().ToString();
        ArriveOnMaster(connection);
    }

    // On the master server: with autoJoinLobby the client goes on into the lobby, otherwise it says it is there.
    static void ArriveOnMaster(int connection)
    {
        state = ClientState.ConnectedToMaster;
        if (!autoJoinLobby)
        {
            UnityRuntime.Broadcast("OnConnectedToMaster");
            return;
        }

        Later(connection, () =>
        {
            state = ClientState.JoinedLobby;
            roomList = PhotonServer.ListRooms();
            UnityRuntime.Broadcast("OnJoinedLobby");
            UnityRuntime.Broadcast("OnReceivedRoomListUpdate");
        });
    }

    // The rooms of the lobby; read live while in the lobby, else the list as it was last seen there.
    public static RoomInfo[] GetRoomList()
    {
        if (insideLobby)
        {
            roomList = PhotonServer.ListRooms();
        }
        return roomList;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby)
        {
            Debug.LogError("JoinOrCreateRoom failed. Client is not on the master server or not yet ready to call operations. Current state: " + state);
            return false;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinOrCreateRoom failed. A roomname is required.");
            return false;
        }

        ClientState stateBefore = state;
        state = ClientState.Joining;
        RoomOptions options = roomOptions ?? new RoomOptions();
        Later(session, () =>
        {
            bool created;
            int errorCode;
            Room joined = PhotonServer.JoinOrCreate(roomName, options, localPlayer, out created, out errorCode);
            if (joined == null)
            {
                state = stateBefore;
                UnityRuntime.Broadcast("OnPhotonJoinRoomFailed", new object[] { new object[] { errorCode, errorCode == ErrorCode.GameFull ? "Game full" : "Game closed" } });
                return;
            }

            currentRoom = joined;
            lastViewNumber = 0;
            state = ClientState.Joined;
            if (created)
            {
                UnityRuntime.Broadcast("OnCreatedRoom");
            }
            UnityRuntime.Broadcast("OnJoinedRoom");
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (!inRoom)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() failed. Not in a room. Current state: " + state);
            return false;
        }

        state = ClientState.Leaving;
        int connection = session;
        Later(connection, () =>
        {
            LeaveCurrentRoom();
            UnityRuntime.Broadcast("OnLeftRoom");
            // Out of the room the client is back on the master server.
            Later(connection, () => ArriveOnMaster(connection));
        });
        return true;
    }

    public static void Disconnect()
    {
        if (state == ClientState.Disconnected || state == ClientState.Disconnecting)
        {
            return;
        }

        state = ClientState.Disconnecting;
        int connection = ++session;
        Later(connection, () =>
        {
            LeaveCurrentRoom();
            state = ClientState.Disconnected;
            roomList = new RoomInfo[0];
            UnityRuntime.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    // The server takes the player out of the room and this client drops what it made there.
    static void LeaveCurrentRoom()
    {
        if (currentRoom != null)
        {
            PhotonServer.Leave(currentRoom, localPlayer);
            currentRoom = null;
        }
        localPlayer.ID = -1;
        foreach (GameObject go in instantiated)
        {
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
            }
        }
        instantiated.Clear();
    }

    // Makes a networked object for the local player from a prefab in Resources. Its views get IDs of this
    // player, so they are the player's own.
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current state: " + state);
            return null;
        }
        return InstantiateFor(localPlayer, prefabName, position, rotation);
    }

    // This client's copy of a networked object that a player of the room made; its views get that player's IDs.
    internal static GameObject InstantiateFor(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
    {
        if (!inRoom || !currentRoom.Players.Contains(owner))
        {
            return null;
        }

        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }

        // The prefab's views carry the new IDs while the copy is made, so the copy's Awake already sees its
        // owner; a prefab without a view gets one on the copy.
        PhotonView[] prefabViews = prefab.GetComponentsInChildren<PhotonView>(true);
        int[] prefabIds = new int[prefabViews.Length];
        for (int i = 0; i < prefabViews.Length; i++)
        {
            prefabIds[i] = prefabViews[i].viewID;
            prefabViews[i].viewID = AllocateViewId(owner);
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        for (int i = 0; i < prefabViews.Length; i++)
        {
            prefabViews[i].viewID = prefabIds[i];
        }
        if (prefabViews.Length == 0)
        {
            go.AddComponent<PhotonView>().viewID = AllocateViewId(owner);
        }

        instantiated.Add(go);
        return go;
    }

    static int AllocateViewId(PhotonPlayer owner)
    {
        lastViewNumber++;
        return owner.ID * PhotonView.MAX_VIEW_IDS + lastViewNumber;
    }

    // Destroys a networked object; only its owner (or the master client, for scene objects) may.
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null)
        {
            return;
        }
        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view == null)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
            return;
        }
        if (!view.isMine)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view.viewID);
            return;
        }

        instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    // Runs an answer of the server on the next frame, unless the connection it belongs to is gone.
    static void Later(int connection, Action action)
    {
        UnityRuntime.RunLater(() =>
        {
            if (connection == session)
            {
                action();
            }
        });
    }

    static PhotonPlayer NewLocalPlayer()
    {
        return new PhotonPlayer(true, -1, string.Empty, null);
    }

    // Back to a fresh, disconnected client (PhotonServer.Reset calls it).
    internal static void ResetClient()
    {
        state = ClientState.Disconnected;
        session++;
        currentRoom = null;
        localPlayer = NewLocalPlayer();
        roomList = new RoomInfo[0];
        lastViewNumber = 0;
        instantiated.Clear();
        autoJoinLobby = true;
        automaticallySyncScene = false;
        AuthValues = null;
    }

    // The server tells the client in the room that a player came or went.
    internal static void OnRemotePlayerEntered(Room where, PhotonPlayer newPlayer)
    {
        if (where != currentRoom || !inRoom)
        {
            return;
        }
        Later(session, () => UnityRuntime.Broadcast("OnPhotonPlayerConnected", newPlayer));
    }

    internal static void OnRemotePlayerLeft(Room where, PhotonPlayer otherPlayer, bool masterChanged)
    {
        if (where != currentRoom || !inRoom)
        {
            return;
        }
        PhotonPlayer newMaster = where.MasterClient;
        Later(session, () =>
        {
            // The server removes what the leaving player made.
            foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
            {
                if (view.ownerId == otherPlayer.ID && view.transform.parent == null)
                {
                    UnityEngine.Object.Destroy(view.gameObject);
                }
            }
            UnityRuntime.Broadcast("OnPhotonPlayerDisconnected", otherPlayer);
            if (masterChanged)
            {
                UnityRuntime.Broadcast("OnMasterClientSwitched", newMaster);
            }
        });
    }

    internal static void OnRoomListChanged()
    {
        if (insideLobby)
        {
            Later(session, () => UnityRuntime.Broadcast("OnReceivedRoomListUpdate"));
        }
    }
}
