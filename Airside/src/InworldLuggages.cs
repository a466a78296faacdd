/*
 * Shows and hides the child VisualLuggage pieces by their Index as the score climbs, one piece per
 * PointsPerLuggageStep points. LoadBaggages must run before PointsUpdated or SetAllBaggagesState,
 * since the dictionary is null until then. Subclasses assign Random before it runs, then set the
 * loading or unloading flag and the starting index.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

///Abstract base for scripts responsible for showing and hiding luggages to create the risk and skill system.
public abstract class InworldLuggages : MonoBehaviour 
{
    [Range(1, 1000)]
    public int PointsPerLuggageStep = 75;

    //Gentle helper
    protected bool _isLoading;
    protected bool _isUnloading;

    //Stores our Value
    protected int _nextBaggageIndex;

    protected System.Random Random;

    /// <summary>
    /// SetAllBaggagesState and ShowBaggage look up keys 0 to Count−1 here.
    /// </summary>
    private Dictionary<int, VisualLuggage> _orderedLuggage;
    protected int _pointsForNextLuggage;

    protected int LuggageCount
    {
        get
        {
            return _orderedLuggage.Count;
        }
    }

    protected virtual void LoadBaggages()
    {
        _pointsForNextLuggage = PointsPerLuggageStep;

        var luggage = GetComponentsInChildren<VisualLuggage>();

        _orderedLuggage = new Dictionary<int, VisualLuggage>(luggage.Length);

        foreach (VisualLuggage baggage in luggage)
        {
            if (_orderedLuggage.ContainsKey(baggage.Index))
            {
                TORBENIADebug.LogError(string.Format("There are multipled luggaes with index: {0}.", baggage.Index));
                // Returns at the first duplicate index, leaving the pieces already added in place
                // and the rest unregistered and uncoloured.
                return;
            }
            
            _orderedLuggage.Add(baggage.Index, baggage);
            // The three channels always sum to 255: red 100 allows green 0–154, and green 60
            // leaves blue 95.
            var red = Random.Next(0, 255);
            var green = Random.Next(0, 255 - red);
            var blue = 255 - green - red;

            baggage.GetComponent<Renderer>().material.SetColor("_GColor", new Color(red / 255f, green / 255f, blue / 255f));
        }
    }

    protected virtual void PointsUpdated(int newPoints)
    {
        // At most one piece per call: with step 75, a jump from 0 to 200 points reveals only index
        // 0 and moves the threshold to 150.
        if (_isLoading && newPoints >= _pointsForNextLuggage && _nextBaggageIndex < _orderedLuggage.Count)
        {
            ShowBaggage(_nextBaggageIndex, true);
            _pointsForNextLuggage += PointsPerLuggageStep;
            _nextBaggageIndex++;
        }

        // Hides pieces down to index 0; once the index reaches −1, no further piece is hidden.
        if (_isUnloading && newPoints >= _pointsForNextLuggage && _nextBaggageIndex >= 0)
        {
            ShowBaggage(_nextBaggageIndex, false);
            _pointsForNextLuggage += PointsPerLuggageStep;
            _nextBaggageIndex--;
        }
    }

    private void ShowBaggage(int id, bool state)
    {
        _orderedLuggage[id].Show(state);
    }

    protected void SetAllBaggagesState(bool state)
    {
        for (int i = 0; i < LuggageCount; i++)
        {
            ShowBaggage(i, state);
        }
    }
}
