/*
 * Component that sends its FSM a Cleanup event the first time the player's equipped item changes.
 * It subscribes in Start and unsubscribes on destroy, and FSM must be set before that event fires.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class OnEquipItemChangeCleanup : MonoBehaviour
{
    public bool _isDone;

    public Fsm FSM { get; set; }

    void Start()
    {
        TORBENIADebug.Log("[EMOTE:c] OnItemEquipChange Set");
        PlayerDataManager.Instance.OnItemEquipChange += CleanupFSM;
    }

    void OnDestroy()
    {
        TORBENIADebug.Log("[EMOTE:c] Destroyed");
        PlayerDataManager.Instance.OnItemEquipChange -= CleanupFSM;
    }

    void CleanupFSM()
    {
        if (!_isDone)
        {
            TORBENIADebug.Log("[EMOTE:c] CleanUp called");
            FSM.Event("Cleanup");
            _isDone = true;
        }
    }
}
