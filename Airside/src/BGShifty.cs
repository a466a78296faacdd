using UnityEngine;
using TORBENIA.UnityExtensions;
///Script for Shifty power-up.

public class BGShifty : BGVehicleControlable
{
    /// <summary>
    /// Described in package: LoopableTextureOffset.
    /// </summary>
    public LoopableOffset LoopableOffsetter;

    protected override void Start()
    {
        base.Start();

        /// Just setting up powerup states and sounds
        PowerupSound = SoundNames.AA_BaggageGame_PoweUpShifty_STEREO;
        SoundInstance.HonkSound = SoundNames.AA_Vehicles_Shifty_Horn_Longer_Toot;
    }

    void Update()
    {
        BonusPower();
    }
    //if powerup is taken, start
    public override void StartPowerup()
    {
        base.StartPowerup();
        _activePowerup = true;
        // The offset is switched on here and only switched off when the countdown ends.
        LoopableOffsetter.ToggleOffset(true);
    }
    /// <summary>
    /// countdown
    /// </summary>
    private void BonusPower()
    {
        if (_activePowerup)
        {
            _powerupTimer += Time.deltaTime;
            // StartPowerup in the base class resets the timer, so a second catch extends the
            // effect.
            if (_powerupTimer >= _maxPowerupTime)
            {
                _powerupTimer = 0;
                _activePowerup = false;
                LoopableOffsetter.ToggleOffset(false);
            }
        }
    }
}
