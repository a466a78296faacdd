/*
 * Checks that passengers leave the landed plane through its own door, walk the airfield paths and
 * are all gone before the flow reports that Stella's disembark or embark is done. BuildAirfield
 * runs only once the Airfield scene loads, so the fields it sets stay null until the test travels
 * there. It lays out two Bezier paths under a nav object and puts five passengers under the
 * scene's PassengersController. When Stella's state changes, the passenger controller puts the
 * active plane's door at the start of the disembark path and at the end of the embark path, and
 * the asserts compare against that.
 */
using System.Linq;
using SWS;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Airport
{
    /// <summary>Passengers leave and board the plane on the airfield while Stella's door is open.</summary>
    [Collection("Engine")]
    public class PassengersTests : GameTest
    {
        /// <summary>
        /// Found in the loaded scene rather than created, so the Airfield scene must already hold a
        /// PassengersController.
        /// </summary>
        PassengersController _passengers;
        BezierPathManager _disembarkPath;
        BezierPathManager _embarkPath;

        // The airfield's passenger paths (terminal to stand and back) and the crowd of passengers.
        void BuildAirfield()
        {
            GameObject nav = new GameObject("AirfieldNav");
            nav.AddComponent<NavHelper>();
            // Disembark runs from z=20 to z=40 and embark runs back the other way; each path's
            // points are given in walking order.
            _disembarkPath = Path(nav, NavHelper.WayPointsPath.PassengersDisembark, new Vector3(0, 0, 20), new Vector3(0, 0, 40));
            _embarkPath = Path(nav, NavHelper.WayPointsPath.PassengersEmbark, new Vector3(0, 0, 40), new Vector3(0, 0, 20));
            // The passengers are made children of this controller so that Walking can find them.
            _passengers = UnityEngine.Object.FindObjectOfType<PassengersController>();
            for (int i = 0; i < 5; i++)
            {
                GameObject passenger = Game.Child(_passengers.gameObject, "Passenger" + i);
                passenger.AddComponent<Passenger>();
                passenger.AddComponent<splineMove>();
            }
        }

        /// <summary>
        /// Creates one child per point, named Point0, Point1 and so on in array order, before
        /// adding BezierPathManager, so the points already exist when the manager's Awake runs.
        /// </summary>
        static BezierPathManager Path(GameObject nav, NavHelper.WayPointsPath name, params Vector3[] points)
        {
            GameObject path = Game.Child(nav, name.ToString());
            for (int i = 0; i < points.Length; i++)
            {
                Game.Child(path, "Point" + i).transform.position = points[i];
            }
            return path.AddComponent<BezierPathManager>();
        }

        /// <summary>
        /// GetComponentsInChildren skips inactive objects by default, so this holds only the
        /// passengers currently out on a path; it is empty once they have all arrived.
        /// </summary>
        Passenger[] Walking => _passengers.GetComponentsInChildren<Passenger>();

        [Fact]
        public void PassengersWalkFromEachPlanesDoorAndBoardItAgain()
        {
            // The two doors sit at opposite local offsets (+5 and -5 on x), so each plane's door
            // position is distinct.
            Plane jumboPrefab = AirportGame.PlanePrefab("Jumbo", GameConstants.PlanePhotonId.Plane01, 1);
            jumboPrefab.DisembarkingSpawnPoint.localPosition = new Vector3(5, 0, 0);
            Plane cargoPrefab = AirportGame.PlanePrefab("Cargo", GameConstants.PlanePhotonId.Plane02, 1);
            cargoPrefab.DisembarkingSpawnPoint.localPosition = new Vector3(-5, 0, 0);
            AirportManager.Instance.PlanePrefabs = new[] { jumboPrefab, cargoPrefab };
            Game.AddToRoom(SceneConstants.Scene.Airfield, BuildAirfield);
            Game.NewGuestIntoRoom();
            Game.TravelTo(SceneConstants.Scene.Airfield);
            AirportManager airport = AirportManager.Instance;
            Plane jumbo = airport.Planes[0];
            Assert.True(World.WaitUntil(() => jumbo.CurrentPlaneState == PlaneState.Landed, 20f));

            // Stella opens the door: passengers come out one by one from the plane's door.
            StellaCar.Instance.UpdateStellaState(StellaState.DisembarkingPassengers);
            World.Wait(1f);
            Assert.NotEmpty(Walking);
            Assert.Equal(jumbo.DisembarkingSpawnPoint, _disembarkPath.waypoints[0]);
            // Stella's 30 s of passengers, 30 s more for the last to arrive, then the plane reports.
            AirportGame.Fast(64f);
            Assert.Empty(Walking);
            Assert.True(airport.AirportFlowStateInstance.HasFlag(AirportFlowState.StellaDisembarkReady));

            StellaCar.Instance.UpdateStellaState(StellaState.EmbarkingPassengers);
            World.Wait(1f);
            Assert.NotEmpty(Walking);
            Assert.Equal(jumbo.DisembarkingSpawnPoint, _embarkPath.waypoints.Last());
            AirportGame.Fast(64f);
            Assert.Empty(Walking);
            Assert.True(airport.AirportFlowStateInstance.HasFlag(AirportFlowState.StellaEmbarkReady));

            // Next visit, the other plane: its passengers start at its own door and pass no other.
            StellaCar.Instance.UpdateStellaState(StellaState.ParkedInGarage);
            // Sending the jumbo off and fast-forwarding 300 s brings the next plane, at index 1,
            // in to land.
            airport.UpdateActivePlaneState(PlaneState.ReadyForTakeoff);
            World.Wait(9f);
            AirportGame.Fast(300f);
            Plane cargo = airport.Planes[1];
            Assert.True(World.WaitUntil(() => cargo.CurrentPlaneState == PlaneState.Landed, 5f));
            StellaCar.Instance.UpdateStellaState(StellaState.DisembarkingPassengers);
            World.Wait(1f);
            // The cargo door takes the jumbo's place at the head of the path. Only three points
            // remain, so the jumbo's door is not left in the path.
            Assert.Equal(new[] { cargo.DisembarkingSpawnPoint.position, new Vector3(0, 0, 20), new Vector3(0, 0, 40) },
                _disembarkPath.waypoints.Select(w => w.position));
        }
    }
}
