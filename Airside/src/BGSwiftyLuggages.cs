using UnityEngine;
using System;

public class BGSwiftyLuggages : InworldLuggages {

    //Setting up the delegates to respond to changes and infact start the game

    void Start()
    {
        // Fixed seed, so each play gives the same bag colours on this vehicle.
        Random = new System.Random(51);
        TORBENIASingleton<BGGameManager>.Instance.OnGameModeChange += OnGameModeChange;
        TORBENIASingleton<BGGameManager>.Instance.OnPointsChange += PointsUpdated;

    }

    private void OnGameModeChange(BGGameMode mode)
    {
       //Started the game
        LoadBaggages();

        //Start the game and get things shown
        switch (mode)
        {
            // The mode mapping is the reverse of the jumbo's, so one vehicle loads while the other
            // unloads.
            case BGGameMode.RightToLeft:
                _isLoading = true;
                _nextBaggageIndex = 0;
                SetAllBaggagesState(false);
                break;
            case BGGameMode.LeftToRight:
                _isUnloading = true;
                _nextBaggageIndex = LuggageCount - 1;
                SetAllBaggagesState(true);
                break;
        }
    }
}
