/*
 * A timed emote effect driven by a PlayMaker state machine, with the same buff flow as the
 * consumable item but as a plain MonoBehaviour that also carries icon, store and costume-set
 * fields. Awake stores the unscaled start time and notifies BuffManager. OnDestroy fires Cleanup
 * and reports the end. SaveBuffState records the remaining WAITTIME, with the resource path taken
 * from EmoteHelper using itemId unchanged.
 */
using HutongGames.PlayMaker;
using PlayFab;
using UnityEngine;

[RequireComponent(typeof(PlayMakerFSM))]
public class EmoteItem : MonoBehaviour
{
    [HideInInspector]
    public PlayMakerFSM FSM;
    public string itemId;
    public Sprite Icon;
    public string StoreName;
    public string CostumeSetName;
    public NetworkSpawner.CollisionType CollisionType;

    private float _startTime;

    protected void Awake()
    {
        FSM = TORBENIA.UnityExtensions.MonobehaviourHelpers.CheckComponentExists<PlayMakerFSM>(this);
        _startTime = Time.unscaledTime;
        TORBENIASingleton<BuffManager>.Instance.NotifyStartBuff(itemId);
    }

    private void OnDestroy()
    {
        FSM.Fsm.Event("Cleanup");
        TORBENIASingleton<BuffManager>.Instance.NotifyEndBuff(itemId);
    }

    public void SaveBuffState()
    {
        if (FSM.Fsm.GetFsmFloat("WAITTIME") == null)
        {
            return;

        }
        // Seconds left are WAITTIME minus the unscaled time since Awake; for example, 10 minus 4
        // elapsed gives 6.
        var remainingTime = FSM.Fsm.GetFsmFloat("WAITTIME").Value - (Time.unscaledTime - _startTime);
        TORBENIADebug.LogFormat("[BM:r] Wait Time Remaining : {0} , From : {1} - {2} - {3}", remainingTime, FSM.Fsm.GetFsmFloat("WAITTIME").Value, Time.unscaledTime, _startTime);
        TORBENIASingleton<BuffManager>.Instance.AddBuff(new BuffManager.BuffInfo()
        {
            WaitTimer = remainingTime,
            CollisionType = CollisionType,
            ResourcePath = EmoteHelper.GetResourcePath(itemId)
        });
        // Cleanup fires only after the buff info has been handed to BuffManager.
        FSM.Fsm.Event("Cleanup");
    }
}
