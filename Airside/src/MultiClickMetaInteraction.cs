/*
 * Base PhotonView component for a shared tap-count interaction. It holds how many taps are needed,
 * how many the master client gathers before sending, and which scenes should handle the
 * interaction. It subscribes to CommManager public messages in Start and unsubscribes in
 * OnDestroy; the hooks it calls are empty here for subclasses to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class MultiClickMetaInteraction : Photon.PunBehaviour
{
    public enum MultiClickInteraction
    {
        GallonInteraction
    }

    [Tooltip("This is not mandatory but should be as close to what we have on the server so we can update local UI")]
    public int TapsRequiredForMultiClickInteraction = 150;
    [Tooltip("Master Client will aggregate this value before sending to server")]
    public int MinThresholdToSendToServer = 20;
    public SceneConstants.Scene[] ScenesToHandleMultiClickInteraction;

    protected PhotonView PhotonView;
    protected bool _allowTapping;
    protected int _tapCountToSendToServer;
    protected MultiClickInteraction _multiClickInteraction;

    protected virtual void Awake()
    {
        PhotonView = this.CheckComponentExists<PhotonView>();
    }

    protected virtual void Start()
    {
        CommManager.Instance.OnPublicMessageReceived += OnPublicMessageReceived;
    }

    protected virtual void OnDestroy()
    {
        CommManager.Instance.OnPublicMessageReceived -= OnPublicMessageReceived;
    }

    protected virtual void OnLandingFlowStateUpdate()
    {
    }

    protected virtual void OnPublicMessageReceived(string channel, string sender, byte[] bytes)
    {
    }

    /// <summary>
    /// Reads a JSON object keyed by interaction name and returns a message for the first enum
    /// member found. For example, {"GallonInteraction": 0.42} yields 0.42 and logs 42.0%. It
    /// returns null for null JSON or when no key matches; a parse failure is logged and then
    /// rethrown.
    /// </summary>
    private MultiClickInteractionPercentageMessage ParseResult(string resultsEncoded)
    {
        try
        {
            var resultsDecoded = PlayFab.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(resultsEncoded);
            if (resultsDecoded == null)
            {
                return null;
            }

            foreach (MultiClickInteraction interactionType in Enum.GetValues(typeof(MultiClickInteraction)))
            {
                if (resultsDecoded.ContainsKey(interactionType.ToString()))
                {
                    var percentage = float.Parse(resultsDecoded[interactionType.ToString()].ToString());
                    var msg = new MultiClickInteractionPercentageMessage()
                    {
                        Percentage = percentage,
                        MultiClickMetaInteraction = interactionType
                    };
                    TORBENIADebug.Log($"MultiClickMessage is: {_multiClickInteraction} - {(percentage * 100):F1}%");
                    return msg;
                }
            }
        }

        catch (Exception e)
        {
            TORBENIADebug.LogError($"MultiClickMetaInteraction.ParseResult() Error. {e}");
            throw;
        }

        return null;
    }

    /// <summary>
    /// Returns false when the scene array is empty or the current destination scene is not in it.
    /// </summary>
    protected bool ShouldHandleInteractionInScene()
    {
        return ScenesToHandleMultiClickInteraction.Any(scene => scene == ShardManager.Instance.DestinationScene);
    }
}
