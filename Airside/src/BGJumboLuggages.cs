/*
 * Reveals or hides the jumbo vehicle's luggage as points rise. Each game-mode change reloads the
 * pieces. Left-to-right starts them all hidden and reveals upward from index 0. Right-to-left
 * starts them all shown and hides downward from the last index.
 */
using System;
///A script responsible for showing and hiding luggages for Jumbo vehicle, continuing InworldLuggages.
public class BGJumboLuggages : InworldLuggages
{
    void Start()
    {
        // Fixed seed 31 makes LoadBaggages give the pieces the same colours on every run.
        Random = new System.Random(31);

        TORBENIASingleton<BGGameManager>.Instance.OnGameModeChange += OnGameModeChange;
        TORBENIASingleton<BGGameManager>.Instance.OnPointsChange += PointsUpdated;
    }
    private void OnGameModeChange(BGGameMode mode)
    {
        LoadBaggages();

        switch (mode)
        {
            case BGGameMode.LeftToRight:
                _isLoading = true;
                _nextBaggageIndex = 0;
                SetAllBaggagesState(false);
                break;
            case BGGameMode.RightToLeft:
                _isUnloading = true;
                _nextBaggageIndex = LuggageCount - 1;
                SetAllBaggagesState(true);
                break;
        }
    }

}
