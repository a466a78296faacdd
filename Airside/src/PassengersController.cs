/*
 * Moves a pool of passenger objects along spline paths to and from the active plane, in four
 * modes: embark, disembark and their BG variants. Each Start method picks its path, sets the spawn
 * point and calls StartAnimating, which empties the per-run used set, shows the combined renderers
 * and starts a coroutine. Update then spawns one passenger at a time, at random intervals, until
 * the pool runs out. The coroutine waits for StellaCar's PassengersDuration to reach zero, stops
 * spawning, waits ANIMATION_TIME more, then hides everything and sets IsReady. ForcedStop ends a
 * run at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PassengersController : MonoBehaviour
{
    public const float DISEMBARKING_TIME = 30;
    /// <summary>
    /// Seconds the coroutine keeps passengers visible after spawning stops, so those already
    /// walking can finish before all are hidden.
    /// </summary>
    private const float ANIMATION_TIME = 30;

    /// <summary>
    /// False from StartAnimating until the run's coroutine finishes or ForcedStop is called; it is
    /// also false before any run has finished.
    /// </summary>
    public bool IsReady { get; private set; }

    /// <summary>
    /// Bounds, in seconds, of the random wait between spawns that Update draws; the inspector
    /// sliders limit their ranges.
    /// </summary>
    [Range(0, 2)]
    public float MinTimBetweenSpawning = 0.2f;
    [Range(0.5f, 4)]
    public float MaxTimBetweenSpawning = 0.5f;

    [Range(0.1f, 4)]
    public float PassengersMinSpeed = 2;
    [Range(3, 10)]
    public float PassengersMaxSpeed = 5;

    public SkinnedMeshRenderer MenCombinedSkinnedMeshRenderer;
    public SkinnedMeshRenderer WomenCombinedSkinnedMeshRenderer;
    public SkinnedMeshRenderer BoysCombinedSkinnedMeshRenderer;

    /// <summary>
    /// True only while the spawn timer in Update runs; the coroutine clears it once
    /// PassengersDuration reaches zero.
    /// </summary>
    private bool _isAnimating;
    /// <summary>
    /// Mode flags read by AnimateNextPassenger; each Start method sets its own pair, and
    /// DisableAllPassengers clears all four.
    /// </summary>
    private bool _isEmbarking;
    private bool _isBGEmbarking;
    private bool _isDisembarking;
    private bool _isBGDisembarking;
    private float _elapsedTimeBetweenPassengers;
    private float _nextTimeToWaitBeforeSpawningNext = 1.5f;

    private Vector3 _spawnPoint;
    private Passenger[] _allPassengers;

    private SWS.PathManager _embarkPathManager;
    // The paths' own waypoints; each run adds the plane's door to a copy of them.
    private Transform[] _embarkWaypoints;
    private Transform[] _disembarkWaypoints;
    private SWS.PathManager _embarkBGPathManager;
    private SWS.PathManager _disembarkPathManager;
    private SWS.PathManager _disembarkBGPathManager;

    /// <summary>
    /// Indices into _allPassengers already spawned in the current run, which keeps each passenger
    /// to at most one spawn per run.
    /// </summary>
    private readonly Dictionary<int, Passenger> _enabledPassengers = new Dictionary<int, Passenger>();

    #region MonoBehaviour functions

    public void Start()
    {
        // Any missing renderer makes Start return before the pool is gathered and before any
        // passenger is hidden.
        if (MenCombinedSkinnedMeshRenderer == null)
        {
            TORBENIADebug.LogWarning("Men skinned mesh combiner is null.");
            return;
        }

        if (WomenCombinedSkinnedMeshRenderer == null)
        {
            TORBENIADebug.LogWarning("Women skinned mesh combiner is null.");
            return;
        }

        if (BoysCombinedSkinnedMeshRenderer == null)
        {
            TORBENIADebug.LogWarning("Boy skinned mesh combiner is null.");
            return;
        }

        MenCombinedSkinnedMeshRenderer.enabled = false;
        BoysCombinedSkinnedMeshRenderer.enabled = false;
        WomenCombinedSkinnedMeshRenderer.enabled = false;

        // Passing true includes inactive children, so the pool is found whatever state its objects
        // are in.
        _allPassengers = GetComponentsInChildren<Passenger>(true);
        DisableAllPassengers();
    }

    private void Update()
    {
        if (!_isAnimating)
        {
            return;
        }

        _elapsedTimeBetweenPassengers += Time.deltaTime;

        // With the default values, the first spawn of a run comes after just over 0.5 s, and each
        // later one comes 0.2 to 0.5 s after the previous; at most one spawn happens per frame.
        if (_elapsedTimeBetweenPassengers > _nextTimeToWaitBeforeSpawningNext)
        {
            _elapsedTimeBetweenPassengers = 0;
            _nextTimeToWaitBeforeSpawningNext = Random.Range(MinTimBetweenSpawning, MaxTimBetweenSpawning);
        }
        else
        {
            return;
        }

        AnimateNextPassenger();
    }

    #endregion

    #region Public functions

    public void StartEmbarking()
    {
        _isEmbarking = true;
        _isDisembarking = false;

        if (_embarkPathManager == null)
        {
            _embarkPathManager = NavHelper.Instance.GetSwsNavPath(NavHelper.WayPointsPath.PassengersEmbark);
            // Captured only on the first call, before any plane point has been added to the path.
            _embarkWaypoints = _embarkPathManager.waypoints;
        }

        var extraSpawnPoint = AirportManager.Instance.CurrentActivePlane.DisembarkingSpawnPoint;
        var waypoints = _embarkWaypoints.ToList();
        // Inserting at Count appends, so the plane point becomes the last waypoint and embarking
        // passengers end at the plane.
        waypoints.Insert(waypoints.Count, extraSpawnPoint);
        _embarkPathManager.waypoints = waypoints.ToArray();

        // Passengers are placed on the path's first point before the mover takes over.
        _spawnPoint = _embarkPathManager.GetPathPoints(false)[0];

        StartAnimating();
    }

    public void StartDisembarking()
    {
        _isEmbarking = false;
        _isDisembarking = true;

        if (_disembarkPathManager == null)
        {
            _disembarkPathManager = NavHelper.Instance.GetSwsNavPath(NavHelper.WayPointsPath.PassengersDisembark);
            _disembarkWaypoints = _disembarkPathManager.waypoints;
        }

        var extraSpawnPoint = AirportManager.Instance.CurrentActivePlane.DisembarkingSpawnPoint;
        var waypoints = _disembarkWaypoints.ToList();
        // Putting the plane point first makes disembarking passengers start at the plane.
        waypoints.Insert(0, extraSpawnPoint);
        _disembarkPathManager.waypoints = waypoints.ToArray();

        _spawnPoint = _disembarkPathManager.GetPathPoints(false)[0];

        StartAnimating();
    }

    public void StartBGEmbarking()
    {
        // Only the BG pair of flags is touched, so a main-mode flag set earlier stays set; the BG
        // paths are used as fetched, with no plane point added.
        _isBGEmbarking = true;
        _isBGDisembarking = false;

        if (_embarkBGPathManager == null)
        {
            _embarkBGPathManager = NavHelper.Instance.GetSwsNavPath(NavHelper.WayPointsPath.PassengersBGEmbark);
        }

        _spawnPoint = _embarkBGPathManager.GetPathPoints(false)[0];

        StartAnimating();
    }

    public void StartBGDisembarking()
    {
        _isBGEmbarking = false;
        _isBGDisembarking = true;

        if (_disembarkBGPathManager == null)
        {
            _disembarkBGPathManager = NavHelper.Instance.GetSwsNavPath(NavHelper.WayPointsPath.PassengersBGDisembark);
        }

        _spawnPoint = _disembarkBGPathManager.GetPathPoints(false)[0];

        StartAnimating();
    }

    public void ForcedStop()
    {
        _isAnimating = false;
        IsReady = true;
        DisableAllPassengers();
    }

    #endregion

    #region Private functions

    private void StartAnimating()
    {
        IsReady = false;
        _isAnimating = true;
        // Emptying the used set lets the whole pool spawn again in the new run.
        _enabledPassengers.Clear();

        _nextTimeToWaitBeforeSpawningNext = MaxTimBetweenSpawning;

        MenCombinedSkinnedMeshRenderer.enabled = true;
        BoysCombinedSkinnedMeshRenderer.enabled = true;
        WomenCombinedSkinnedMeshRenderer.enabled = true;

        // Stops an earlier run's coroutine so that it cannot end this run or hide its passengers.
        StopAllCoroutines();
        StartCoroutine(WaitThenSetPassengersReady());
    }

    private void DisableAllPassengers()
    {
        _isEmbarking = false;
        _isDisembarking = false;
        _isBGDisembarking = false;
        _isBGEmbarking = false;

        foreach (var passenger in _allPassengers)
        {
            passenger.gameObject.SetActive(false);
        }

        MenCombinedSkinnedMeshRenderer.enabled = false;
        BoysCombinedSkinnedMeshRenderer.enabled = false;
        WomenCombinedSkinnedMeshRenderer.enabled = false;
    }

    private Passenger GetRandomPassenger()
    {
        var nextIndex = 0;

        // Once every index is in the used set there is nothing left to spawn, so null is returned.
        if (_enabledPassengers.Keys.Count >= _allPassengers.Length)
        {
            return null;
        }

        // nextIndex starts at 0, so the first pick of each run is passenger 0; later picks retry
        // random indices until an unused one comes up, and one exists because the count check
        // passed.
        while (_enabledPassengers.ContainsKey(nextIndex))
        {
            nextIndex = Random.Range(0, _allPassengers.Length);
        }

        _enabledPassengers.Add(nextIndex, _allPassengers[nextIndex]);

        return _allPassengers[nextIndex];
    }

    private void AnimateNextPassenger()
    {
        var nextPassenger = GetRandomPassenger();

        if (nextPassenger == null)
        {
            TORBENIADebug.Log("No more passengers to spawn.");
            return;
        }

        nextPassenger.transform.position = _spawnPoint;
        nextPassenger.gameObject.SetActive(true);

        var passengerMover = nextPassenger.GetComponent<SWS.splineMove>();

        // These checks are not exclusive: each true flag calls SetPath again, so the last one
        // wins, and a BG flag overrides a main one when both are set.
        if (_isDisembarking)
        {
            passengerMover.SetPath(_disembarkPathManager);
        }

        if (_isEmbarking)
        {
            passengerMover.SetPath(_embarkPathManager);
        }

        if (_isBGDisembarking)
        {
            passengerMover.SetPath(_disembarkBGPathManager);
        }

        if (_isBGEmbarking)
        {
            passengerMover.SetPath(_embarkBGPathManager);
        }

        // Locking X, Z and W leaves rotation only about Y, so passengers turn without tilting.
        passengerMover.lockRotation = DG.Tweening.AxisConstraint.X | DG.Tweening.AxisConstraint.Z | DG.Tweening.AxisConstraint.W;
        // Each passenger gets its own speed, between 2 and 5 with the defaults.
        passengerMover.speed = Random.Range(PassengersMinSpeed, PassengersMaxSpeed);
        passengerMover.StartMove();
    }

    #endregion

    #region Animation functions

    private System.Collections.IEnumerator WaitThenSetPassengersReady()
    {
        // Checked once per frame, at end of frame; spawning continues until PassengersDuration
        // falls to zero or below.
        while (StellaCar.Instance.PassengersDuration > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        // Stops new spawns, while passengers already walking carry on during the ANIMATION_TIME
        // wait.
        _isAnimating = false;

        yield return new WaitForSeconds(ANIMATION_TIME);

        IsReady = true;
        DisableAllPassengers();
    }

    #endregion
}
