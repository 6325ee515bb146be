// Stand-in for the Unity engine's physics (UnityEngine): Physics.Raycast hits nothing (there are no colliders
// in a world that is not simulated) but the collider of the object the host taps in that frame (EngineHost.Tap),
// when its layer is in the mask; Collider, SphereCollider and Rigidbody hold what is set on them;
// RaycastHit and ForceMode as in Unity.
namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; set; }
	}

	public static class Physics
	{
		internal static Collider tapped;

		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit ();
			if (tapped == null || Time.frameCount != Input.tapFrame || !tapped.gameObject.activeInHierarchy || (layerMask & (1 << tapped.gameObject.layer)) == 0)
				return false;
			hitInfo = new RaycastHit { collider = tapped, point = tapped.transform.position };
			return true;
		}

		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit ();
			return false;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class SphereCollider : Collider
	{
	}

	// Nothing is simulated: a force only changes the velocity held (mass 1, one physics step for Force and
	// Acceleration); nothing moves the body.
	public sealed class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;

		public void AddForce (Vector3 force)
		{
			AddForce (force, ForceMode.Force);
		}

		public void AddForce (Vector3 force, ForceMode mode)
		{
			if (isKinematic)
				return;
			float k = mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? 1f : Time.fixedDeltaTime;
			Vector3 v = velocity;
			velocity = new Vector3 (v.x + force.x * k, v.y + force.y * k, v.z + force.z * k);
		}
	}
}
