/*
 * Shows the player's coins or airport points and counts up or down to each new value. UpdateValue
 * runs on enable and whenever PlayerDataManager reports user data. It takes the target from the
 * player data and the start value from the text currently shown. Update then interpolates over 1.2
 * seconds, and while the value grows it plays a coin sound every 0.3 seconds with rising pitch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using System.Globalization;
using DarkTonic.MasterAudio;

public class CurrencyElementUI : MonoBehaviour
{
    private const float TIME_TO_ANIMATE = 1.2f;
    public Text CurrencyText;
    public CurrencyConstants.Currency currency;

    private int _initValue;
    private int _targetValue;
    private bool _isAnimatingCurrency;
    private float _elaspedTimeAnimating;
    private float _elaspedTimeSinceLastClipPlay;
    private void Awake()
    {
        if (CurrencyText == null)
        {
            throw new System.Exception("Currency Element requires a Text component as child.");
        }
        CurrencyText.text = "0";
    }
    private void Start()
    {
        PlayerDataManager.Instance.OnGetUserDataObtained += OnInventoryAndCurrencyObtained;
    }
    private void OnEnable()
    {
        UpdateValue();
    }
    public void Update()
    {
        if (!_isAnimatingCurrency) 
        { 
            return; 
        }

        _elaspedTimeAnimating += Time.deltaTime;

        _elaspedTimeSinceLastClipPlay += Time.deltaTime;

        // Lerp clamps its fraction to 1, so the frame that ends the animation lands exactly on the
        // target. For example, going from 100 to 160 at 0.6 s gives a fraction of 0.5, so 130 is
        // shown, rounded up by CeilToInt.
        int nextValue = Mathf.CeilToInt(Mathf.Lerp(_initValue, _targetValue, _elaspedTimeAnimating / TIME_TO_ANIMATE));
        CurrencyText.text = nextValue.ToString(CultureInfo.InvariantCulture);

        if (_targetValue > _initValue && _elaspedTimeSinceLastClipPlay >= 0.3f)
        {
            _elaspedTimeSinceLastClipPlay = 0;

            // Pitch climbs from 1 toward 1.5 as the elapsed fraction goes from 0 to 1.
            float pitch = 1 + (_elaspedTimeAnimating / TIME_TO_ANIMATE) / 2;

            MasterAudio.PlaySound(SoundNames.AA_Coin_Get_Mario_Style.ToString(), 1f, pitch);
        }

        if (_elaspedTimeAnimating > TIME_TO_ANIMATE)
        {
            _isAnimatingCurrency = false;
        }
    }
    private void OnDestroy()
    {
        PlayerDataManager.Instance.OnGetUserDataObtained -= OnInventoryAndCurrencyObtained;
    }
    private void OnInventoryAndCurrencyObtained()
    {
        UpdateValue();       
    }

    public void UpdateValue()
    {        
        if (CurrencyText == null)
        {            
            TORBENIADebug.Log(string.Format("Currency element UI on {0} is null.", name));
            return;
        }
        if (PlayerDataManager.Instance == null) { return; }

        _targetValue = currency == CurrencyConstants.Currency.Coins ? PlayerDataManager.Instance.Coins : PlayerDataManager.Instance.AirportPoints;
        // Because the start is read from the text on screen, a new value arriving mid-animation
        // continues from the intermediate number already shown.
        _initValue = int.Parse(CurrencyText.text);

        if (_initValue == _targetValue)
        { 
            return; 
        }
        // Zero or less, including the "0" set in Awake, skips the animation and writes the target
        // at once.
        if (_initValue <= 0)
        {
            CurrencyText.text = _targetValue.ToString(CultureInfo.InvariantCulture);
            return;
        }

        _elaspedTimeAnimating = 0;
        _isAnimatingCurrency = true;
    }
}
