// Stand-in for Simple Waypoint System (SWS.splineMove and SWS.bezierMove): a mover walks its path's
// points over frames at its speed (units per second), turning to face its way, and raises
// OnFinishedPathAction at the end of the path.
using System;
using DG.Tweening;
using UnityEngine;

namespace SWS
{
    /// <summary>What splineMove and bezierMove share: walking a path in Update.</summary>
    public abstract class PathMover : MonoBehaviour
    {
        public float speed = 5f;
        /// <summary>Path point to start from.</summary>
        public int startPoint;
        /// <summary>The last waypoint reached.</summary>
        public int currentPoint;
        /// <summary>Walk from where the mover stands to the start point first, instead of jumping there.</summary>
        public bool moveToPath;

        /// <summary>Raised once when the mover reaches the end of its path.</summary>
        public event Action OnFinishedPathAction;

        private Vector3[] _points;
        private int _target;
        private int _perSegment = 1;
        private bool _moving;
        private bool _paused;
        private float _pauseLeft;

        protected abstract PathManager Path { get; }
        protected virtual AxisConstraint LockedAxes => AxisConstraint.None;

        public void StartMove()
        {
            PathManager path = Path;
            if (path == null)
            {
                Debug.LogWarning(name + " has no path to move on.");
                return;
            }
            _points = path.GetPathPoints();
            _perSegment = path.PointsPerSegment;
            if (_points.Length == 0)
            {
                Debug.LogWarning(name + ": path " + path.name + " has no waypoints.");
                return;
            }
            int start = Mathf.Clamp(startPoint, 0, _points.Length - 1);
            currentPoint = start / _perSegment;
            if (moveToPath)
            {
                _target = start;
            }
            else
            {
                transform.position = _points[start];
                _target = start + 1;
            }
            _paused = false;
            _moving = true;
        }

        public void Stop()
        {
            _moving = false;
            _paused = false;
        }

        public void ResetToStart()
        {
            Stop();
            currentPoint = 0;
            PathManager path = Path;
            if (path != null)
            {
                Vector3[] points = path.GetPathPoints();
                if (points.Length > 0) transform.position = points[0];
            }
        }

        /// <summary>Holds the mover; 0 seconds holds it until Resume.</summary>
        public void Pause(float seconds = 0f)
        {
            _paused = true;
            _pauseLeft = seconds;
        }

        public void Resume()
        {
            _paused = false;
        }

        private void Update()
        {
            if (!_moving) return;
            if (_paused)
            {
                if (_pauseLeft <= 0f) return;
                _pauseLeft -= Time.deltaTime;
                if (_pauseLeft > 0f) return;
                _paused = false;
            }

            float step = speed * Time.deltaTime;
            while (_moving && step > 0f)
            {
                if (_target >= _points.Length)
                {
                    Finish();
                    return;
                }
                Vector3 position = transform.position;
                Vector3 toTarget = _points[_target] - position;
                float distance = toTarget.magnitude;
                Face(toTarget);
                if (distance > step)
                {
                    transform.position = position + toTarget / distance * step;
                    return;
                }
                transform.position = _points[_target];
                step -= distance;
                currentPoint = _target / _perSegment;
                _target++;
            }
            if (_moving && _target >= _points.Length) Finish();
        }

        private void Finish()
        {
            _moving = false;
            OnFinishedPathAction?.Invoke();
        }

        private void Face(Vector3 direction)
        {
            if (direction.sqrMagnitude < 1e-8f) return;
            Vector3 current = transform.eulerAngles;
            Vector3 wanted = Quaternion.LookRotation(direction).eulerAngles;
            AxisConstraint locked = LockedAxes;
            if ((locked & AxisConstraint.X) != 0) wanted.x = current.x;
            if ((locked & AxisConstraint.Y) != 0) wanted.y = current.y;
            if ((locked & AxisConstraint.Z) != 0) wanted.z = current.z;
            transform.eulerAngles = wanted;
        }
    }

    /// <summary>Moves along a PathManager, one path point per waypoint.</summary>
    public class splineMove : PathMover
    {
        public PathManager pathContainer;
        public AxisConstraint lockRotation;

        protected override PathManager Path => pathContainer;
        protected override AxisConstraint LockedAxes => lockRotation;

        public void SetPath(PathManager newPath)
        {
            Stop();
            pathContainer = newPath;
        }
    }

    /// <summary>Moves along a BezierPathManager's subdivided points; currentPoint counts waypoints.</summary>
    public class bezierMove : PathMover
    {
        public BezierPathManager pathContainer;

        protected override PathManager Path => pathContainer;

        public void SetPath(BezierPathManager newPath)
        {
            Stop();
            pathContainer = newPath;
        }
    }
}
