// Stand-in for the Unity engine (UnityEngine.AI): NavMesh, NavMeshAgent, NavMeshHit, NavMeshSurface with no baked nav mesh: all space counts as walkable and an agent walks straight to its destination
using System;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        internal Vector3 m_Position;

        public Vector3 position { get { return m_Position; } }
    }

    // Without nav mesh data every point is treated as on the mesh, so sampling finds the point itself.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            hit.m_Position = sourcePosition;
            return true;
        }
    }

    // Builds nothing: there is no geometry to bake here.
    public class NavMeshSurface : Behaviour
    {
        public void BuildNavMesh()
        {
        }
    }

    // Moves in a straight line toward its destination at its speed, stopping stoppingDistance short.
    // It walks once a frame from the player loop; before the loop drives it, it catches up on the time
    // passed whenever it is used.
    public class NavMeshAgent : Behaviour
    {
        private Vector3 m_Position;
        private bool m_PositionKnown;
        private Vector3 m_Destination;
        private bool m_HasPath;
        private Vector3 m_Velocity;
        private float m_LastTime;
        private bool m_Stopped;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;

        public bool isStopped
        {
            get { return m_Stopped; }
            set { CatchUp(); m_Stopped = value; }
        }

        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool hasPath { get { CatchUp(); return m_HasPath; } }
        public Vector3 velocity { get { CatchUp(); return m_Velocity; } }

        // The simulated position; while the agent drives the transform it is the transform's position.
        public Vector3 nextPosition
        {
            get
            {
                CatchUp();
                return CurrentPosition;
            }
            set { m_Position = value; m_PositionKnown = true; }
        }

        public float remainingDistance
        {
            get { CatchUp(); return m_HasPath ? (m_Destination - CurrentPosition).magnitude : 0f; }
        }

        private Vector3 CurrentPosition
        {
            get { return updatePosition || !m_PositionKnown ? transform.position : m_Position; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            CatchUp();
            m_Position = CurrentPosition;
            m_PositionKnown = true;
            m_Destination = target;
            m_HasPath = true;
            m_LastTime = Time.time;
            ComponentFrame.Walk(this);
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_Position = newPosition;
            m_PositionKnown = true;
            m_HasPath = false;
            m_Velocity = Vector3.zero;
            return true;
        }

        private void CatchUp()
        {
            if (!ComponentFrame.s_Running) Advance();
        }

        // Walks for the time since the last walk; false once there is no path left to walk.
        internal bool Advance()
        {
            float now = Time.time;
            float deltaTime = now - m_LastTime;
            m_LastTime = now;
            if (!m_HasPath) { m_Velocity = Vector3.zero; return false; }
            if (deltaTime <= 0f) return true;
            m_Velocity = Vector3.zero;
            if (!isActiveAndEnabled || m_Stopped) return true;
            Vector3 from = CurrentPosition;
            Vector3 toGoal = m_Destination - from;
            float distance = toGoal.magnitude;
            float travel = Mathf.Min(speed * deltaTime, Mathf.Max(0f, distance - stoppingDistance));
            if (travel <= 0f) return true;
            Vector3 to = from + toGoal / distance * travel;
            m_Velocity = (to - from) / deltaTime;
            m_Position = to;
            m_PositionKnown = true;
            if (updatePosition) transform.position = to;
            return true;
        }
    }
}
