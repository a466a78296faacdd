/*
 * Holds shared state for the meta interactions: a static instance, a settable door-state value and
 * the baggage cart minigame progress. Setting the progress stores it and then calls the
 * OnBaggageCartMinigameProgress delegate with the new value. Listeners therefore hear every
 * assignment, including one that repeats the current value or one that arrives by network RPC.
 */
using System;
using UnityEngine;

public class MetaInteractionsManager : MonoBehaviour
{
    public enum MetaInteraction
    {
        HerculesTowInInteraction,
        HerculesTowOutInteraction,
        StellaDisembarkInteraction,
        StellaEmbarkInteraction,
        FrankFoodInteraction,
        LssLoadingInteraction,
        LssUnLoadingInteraction,
        GallonFuelingInteraction,
        StellaBrokenInteraction,
        FrankBrokenInteraction,
        GallonBrokenInteraction,
        LssRefuellingInteraction,
        LssMaintenanceInteraction,
        AndyFinishJob,
        TillyFinishJob,
        LssBrokenInteraction,
    }

    private static MetaInteractionsManager _instance;

    private float _currentPercentageTaps;
    //----------------------------------------------
    // Instance Properties
    // ----------------------------------------------
    public static MetaInteractionsManager Instance { get { return _instance; } }
    public float WarehouseAirfieldVehicleDoorState { get; set; }

    // ----------------------------------------------
    // Events
    // ----------------------------------------------
    public Action<float> OnBaggageCartMinigameProgress;

    // ----------------------------------------------
    // Functions
    // ----------------------------------------------
    void Awake()
    {
        // Each Awake replaces the static instance without checking for an existing one, so with
        // several copies in a scene Instance points to whichever woke last.
        _instance = this;
        _baggageCartMinigameProgress = 0f;
    }

    private float _baggageCartMinigameProgress;
    public float BaggageCartMinigameProgress
    {
        get
        {
            return _baggageCartMinigameProgress;
        }
        set
        {
            _baggageCartMinigameProgress = value;
            if (OnBaggageCartMinigameProgress != null)
            {
                OnBaggageCartMinigameProgress(_baggageCartMinigameProgress);
            }
        }
    }
}
