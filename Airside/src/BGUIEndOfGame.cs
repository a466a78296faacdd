/*
 * Fills the end-of-game labels once, in Start. Each label is a localised format string looked up
 * by a BGConstants term key, with one value from the luggage, power or game manager substituted
 * into it. The coins label is given GamePoints and the AP label TotalAPEarnt.
 */
using System;
using TORBENIA.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

public class BGUIEndOfGame : MonoBehaviour {

    [SerializeField]
    private Text _luggagesCatch, _luggagesDrop, _powerCatch;
    [SerializeField]
    private Text _totalAP;
    [SerializeField]
    private Text _totalCoins;

    //------------------------------------------------------------------------------------//

    private void Start()
    {
        this.CheckReferenceSet(_luggagesCatch);
        this.CheckReferenceSet(_luggagesDrop);
        this.CheckReferenceSet(_powerCatch);
        this.CheckReferenceSet(_totalAP);
        this.CheckReferenceSet(_totalCoins);

        // Values are read only at Start, so the labels show the counts at the moment the screen is
        // created and do not refresh.
        _luggagesCatch.text = String.Format(LocalisationManager.Instance.GetTermTranslation(BGConstants.COLLECTED_BAGGAGES_TERM), BGLuggageManager.Instance.LuggagesCatch);
        _luggagesDrop.text = String.Format(LocalisationManager.Instance.GetTermTranslation(BGConstants.DROPPED_BAGGAGES_TERM), BGLuggageManager.Instance.LuggagesDrop);
        _powerCatch.text = String.Format(LocalisationManager.Instance.GetTermTranslation(BGConstants.CAUGHT_POWERUPS_TERM), BGPowerManager.Instance.PowerCatch);
        _totalCoins.text = String.Format(LocalisationManager.Instance.GetTermTranslation(BGConstants.COINS_EARNT_TERM), BGGameManager.Instance.GamePoints);
        _totalAP.text = String.Format(LocalisationManager.Instance.GetTermTranslation(BGConstants.TOTAL_AP_TERM), BGGameManager.Instance.TotalAPEarnt);
    }
}
