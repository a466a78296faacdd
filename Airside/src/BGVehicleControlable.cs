using UnityEngine;
using TORBENIA.UnityExtensions;
using DarkTonic.MasterAudio;
/// Classes can use BGVehicleControllable to control vehicles.
[RequireComponent(typeof(NavMeshAgent))]
public abstract class BGVehicleControlable : BGVehicle 
{
    #region SERIALIZED VALUES
    // Playlist played while the vehicle is moving
    [SerializeField]
    private string _movementPlaylistName;

    // how many seconds you might have a powerup |Bonus, Powerdown, Lifty|
    [SerializeField]
    protected float _maxPowerupTime = 5;

    // Angle between axis needed to stop acting rotaion vehicle body
    // it started to chirch in one direction sometimes
    [SerializeField] [Range(1, 10)]
    private float angleToStopRotation = 4f;

    //Vehicle turn smoothness
    [SerializeField] [Range(1, 10)]
    private float _rotationSmootheningValue = 3.5f;

    #endregion

    #region //Private
    protected SoundNames PowerupSound;
    protected SoundNames PowerdownSound;
    private bool _isBeingMoved;
    protected float _powerupTimer;    
    protected bool _activePowerup;
    #endregion

    //navmesh agent 
    public NavMeshAgent NavMeshAgentInstance { get; private set; }

    //equilizing the collision/hit sensation of a dropped luggage
    public bool IsAtTargetPosition
    {
        get
        {
            // Only reports arrival once path computation is finished and the agent is within
            // stopping distance, and then only if it has no path or has come to rest.
            if (!NavMeshAgentInstance.pathPending)
            {
                if (NavMeshAgentInstance.remainingDistance <= NavMeshAgentInstance.stoppingDistance)
                {
                    if (!NavMeshAgentInstance.hasPath || Mathf.Approximately(NavMeshAgentInstance.velocity.sqrMagnitude,0))
                    {
                        
                        return true;
                    }
                }
            }

            return false;
        }
    }

    protected override void Start()
    {
        base.Start();
        // Subclasses that override Start have to call base.Start, or the agent stays null for
        // FixedUpdate and IsAtTargetPosition.
        NavMeshAgentInstance = this.CheckComponentExists<NavMeshAgent>();
    }
    void FixedUpdate()
    {
        SmoothCarRotation();   
    }

    void LateUpdate()
    {
        FixPositioning();
    }

    /// <summary>
    /// Resets the timer and plays the sound; subclasses set _activePowerup themselves.
    /// </summary>
    public virtual void StartPowerup()
    {
        PlayPowerupSound();
        _powerupTimer = 0;
    }

    public bool IsPowerupActive()
    {
        return _activePowerup;
    }

   //If there is input, move the car accordingly .  
    public void MoveCar(Vector3 position)
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(position);

        if (Physics.Raycast(ray, out hit))
        {
            // The playlist starts only on the first move of a drag, not on every input frame.
            if (!_isBeingMoved)
            {
                _isBeingMoved = true;
                // Starting playlist
                MasterAudio.StartPlaylist(_movementPlaylistName, _movementPlaylistName);
            }
            // Only the hit's x is used; the vehicle keeps its own y and z, so it moves along one
            // axis only.
            NavMeshAgentInstance.SetDestination(new Vector3(hit.point.x, transform.position.y, transform.position.z));
        }
    }
    //If there is not input, do not move, have to wait actually
    public void StopMoving()
    {
        _isBeingMoved = false;
        // Next vehicle sound for playlist
        MasterAudio.TriggerNextPlaylistClip(_movementPlaylistName);

        NavMeshAgentInstance.ResetPath();
    }
	
    /// Just helps to combine sounds and powerup states.
    protected void PlayPowerupSound()
    {
        SoundInstance.PlaySound(PowerupSound, 0);
    }

    protected void PlayPowerdownSound()
    {
        SoundInstance.PlaySound(PowerdownSound, 0);
    }

    private void SmoothCarRotation()
    {
        // The body is only straightened near the end of a path, not while it is travelling.
        if (NavMeshAgentInstance.remainingDistance > 1)
            return;

        float yAngle = transform.rotation.eulerAngles.y;

        // Angles below the threshold count as already straight, which stops it turning back and
        // forth around 0.
        if (yAngle < angleToStopRotation)  //bc we are working with 360 degree. Some angle value near zero
            return;

        if (!_isBeingMoved)
        {
            // Above 180 it turns positive and wraps past 360 to 0; below, it turns negative down
            // to 0, so it always takes the shorter way.
            if (yAngle > 180)
            {
                transform.Rotate(Vector3.up, _rotationSmootheningValue);
            }
            else
            {
                transform.Rotate(Vector3.up, -_rotationSmootheningValue);
            }
        }
    }

    //A bug fix if vehicles touch the border so much that they can't move anymore 
    private void FixPositioning()
    {
        // Here MapBorders.x is treated as the upper x limit and y as the lower one; the position
        // is clamped onto the border every LateUpdate.
        if (transform.position.x >= TORBENIASingleton<BGGameManager>.Instance.MapBorders.x)
        {
            transform.position = new Vector3(TORBENIASingleton<BGGameManager>.Instance.MapBorders.x,
                transform.position.y,
                transform.position.z);
        }
        if (transform.position.x <= TORBENIASingleton<BGGameManager>.Instance.MapBorders.y)
        {
            transform.position = new Vector3(TORBENIASingleton<BGGameManager>.Instance.MapBorders.y,
                transform.position.y,
                transform.position.z);
        }
    }
}
