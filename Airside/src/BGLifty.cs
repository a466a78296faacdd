using UnityEngine;
using DarkTonic.MasterAudio;
using TORBENIA.UnityExtensions;
///Script for Lifty power-up. 

public class BGLifty : BGVehicleControlable {

    /// <summary>
    /// Used for change collider size and animation hash-codes
    /// </summary>
    [SerializeField]
    private float _ScaledUpColliderSize;
    /// <summary>
    /// Keeps the animation trigger and the collider resize to one run per state change instead of
    /// one per frame.
    /// </summary>
    private bool _isScaled = false;
    [SerializeField]
    private float _ScaledDownColliderSize;
    [SerializeField]
    private BoxCollider _Collider;
    

    //amimation hash id, only calculated once at the start
    private int LiftyUpTriggerHashId = Animator.StringToHash("LiftyUp");
    private int LiftyDownTriggerHashId = Animator.StringToHash("LiftyDown");
    private Animator _animator;

    protected override void Start()
    {
        base.Start();

        _animator = GetComponentInChildren<Animator>();             //holder for animator component

        /// Just setting up powerup states and sounds

        PowerupSound = SoundNames.AA_BaggageGame_PoweUpLifty_STEREO;
        PowerdownSound = SoundNames.AA_BaggageGame_PoweDownLifty_STEREO;
        SoundInstance.HonkSound = SoundNames.AA_Vehicles_Lifty_Honk_4x_Toots;

        this.CheckReferenceSet(_Collider);
    }

    void Update()
    {
        ScalePower();
    }

    //if powerup is taken, start
    public override void StartPowerup()
    {
        base.StartPowerup();
        _activePowerup = true;
    }

    private void ScalePower()
    {
        //if active powerup is not on and scaleup is on, we shrink back down and reset collider dymentions
        if (!_activePowerup && _isScaled)
        {
            _animator.SetTrigger(LiftyDownTriggerHashId);              //just setting animation and publics
            _isScaled = false;

            Vector3 colliderSize = _Collider.size;
            colliderSize.y = _ScaledDownColliderSize;
            _Collider.size = colliderSize;
        }

        if (_activePowerup)
        {
            // The timer counts real time per frame; StartPowerup sets it back to zero, so catching
            // again during a power-up restarts the full duration.
            _powerupTimer += Time.deltaTime;
            if (!_isScaled)                                           //make collider and animation work only one time, but scaleup is still on
            {
                _animator.SetTrigger(LiftyUpTriggerHashId);
                _isScaled = true;

                Vector3 colliderSize = _Collider.size;
                colliderSize.y = _ScaledUpColliderSize;
                _Collider.size = colliderSize;
            }

            // When the timer reaches the limit, the flag turns off and the collider shrinks back
            // on the next ScalePower call.
            if (_powerupTimer >= _maxPowerupTime)                    //paver life ends here
            {
                _powerupTimer = 0;
                _activePowerup = false;
                PlayPowerdownSound();
            }
        }
    }
}
