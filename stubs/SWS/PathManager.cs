// Stand-in for Simple Waypoint System (SWS.PathManager and SWS.BezierPathManager): a named path of
// waypoint transforms; the bezier path subdivides each segment into path points by its pathDetail.
using System.Collections.Generic;
using UnityEngine;

namespace SWS
{
    /// <summary>A path through waypoints, in order. Without an assigned array the child transforms are the waypoints.</summary>
    public class PathManager : MonoBehaviour
    {
        private Transform[] _waypoints;

        public Transform[] waypoints
        {
            get
            {
                if (_waypoints != null && _waypoints.Length > 0) return _waypoints;
                var children = new Transform[transform.childCount];
                for (int i = 0; i < children.Length; i++) children[i] = transform.GetChild(i);
                return children;
            }
            set { _waypoints = value; }
        }

        /// <summary>The positions a mover passes, world space (or local to each waypoint's parent).</summary>
        public virtual Vector3[] GetPathPoints(bool local = false)
        {
            Transform[] wps = waypoints;
            var points = new Vector3[wps.Length];
            for (int i = 0; i < wps.Length; i++) points[i] = local ? wps[i].localPosition : wps[i].position;
            return points;
        }

        /// <summary>How many path points lie from one waypoint to the next.</summary>
        internal virtual int PointsPerSegment => 1;
    }

    /// <summary>One waypoint of a bezier path.</summary>
    public class BezierPoint
    {
        public Transform wp;
    }

    /// <summary>
    /// A path whose segments are cut into pathDetail * 10 steps each, so with the game's detail of 0.5
    /// waypoint k is path point 5k. Segments run straight from waypoint to waypoint (no control handles).
    /// </summary>
    public class BezierPathManager : PathManager
    {
        // The game's paths are set up with 0.5; its actions warn about any other value.
        public float pathDetail = 0.5f;

        public List<BezierPoint> bPoints
        {
            get
            {
                var list = new List<BezierPoint>();
                foreach (Transform t in waypoints) list.Add(new BezierPoint { wp = t });
                return list;
            }
        }

        internal override int PointsPerSegment => Mathf.Max(1, Mathf.RoundToInt(pathDetail * 10f));

        public override Vector3[] GetPathPoints(bool local = false)
        {
            Vector3[] wps = base.GetPathPoints(local);
            if (wps.Length < 2) return wps;
            int steps = PointsPerSegment;
            var points = new List<Vector3> { wps[0] };
            for (int i = 0; i < wps.Length - 1; i++)
                for (int s = 1; s <= steps; s++)
                    points.Add(Vector3.Lerp(wps[i], wps[i + 1], (float)s / steps));
            return points.ToArray();
        }
    }
}
