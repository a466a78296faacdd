using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// The view ID is forced from PhotonId in Awake, so every client gets the same ID for this chair
/// and RPCs reach the same object on each peer. Two chairs sharing a PhotonId would clash.
/// </summary>
[RequireComponent(typeof(PhotonView))]
[RequireComponent(typeof(PlayMakerFSM))]
public class ChairHandler : Photon.PunBehaviour
{
    const string REQUEST_RPC = "LockState";
    const string RELEASE_RPC = "UnlockState";
    const string SERIALIZE_RPC = "SerializeState";
    const string FSM_START_CALL = "StartNow";

    public GameConstants.ChairPhotonId PhotonId;

    private PlayMakerFSM _fsm;
    private int _playerUsingChair;

    private event Action<bool> OnGetChairState;

    private Coroutine _gettingStateCoroutineReference;

    void Awake()
    {
        // This runs before Photon registers the view, so every client uses the same fixed ID for
        // this chair.
        photonView.viewID = (int)PhotonId;
        _fsm = GetComponent<PlayMakerFSM>();
    }

    void Start()
    {
        // Register to connection state notification to know when we're actually ready to request the data
        ApplicationManager.Instance.OnConnectionStateChanged += OnConnectionStateChanged;
    }

    void OnDestroy()
    {
        ApplicationManager.Instance.OnConnectionStateChanged -= OnConnectionStateChanged;
    }

    /// <summary>
    /// Photon call back, called when the player joins
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // As the master share the data to anyone joining
        if (PhotonNetwork.isMasterClient)
            photonView.RPC(SERIALIZE_RPC, newPlayer, _playerUsingChair);
    }

    #region Data State management
    private void OnConnectionStateChanged(GameConstants.ConnectionState connectionState)
    {
        // The null check keeps repeated ConnectedToChannels notifications from starting a second
        // GetState coroutine.
        if (connectionState == GameConstants.ConnectionState.ConnectedToChannels && _gettingStateCoroutineReference == null)
            _gettingStateCoroutineReference = StartCoroutine(GetState());
    }

    /// <summary>
    /// Gets this objects state after waiting for the client to be in a room.
    /// </summary>
    /// <returns>An IEnumerator for the method.</returns>
    private IEnumerator GetState()
    {
        // This polls every 0.25 seconds until both the Photon room and the CommManager connection
        // are up. Only then is isMasterClient meaningful.
        while (!PhotonNetwork.inRoom || !CommManager.Instance.IsConnected)
        {
            yield return new WaitForSeconds(0.25f);
        }
        // Send startup data
        if (PhotonNetwork.isMasterClient)
            // No one is using the chair at the beginning
            _playerUsingChair = -1;
    }

    /// <summary>
    /// Photon call back, called when a player left
    /// </summary>
    /// <param name="otherPlayer">The player leaving</param>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        // Only the master owns the lock. If the seated player leaves, it frees the chair and
        // pushes -1 so nobody stays locked out.
        if (PhotonNetwork.isMasterClient && otherPlayer.ID == _playerUsingChair)
        {
            _playerUsingChair = -1;
            photonView.RPC(SERIALIZE_RPC, PhotonTargets.Others, _playerUsingChair);
        }
    }
    #endregion

    /// <summary>
    /// Called from the chair UI, to do the seat transition.
    /// </summary>
    public void OnClick()
    {
        // Locking the player out if they are moving, sitting or doing an animation.
        if (!PlayerAPI.Instance.PlayerChairHelperInstance.IsSitting && PlayerAPI.Instance.PlayerMovement.CanMove && !PlayerAPI.Instance.AnimationHandler.LockMovementAnimations)
            RequestChairState(OnStateDataReceived);
    }

    /// <summary>
    /// The master answers true only when the lock holder equals this player's ID, so a chair that
    /// is already taken does nothing here.
    /// </summary>
    private void OnStateDataReceived(bool returnData)
    {
        if (returnData)
        {
            // The FSM animation starts before SitDown so the seat transition and the player state
            // change happen together.
            _fsm.SendEvent(FSM_START_CALL);
            PlayerAPI.Instance.PlayerChairHelperInstance.SitDown(this);
        }
    }

    #region Locking and unlocking chair
    /// <summary>
    /// Method to start chair action.
    /// Calls the RPC to ask the chair state to the master
    /// </summary>
    /// <param name="callback"></param>
    public void RequestChairState(Action<bool> callback)
    {
        // Save the callback
        OnGetChairState = callback;
        // The master will response
        if (PhotonNetwork.isMasterClient)
            LockState(PhotonNetwork.player.ID);
        else
            photonView.RPC(REQUEST_RPC, PhotonNetwork.masterClient, PhotonNetwork.player.ID);
    }

    /// <summary>
    /// Calls the RPC to release the chair in the current state
    /// </summary>
    public void ReleaseChair()
    {
        // The master will response
        if (PhotonNetwork.isMasterClient)
            UnlockState(PhotonNetwork.player.ID);
        else
            photonView.RPC(RELEASE_RPC, PhotonNetwork.masterClient, PhotonNetwork.player.ID);
    }
    #endregion

    #region RPCs
    /// <summary>
    /// RPC to lock the state of this object when a player interacts with it.
    /// Master Client only method.
    /// </summary>
    /// <param name="playerPhotonId">The photon id of whoever is touching this object.</param>
    [PunRPC]
    private void LockState(int playerPhotonId)
    {
        // The guard drops requests that reach a client that is no longer master, for example in
        // flight during a master switch.
        if (PhotonNetwork.isMasterClient)
        {
            // If nobody is using the chair
            if (_playerUsingChair == -1)
                _playerUsingChair = playerPhotonId;
            // Serialize now the data before sending it
            photonView.RPC(SERIALIZE_RPC, PhotonTargets.Others, _playerUsingChair);
            // The master also applies the result locally, because PhotonTargets.Others skips the
            // sender. This is what fires the master's own pending callback.
            SerializeState(_playerUsingChair);
        }
    }

    /// <summary>
    /// RPC to unlock the state of this object when a player stops interacting with it.
    /// Master Client only method.
    /// </summary>
    [PunRPC]
    private void UnlockState(int playerId)
    {
        if (PhotonNetwork.isMasterClient)
        {
            // Only the current holder can free the chair. A stale or foreign release still
            // rebroadcasts the unchanged state.
            if(_playerUsingChair == playerId)
                _playerUsingChair = -1;
            // Serialize now the data before sending it without the current player (unlocking it basically)
            photonView.RPC(SERIALIZE_RPC, PhotonTargets.Others, _playerUsingChair);
            SerializeState(_playerUsingChair);
        }
    }

    /// <summary>
    /// RPC to serialize data to all the other clients.
    /// Should only be called from an RPC somewhere locally on this instance.
    /// </summary>
    /// <param name="playerUsingChair">The photon ID of the player using the chair</param>
    [PunRPC]
    private void SerializeState(int playerUsingChair)
    {
        // A pending callback is answered by the next state broadcast, whoever caused it. It is
        // cleared after one call, so each request gets at most one answer.
        _playerUsingChair = playerUsingChair;
        if (OnGetChairState != null)
        {
            // The callback result is true only if this client now holds the lock.
            OnGetChairState(_playerUsingChair == PhotonNetwork.player.ID);
            OnGetChairState = null;
        }
    }
    #endregion
}
