/*
 * Runs the server (shard) selection menu. Show(true) writes the current shard name, asks
 * ShardManager to refresh known shard data while in a room and at most once per ten seconds, and
 * starts a coroutine that waits for connections and then shows one button per known shard.
 * Show(false) hides the buttons, stops that coroutine and hides the panel. Button objects are
 * pooled in _serverInstanceUis and reused across openings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class ShardMenuUI : MonoBehaviour
{
    public Text CurrentShard;
    public Text PleaseWaitText;

    public RectTransform ParenRectTransform;
    public LayoutGroup ServerButtonsGridParent;
    public ServerInstanceUI ServerInstanceUIPrefab;

    private readonly List<ServerInstanceUI> _serverInstanceUis = new List<ServerInstanceUI>();
    private DateTime _lastTimeMenuWasOpened;
    private Coroutine _updateShardsUICoroutine;

    /// <summary>
    /// Seconds that must pass between shard data refresh requests.
    /// </summary>
    private const int MIN_TIME_TO_REQUEST_SHARD_DATA = 10;

    private void Awake()
    {
        // Set in Awake, so an opening within ten seconds of Awake does not trigger a refresh
        // either.
        _lastTimeMenuWasOpened = DateTime.Now;
    }

    public void Show(bool state)
    {
        if (state)
        {
            CurrentShard.text = string.Format("You are on server {0}.",
                ShardManager.Instance.CurrentShardName);

            var timeSinceOpened = DateTime.Now - _lastTimeMenuWasOpened;
            // The timer is reset only when a refresh actually starts.
            if (PhotonNetwork.inRoom && timeSinceOpened.TotalSeconds > MIN_TIME_TO_REQUEST_SHARD_DATA)
            {
                StartCoroutine(ShardManager.Instance.UpdateKnownShardsDataAndConnect(false));
                _lastTimeMenuWasOpened = DateTime.Now;
            }

            // The handle is kept so Show(false) can stop the coroutine before it builds the
            // buttons.
            _updateShardsUICoroutine = StartCoroutine(UpdateShardsUICoRoutine());
        }
        else
        {
            DisableAllShardButtons();
            if (_updateShardsUICoroutine != null)
            {
                StopCoroutine(_updateShardsUICoroutine);
                _updateShardsUICoroutine = null;
            }

            ParenRectTransform.gameObject.SetActive(false);
        }
    }

    private IEnumerator UpdateShardsUICoRoutine()
    {
        PleaseWaitText.enabled = true;
        ParenRectTransform.gameObject.SetActive(false);
        // The panel stays hidden for at least three seconds, then polling repeats every three
        // seconds for as long as CommManager is disconnected or FriendsManager is not ready.
        yield return new WaitForSeconds(3.0f);

        while (!CommManager.Instance.IsConnected || !FriendsManager.Instance.IsReady)
        {
            TORBENIADebug.Log(string.Format("CommManager state: {0} - FriendsManagerState: {1}", CommManager.Instance.IsConnected, FriendsManager.Instance.IsReady));
            yield return new WaitForSeconds(3.0f);
        }

        if (PhotonNetwork.inRoom)
        {
            TORBENIADebug.Log(string.Format("ShardMenuUI.UpdateShardsUICoRoutine() - Connected to: {0} - {1} players in {2}.",
                PhotonNetwork.room.name, PhotonNetwork.room.playerCount, PhotonNetwork.lobby));
            TORBENIADebug.Log(string.Format("ShardMenuUI.UpdateShardsUICoRoutine() - {0} online players", PhotonNetwork.countOfPlayers));
        }

        UpdateShardsUI();
    }

    private void UpdateShardsUI()
    {
        ParenRectTransform.gameObject.SetActive(true);

        TORBENIADebug.Log(string.Format("ShardMenuUI.UpdateShardsUI()"));

        // Hiding every pooled button first means buttons beyond the current shard count stay
        // hidden.
        DisableAllShardButtons();
        var shards = ShardManager.Instance.KnownShards;

        // Add UI shard elements as needed
        while (_serverInstanceUis.Count < shards.Count)
        {
            var element = Instantiate(ServerInstanceUIPrefab);
            element.transform.SetParent(ServerButtonsGridParent.transform);
            element.gameObject.SetActive(false);
            _serverInstanceUis.Add(element);
        }

        for (var i = 0; i < shards.Count; i++)
        {
            // The friends flag is true when at least one friend is on that shard.
            SetServerInstanceUI(_serverInstanceUis[i], shards[i].ShardName, shards[i].PercentageFull, shards[i].FriendsOnShard > 0);
        }

        PleaseWaitText.enabled = false;
    }

    private void DisableAllShardButtons()
    {
        foreach (var serverInstanceUi in _serverInstanceUis)
            serverInstanceUi.gameObject.SetActive(false);
    }

    private void SetServerInstanceUI(ServerInstanceUI serverInstanceUI, SceneConstants.Shard shardName, float percentageFull, bool hasFriends)
    {
        // The third argument is false for the shard the player is already on.
        serverInstanceUI.UpdateServerState(shardName, percentageFull, (shardName != ShardManager.Instance.CurrentShardName), hasFriends);
        serverInstanceUI.gameObject.SetActive(true);
    }
}
