/*
 * Holds one wave's start time, spawn count and baggage type, and turns them into pipe-separated
 * text with a trailing pipe, e.g. "5|10|2|" with the type as its integer value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BGWave {

    public int TimeToStart;
    public int QuantityToSpawn;
	public BGBaggageType BaggageTypeInstance;

    //------------------------------------------------------------------------------------//

    public override String ToString()
    {
        return String.Format("{0}|{1}|{2}|", TimeToStart, QuantityToSpawn, (int)BaggageTypeInstance);
    }

}
