/*
 * Keeps the baggage cart minigame progress in step across a Photon room. When a player joins, the
 * master client sends its current value to the other clients, and the RPC stores it on the
 * meta-interactions manager, whose setter raises the progress callback.
 */
using TORBENIA.UnityExtensions;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class MetaInteractionBaggageCartMinigame : Photon.PunBehaviour
{

    private PhotonView _photonView;
    void Awake()
    {
        _photonView = this.CheckComponentExists<PhotonView>();
    }

    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        base.OnPhotonPlayerConnected(newPlayer);
        if (PhotonNetwork.isMasterClient)
        {
            _photonView.RPC("BaggageCartsMinigameProgressPercentage", PhotonTargets.Others,
                MetaInteractionsManager.Instance.BaggageCartMinigameProgress);
        }
    }

    [PunRPC]
    void BaggageCartsMinigameProgressPercentage(float percentage)
    {
        MetaInteractionsManager.Instance.BaggageCartMinigameProgress = percentage;
    }


}
