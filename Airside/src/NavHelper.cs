using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SWS;

/// <summary>
/// Helper for navigation waypoints and help for the different objects in the scene.
/// </summary>
public class NavHelper : MonoBehaviour
{
    /// <summary>
    /// This is public and is not used in this file.
    /// </summary>
    public const float STOPPING_DISTANCE_BUFFER_FACTOR = 0.75f;
    public const int POINTS_BETWEEN_WAYPOINTS = 4;

    public enum NavTarget
    {
        /// <summary>
        /// Values are matched to child object names through Enum.Parse in Awake. Renaming a member
        /// breaks the scene objects that carry that name.
        /// </summary>
        None = 0,

        LiftyParked = 1,
        ShiftyParked = 2,
        SwiftyParked = 3,
        HerculesParked = 4,
        StellaParked = 5,
        FrankParked = 6,
        TrunkParked = 7,
        GallonParked = 8,

        RogerInControlTower = 9,

        TrunkNextToWorkshopDoorPosition_old = 10,
        TrunkInWarehousePosition_old = 11,
        AndyNextToWorkshopLiftPosition_old = 12,
        AndyInOfficePosition_old = 13,
        AndyNextToWorkshopDoor_old = 14,
        AndyNextToControlTowerLiftPosition_old = 15,
        AndyInControlTowerPosition_old = 16,
        AndyOnAirfield_old = 17,
        AndyInWarehousePosition_old = 18,
        AndyInWorkshopPosition_old = 19,

        GallonParked_old = 20,
        GallonNextToPlane_old = 21,

        AndyTrunkAnchorPoint_old = 22,

        StellaBreakOnRunwayPoint_old = 23,

        TillyInWarehouse = 24,
        TillyPartsStock = 25,
        TillyPart0 = 26,
        TillyPart1 = 27,
        TillyPart2 = 28,
        TillyPart3 = 29,
        TillyPart4 = 30,
        TillyPart5 = 31,

        JumboOnAirfield = 32,
        HerculesOnAirfield = 33
    }

    /// <summary>
    /// Member names must match BezierPathManager object names exactly. From BaggagesInWarehouse1
    /// on, values follow on implicitly from 46. Inserting a member in the middle shifts every later
    /// number and any serialized value.
    /// </summary>
    public enum WayPointsPath
    {
        None = 0,                           

        // > When vehicle is requested by player
        HerculesGarageToInteraction = 1,
        // > When Hercules reaches interaction point
        HerculesInteractionToAirfield = 2,
        // > When vehicle is requested by player
        StellaGarageToInteraction = 3,
        // > When Stella reaches interaction point
        StellaInteractionToBreakingSpot = 4,
        // > When player has landed OR after Stella breaking sequence
        StellaInteractionToGarage = 5,
        // > Path between ladder and boarding gate, players are going towards the plane
        PassengersDisembark = 6,
        // > Path along the plane, players are going towards the ladders
        PassengersEmbark = 7,
        // > Path for the players running in the airport when they have missed the plane embark         
        PassengersBGEmbark = 8,
        // > Path for the players running in the airport when they are meeting Jumbo on the airfield
        PassengersBGDisembark = 9,
        // > When vehicle is requested by player
        LiftyGarageToInteraction = 10,
        // > When Lifty reaches interaction point
        LiftyInteractionToWarehouse = 11,
        // > When vehicle is requested by player
        FrankGarageToInteraction = 12,
        // > When Frank reaches interaction point
        FrankInteractionToGarage = 13,

        ShiftyParkedInWarehouse = 14,
        SwiftyParkedInWarehouse = 15,

        AndyOfficeToWorkshopDoor = 16,
        AndyWorkshopDoorToOffice = 17,

        AndyOfficeToControlTowerLift = 18,
        AndyControlTowerLiftToBinoculars = 19,
        AndyControlTowerBinocularsToLift = 20,
        AndyControlTowerLiftToOffice = 21,

        FrankInteractionToBreakingPoint = 22,
        GallonInteractionToBreakingPoint = 23,

        TrunkGarageToWorkshopDoorPosition = 24,
        TrunkWorkshopDoorToGaragePosition = 25,
        TrunkWorkshopToPlanePosition = 26,
        TrunkPlaneToWorkshopPosition = 27,

        TrunkWorkshopToHelpStellaPosition = 28,
        TrunkWorkshopToHelpGallonPosition = 29,
        TrunkWorkshopToHelpFrankPosition = 30,
        TrunkWorkshopToHelpLSSAirfieldPosition = 31,
        TrunkWorkshopToHelpLSSWarehousePosition = 32,
        TrunkHelpStellaToWorkshopPosition = 33,
        TrunkHelpGallonToWorkshopPosition = 34,
        TrunkHelpFrankToWorkshopPosition = 35,
        TrunkHelpLSSAirfieldToWorkshopPosition = 36,
        TrunkHelpLSSWarehouseToWorkshopPosition = 37,

        TillyWarehouseToFixFrank = 38,
        TillyWarehouseToFixLSS = 39,
        TillyWarehouseToFixStella = 40,
        TillyWarehouseToFixGallon = 41,
        
        TillyFixFrankToWarehouse = 42,
        TillyFixLSSToWarehouse = 43,
        TillyFixStellaToWarehouse = 44,
        TillyFixGallonToWarehouse = 45,




        GallonInteractionToGarage = 46,
        BaggagesInWarehouse1,
        LiftyInteractionToWorkshop,
        LiftyWorkshopToFuel,
        HerculesAirfieldToTakeOff,
        HerculesTakeOffToGarage,
        GallonGarageToInteraction,
        StellaBreakingPointToGarage,
        GallonBreakingPointToGarage,
        FrankBreakingPointToGarage,
        BaggagesInWarehouse2,
        LiftyFuelToWarehouse,
        ShiftyReturnToWarehouse,
        SwiftyReturnToWarehouse,

        LiftyToMaintenanceLift,


        SwiftyShiftyParkedWorkshop,
        
        

    }

    /// <summary>
    /// These maps are filled once in Awake from children and keyed by enum.
    /// </summary>
    private readonly Dictionary<NavTarget, Transform> _navTargets = new Dictionary<NavTarget, Transform>();
    private readonly Dictionary<WayPointsPath, BezierPathManager> _swsNavPaths = new Dictionary<WayPointsPath, BezierPathManager>();

    private static NavHelper _instance;
    public static NavHelper Instance
    {
        get {return _instance;}
    }

    private void Awake()
    {
        // The last NavHelper to Awake becomes the instance. Nothing clears it on destroy.
        _instance = this;

        // Initialize nav targets
        var targets = GetComponentsInChildren<TORBENIAWayPoint>();
        foreach (var target in targets)
        {
            // Enum.Parse throws on a child name that is not a member, and Add throws on duplicate
            // names. Either one aborts the rest of the setup.
            var navTarget = (NavTarget) Enum.Parse(typeof (NavTarget), target.name);
            _navTargets.Add(navTarget, target.transform);
        }

        // Initialize Navigation Paths
        var swsNavPaths = GetComponentsInChildren<BezierPathManager>();
        foreach (var swsNavPath in swsNavPaths)
        {
            var navPath = (WayPointsPath) Enum.Parse(typeof (WayPointsPath), swsNavPath.name);
            _swsNavPaths.Add(navPath, swsNavPath);
        }
    }

    /// <summary>
    /// Renderers and colliders are only editing helpers. Start strips them so the markers are
    /// invisible and have no collision at runtime.
    /// </summary>
    private void Start()
    {
        var meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var meshRenderer in meshRenderers)
        {
            Destroy(meshRenderer);
        }
        var meshColliders = GetComponentsInChildren<Collider>();
        foreach (var meshCollider in meshColliders)
        {
            Destroy(meshCollider);
        }
    }

    /// <summary>
    /// Gets SWS navigation path based on path key.
    /// </summary>
    /// <param name="wayPointsPath">NavPath key to be returned.</param>
    /// <returns>Nav path object associated with provided key.</returns>
    public BezierPathManager GetSwsNavPath(WayPointsPath wayPointsPath)
    {
        // An unknown key logs an error and returns null, so callers must handle null.
        if (_swsNavPaths.ContainsKey(wayPointsPath))
        {
            return _swsNavPaths[wayPointsPath];
        }

        TORBENIADebug.LogError(string.Format("No path available for {0}.", wayPointsPath.ToString()));
        return null;
    }

    /// <summary>
    /// Gets the right nav transform for the required nav target.
    /// </summary>
    /// <param name="navTarget">The NavTarget to be returned.</param>
    /// <returns>Transform of the required NavTarget.</returns>
    public Transform GetNavTransform(NavTarget navTarget)
    {
        // This behaves like GetSwsNavPath: a missing key logs an error and returns null.
        if (_navTargets.ContainsKey(navTarget))
        {
            return _navTargets[navTarget];
        }

        TORBENIADebug.LogError(string.Format("No waypoint available for {0}.", navTarget.ToString()));
        return null;
    }

    /// <summary>
    /// Sets the destination for a given NavMeshAgent.
    /// </summary>
    /// <param name="navMeshAgent">The NavMeshAgent to have a destination set.</param>
    /// <param name="targetPosition">The desired destination of the NavMeshAgent.</param>
    /// <param name="movementDelay">Movement delay before the destination is set.</param>
    public void SetDestination(NavMeshAgent navMeshAgent, Vector3 targetPosition, float movementDelay = 0)
    {
        StartCoroutine(StartMovementDelayed(navMeshAgent, targetPosition, movementDelay));
    }

    /// <summary>
    /// Warps a given NavMeshAgent to specified position.
    /// </summary>
    /// <param name="navMeshAgent">The NavMeshAgent to have a destination set.</param>
    /// <param name="targetPosition">The desired destination of the NavMeshAgent.</param>
    /// <param name="movementDelay">Movement delay before the destination is set.</param>
    public void SetWarpTo(NavMeshAgent navMeshAgent, Vector3 targetPosition, float movementDelay = 0)
    {
        StartCoroutine(StartWarpDelayed(navMeshAgent, targetPosition, movementDelay));
    }

    /// <summary>
    /// Initiates the destination move with a 'start' delay (0 if not specified).
    /// </summary>
    /// <param name="navMeshAgent">The NavMeshAgent to be delayed.</param>
    /// <param name="targetPosition">The desired destination of the NavMeshAgent.</param>
    /// <param name="movementDelay"> Movement delay before the destination is set.</param>
    private IEnumerator StartMovementDelayed(NavMeshAgent navMeshAgent, Vector3 targetPosition, float movementDelay)
    {
        yield return new WaitForSeconds(movementDelay);
        // The agent can be disabled or off the mesh by the time the delay ends. In that case the
        // move is skipped silently.
        if (navMeshAgent.isOnNavMesh && navMeshAgent.isActiveAndEnabled)
        {
            var validWaypoint = navMeshAgent.SetDestination(targetPosition);
            if (!validWaypoint)
            {
                TORBENIADebug.LogError(string.Format("NavHelper.SetDestination() - {0} is invalid on {1}.", targetPosition, navMeshAgent.gameObject.name));
            }
        }
    }

    /// <summary>
    /// Initiates the warp to set position with a 'start' delay (0 if not specified).
    /// </summary>
    /// <param name="navMeshAgent">The NavMeshAgent to be warped.</param>
    /// <param name="targetPosition">The desired destination (position) of the NavMeshAgent.</param>
    /// <param name="movementDelay"> Movement delay before the warp is set.</param>
    private IEnumerator StartWarpDelayed(NavMeshAgent navMeshAgent, Vector3 targetPosition, float movementDelay)
    {
        yield return new WaitForSeconds(movementDelay);
        // The same guard applies to warping. A skipped warp logs nothing.
        if (navMeshAgent.isOnNavMesh && navMeshAgent.isActiveAndEnabled)
        {
            var validWaypoint = navMeshAgent.Warp(targetPosition);
            if (!validWaypoint)
            {
                TORBENIADebug.LogError(string.Format("NavHelper.StartWarpDelayed() - {0} is invalid on {1}.", targetPosition, navMeshAgent.gameObject.name));
            }
        }
    }

}
