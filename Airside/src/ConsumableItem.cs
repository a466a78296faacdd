/*
 * A stackable store item driven by a PlayMaker state machine that works as a timed buff. Awake
 * records the unscaled start time and tells BuffManager the buff has started. OnDestroy fires the
 * state machine's Cleanup event and reports that the buff has ended. SaveBuffState hands the
 * remaining wait time to BuffManager and then fires Cleanup.
 */
using System;
using System.Collections.Generic;
using TORBENIA.UnityExtensions;
using HutongGames.PlayMaker;
using PlayFab;
using UnityEngine;

[RequireComponent(typeof(PlayMakerFSM))]
public class ConsumableItem : StoreDisplayItem
{
    [HideInInspector]
    public PlayMakerFSM FSM;
    public uint UsageCount;
    public int MaxPurchasable;
    public NetworkSpawner.CollisionType CollisionType;

    private float _startTime;

    protected override void Verify()
    {
        base.Verify();
        IsStackable = true;
        // Marks the item as consumable, with the inspector's UsageCount under the shared usage
        // key.
        Consumable = new Dictionary<string, uint> { { USAGE_COUNT_KEY, UsageCount } };
    }

    protected override void Awake()
    {
        base.Awake();
        FSM = this.CheckComponentExists<PlayMakerFSM>();
        _startTime = Time.unscaledTime;
        TORBENIASingleton<BuffManager>.Instance.NotifyStartBuff(itemId);
    }

    private void OnDestroy()
    {
        FSM.Fsm.Event("Cleanup");
        // The null check is necessary because the singleton is destroyed first when the scene ends.
        if (TORBENIASingleton<BuffManager>.Instance != null)
        {
            TORBENIASingleton<BuffManager>.Instance.NotifyEndBuff(itemId);
        }
    }

    public void SaveBuffState()
    {
        if (FSM.Fsm.GetFsmFloat("WAITTIME") == null)
        {
            // A state machine without a WAITTIME variable has no timer, so nothing is saved and
            // Cleanup is not fired.
            return;

        }
        // Remaining time is WAITTIME minus the unscaled seconds since Awake; for example, 30 with
        // 12 seconds elapsed leaves 18. The result goes negative once the wait has passed.
        var remainingTime = FSM.Fsm.GetFsmFloat("WAITTIME").Value - (Time.unscaledTime - _startTime);
        TORBENIADebug.LogFormat("[BM:o] Wait Time Remaining : {0} , From : {1} - {2} - {3}", remainingTime, FSM.Fsm.GetFsmFloat("WAITTIME").Value, Time.unscaledTime, _startTime);
        // Any "(Clone)" text is stripped from itemId before the resource path is looked up.
        TORBENIASingleton<BuffManager>.Instance.AddBuff(new BuffManager.BuffInfo()
        {
            WaitTimer = remainingTime,
            CollisionType = CollisionType,
            ResourcePath = ConsumableHelper.GetResourcePath(itemId.Replace("(Clone)", string.Empty)),
        });
        FSM.Fsm.Event("Cleanup");
    }
}
