using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
///<summary>
///Handles the waves and loads data
///</summary>
using UnityEngine;

public class BGWaveManager : TORBENIASingleton<BGWaveManager> {

    public List<BGWave> Waves = new List<BGWave>();

    public bool IsDataLoaded { get; private set; }

    private void Awake()
    {
        // Kept across scene loads, so the waves are parsed once in Awake and stay available.
        DontDestroyOnLoad(gameObject);

        LoadData();
    }

    public void LoadData()
    {
        //Takes the txt and splits it into what it cneesd to create waves
        TextAsset baggageFile = Resources.Load<TextAsset>(FileHelpers.DataFileName);
        // The file is a flat list separated by '|', taken three fields per wave: start time,
        // quantity, then the baggage type name.
        string[] data = baggageFile.text.Split('|');

        //Lets flush for the clean waves system
        Waves.Clear();

        //Create a wave for each 3 set of our numbers
        for (int i = 0; i < data.Length; i++)
        {
            // Stops at the first incomplete triple, so leftover fields at the end are ignored. For
            // example, 7 fields give 2 waves.
            if (((i * 3) + 2) >= data.Length)
                break;

            BGWave wave = new BGWave();
            wave.TimeToStart = int.Parse(data[i * 3]);
            wave.QuantityToSpawn = int.Parse(data[(i * 3) + 1]);
            // Enum.Parse needs the exact member name and throws on an unknown one.
            wave.BaggageTypeInstance = (BGBaggageType)Enum.Parse(typeof(BGBaggageType), data[(i * 3) + 2]);
            Waves.Add(wave);
        }

        IsDataLoaded = true;
    }

    //This button saves the file that you made in the game
    public void Save()
    {
        string str = string.Empty;

        foreach (BGWave wave in Waves)
        {
            // Each wave is added through its own ToString, so Save and LoadData only match if that
            // output uses the same '|' format.
            str = string.Format("{0}{1}", str, wave);
        }

        string filepath = FileHelpers.GetTextFilePath();

        FileHelpers.WriteToFile(filepath, str);
    }
}
