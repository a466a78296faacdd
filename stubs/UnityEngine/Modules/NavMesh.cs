// Stand-in for the Unity engine (UnityEngine.NavMeshAgent, NavMeshObstacle, NavMesh, NavMeshHit, ObstacleAvoidanceType; and
// UnityEngine.AI.NavMeshPathStatus): there is no baked navigation mesh, so the whole world is walkable and every path is the
// straight line to the destination. An agent walks that line at its speed each frame, turning toward it at its angular speed;
// inside its stopping distance it brakes (slowing evenly) and comes to rest at the destination, as an auto-braking agent does.
using System;
using UnityEngine.AI;

namespace UnityEngine
{
    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 destinationValue;
        bool hasPathValue;
        bool stopped;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool updateRotation { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public Vector3 velocity { get; set; }

        // The direction and speed the agent wants to move at along its path.
        public Vector3 desiredVelocity
        {
            get
            {
                if (!hasPathValue || stopped) return Vector3.zero;
                Vector3 to = destinationValue - transform.position;
                return to.magnitude <= stoppingDistance ? Vector3.zero : to.normalized * speed;
            }
        }

        public Vector3 destination
        {
            get => hasPathValue ? destinationValue : transform.position;
            set => SetDestination(value);
        }

        public bool hasPath => hasPathValue;
        // Paths are straight lines, computed at once.
        public bool pathPending => false;
        public bool isPathStale => false;
        public NavMeshPathStatus pathStatus => NavMeshPathStatus.PathComplete;
        // Without a baked mesh every enabled, active agent stands on walkable ground.
        public bool isOnNavMesh => isActiveAndEnabled;

        public float remainingDistance => hasPathValue ? Vector3.Distance(transform.position, destinationValue) : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            destinationValue = target;
            hasPathValue = true;
            return true;
        }

        // Clearing the path also lifts a Stop (the game's Stop, ResetPath, SetDestination sequence relies on it).
        public void ResetPath()
        {
            hasPathValue = false;
            stopped = false;
            velocity = Vector3.zero;
        }

        // Stop halts the agent on its path; the path is kept.
        public void Stop()
        {
            stopped = true;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            hasPathValue = false;
            velocity = Vector3.zero;
            return true;
        }

        // The agent's step for this frame.
        void Update()
        {
            if (!hasPathValue || stopped)
            {
                velocity = Vector3.zero;
                return;
            }
            float dt = Time.deltaTime;
            Vector3 position = transform.position;
            Vector3 to = destinationValue - position;
            float distance = to.magnitude;
            if (distance < 1e-4f)
            {
                velocity = Vector3.zero;
                hasPathValue = false;
                return;
            }

            // Inside the stopping distance the agent brakes evenly: its speed falls with the square root of the distance left.
            float currentSpeed = distance < stoppingDistance ? speed * (float)Math.Sqrt(distance / stoppingDistance) : speed;
            Vector3 direction = to / distance;
            float travel = Mathf.Min(currentSpeed * dt, distance);
            transform.position = position + direction * travel;
            velocity = dt > 0f ? direction * (travel / dt) : Vector3.zero;

            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);

            if (Vector3.Distance(transform.position, destinationValue) < 1e-4f)
            {
                // End of the path: the agent arrived and has no path left.
                transform.position = destinationValue;
                hasPathValue = false;
                velocity = Vector3.zero;
            }
        }
    }

    public sealed class NavMeshObstacle : Behaviour { }

    public static class NavMesh
    {
        // Without a baked mesh every point is on walkable ground: the sample is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit(sourcePosition);
            return true;
        }
    }

    public struct NavMeshHit
    {
        readonly Vector3 point;
        internal NavMeshHit(Vector3 position) { point = position; }
    }

    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
}
