// Stand-in for the Unity engine's UnityEngine.AI: NavMeshAgent holds its settings and destination. There is
// no navigation mesh, so no path is ever computed: pathPending and hasPath are false, and remainingDistance
// is the straight distance to the destination; Warp moves the transform.
using System;

namespace UnityEngine.AI
{
	public enum ObstacleAvoidanceType
	{
		NoObstacleAvoidance = 0,
		MedQualityObstacleAvoidance = 2
	}

	public sealed class NavMeshAgent : Behaviour
	{
		Vector3 m_Destination;
		bool m_HasDestination;

		public float radius { get; set; } = 0.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public bool autoBraking { get; set; } = true;
		public bool autoRepath { get; set; } = true;
		public bool autoTraverseOffMeshLink { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool isStopped { get; set; }
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
		public Vector3 velocity { get; set; }

		public bool pathPending {
			get { return false; }
		}

		public bool hasPath {
			get { return false; }
		}

		public float remainingDistance {
			get {
				if (!m_HasDestination)
					return 0f;
				Vector3 p = transform.position;
				float dx = m_Destination.x - p.x, dy = m_Destination.y - p.y, dz = m_Destination.z - p.z;
				return (float)Math.Sqrt (dx * dx + dy * dy + dz * dz);
			}
		}

		public bool SetDestination (Vector3 target)
		{
			m_Destination = target;
			m_HasDestination = true;
			return true;
		}

		public void ResetPath ()
		{
			m_HasDestination = false;
		}

		public void Stop ()
		{
			isStopped = true;
		}

		public bool Warp (Vector3 newPosition)
		{
			transform.position = newPosition;
			return true;
		}
	}
}
