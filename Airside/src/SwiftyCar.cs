/*
 * Shows luggage on a baggage car filling or emptying with an interaction's progress. Awake indexes
 * the child luggage by Index and tints each piece from a fixed-seed generator, so the colours
 * repeat every run. UpdateSwiftyVisuals shows a number of pieces in proportion to progress,
 * inverted during the loading and unloading interactions read from LiftyShiftySwityCars.
 */
using System.Collections.Generic;
using TORBENIA;
using SWS;
using UnityEngine;
using Random = System.Random;

public class SwiftyCar : MonoBehaviour
{
    public bezierMove BezierMoveInstance { get; private set; }
    public NavMeshAgent NavAgentInstance { get; private set; }

    public Pivot LiftyPivotPoint;
    public Pivot ShiftyPivotPoint;

    private float _costPerLuggage;
    private LssState _currentState;
    private ClampAndFollow _clampAndFollow;
    private Dictionary<int, VisualLuggage> _orderedLuggage;

    private Random _random;

    public void Awake()
    {
        BezierMoveInstance = GetComponentInChildren<bezierMove>();
        NavAgentInstance = GetComponentInChildren<NavMeshAgent>();
        _clampAndFollow = GetComponentInChildren<ClampAndFollow>();

        // Fixed seed, so colours depend only on the order of the child luggage.
        _random = new Random(997);

        LoadBaggages();
    }

    public void Start()
    {
        // Clamps the car's following between its Lifty pivot and the shared LiftyShiftySwityCars
        // pivot.
        _clampAndFollow.SetClampingProperties(LiftyPivotPoint.transform, LiftyShiftySwityCars.Instance.PivotInstance.transform);
    }

    public void StartFollowing(bool state)
    {
        _clampAndFollow.StartFollowing(state);
    }

    public void UpdateSwiftyVisuals(float planeLoadingInteractionProgress)
    {
        LssState currentState = LiftyShiftySwityCars.Instance.CurrentLssState;
        if (currentState == LssState.ShowPlaneLoadingInteraction || currentState == LssState.ShowLssUnloadingInteraction)
        {
            // Inverted during these states, so luggage disappears as progress rises.
            planeLoadingInteractionProgress = 1f - planeLoadingInteractionProgress;
        }

        TORBENIADebug.Log(string.Format("SwiftyCar.UpdateSwiftyVisuals() Current state: {0} - Progress: {1}.", currentState, planeLoadingInteractionProgress));
        // Example with four pieces (cost 0.25): progress 0.6 shows two pieces, keys 0 and 1.
        // Inverted, 0.6 becomes 0.4 and shows one.
        int numberOfLuggageShouldBeLoaded = Mathf.FloorToInt(planeLoadingInteractionProgress / _costPerLuggage);
        numberOfLuggageShouldBeLoaded = Mathf.Clamp(numberOfLuggageShouldBeLoaded, 0, _orderedLuggage.Count);
        foreach (var luggage in _orderedLuggage)
        {
            if (luggage.Value != null)
            {
                luggage.Value.gameObject.SetActive(luggage.Key < numberOfLuggageShouldBeLoaded);
            }
        }
    }

    private void LoadBaggages()
    {
        VisualLuggage[] luggages = GetComponentsInChildren<VisualLuggage>();
        _orderedLuggage = new Dictionary<int, VisualLuggage>(luggages.Length);
        
        foreach (var luggage in luggages)
        {
            // A duplicate index logs an error and stops loading, leaving later pieces out and
            // returning before _costPerLuggage is set.
            if (_orderedLuggage.ContainsKey(luggage.Index))
            {
                TORBENIADebug.LogError(string.Format("There are multiple luggages with index: {0}.", luggage.Index));
                return;
            }

            _orderedLuggage.Add(luggage.Index, luggage);

            // Channels sum to 255, so red 100 and green 50 give blue 105. Next's upper bound is
            // exclusive, so red is 0..254 and blue never drops below 1.
            int red = _random.Next(0, 255);
            int green = _random.Next(0, 255 - red);
            int blue = 255 - green - red;

            luggage.GetComponent<Renderer>().material.SetColor("_GColor", new Color(red / 255f, green / 255f, blue / 255f));
        }

        // Share of progress each piece represents, 1 divided by the piece count.
        _costPerLuggage = 1f / _orderedLuggage.Count;
    }
}
