// Stand-in for the Unity engine's Camera and Light (UnityEngine). Camera.main is the first enabled camera
// tagged MainCamera; the conversions between world and screen are the plain perspective arithmetic of the
// camera's position, rotation and field of view over a screen of Screen.width x Screen.height pixels.
// Nothing is rendered.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;

		public int pixelWidth {
			get { return Screen.width; }
		}

		public int pixelHeight {
			get { return Screen.height; }
		}

		public static Camera main {
			get {
				foreach (Camera c in FindObjectsOfType<Camera> ()) {
					if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}

		public Vector3 WorldToScreenPoint (Vector3 position)
		{
			Vector3 p = transform.position;
			Vector3 local = Rotate (Inverse (transform.rotation), new Vector3 (position.x - p.x, position.y - p.y, position.z - p.z));
			float halfHeight = HalfHeightAt (local.z);
			float halfWidth = halfHeight * Aspect ();
			return new Vector3 (
				(local.x / halfWidth * 0.5f + 0.5f) * pixelWidth,
				(local.y / halfHeight * 0.5f + 0.5f) * pixelHeight,
				local.z);
		}

		// position.z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint (Vector3 position)
		{
			float halfHeight = HalfHeightAt (position.z);
			float halfWidth = halfHeight * Aspect ();
			Vector3 local = new Vector3 (
				(position.x / pixelWidth * 2f - 1f) * halfWidth,
				(position.y / pixelHeight * 2f - 1f) * halfHeight,
				position.z);
			Vector3 d = Rotate (transform.rotation, local);
			Vector3 p = transform.position;
			return new Vector3 (p.x + d.x, p.y + d.y, p.z + d.z);
		}

		// The ray starts at the camera and passes through the screen point.
		public Ray ScreenPointToRay (Vector3 position)
		{
			Vector3 far = ScreenToWorldPoint (new Vector3 (position.x, position.y, 1f));
			Vector3 p = transform.position;
			Vector3 d = new Vector3 (far.x - p.x, far.y - p.y, far.z - p.z);
			float len = (float)Math.Sqrt (d.x * d.x + d.y * d.y + d.z * d.z);
			return new Ray (p, new Vector3 (d.x / len, d.y / len, d.z / len));
		}

		// Distance of a world point in front of the camera, along its view direction.
		internal float DepthOf (Vector3 position)
		{
			Vector3 p = transform.position;
			return Rotate (Inverse (transform.rotation), new Vector3 (position.x - p.x, position.y - p.y, position.z - p.z)).z;
		}

		float HalfHeightAt (float depth)
		{
			return (float)Math.Tan (fieldOfView * 0.5f * Math.PI / 180.0) * depth;
		}

		float Aspect ()
		{
			return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
		}

		static Quaternion Inverse (Quaternion q)
		{
			return new Quaternion (-q.x, -q.y, -q.z, q.w);
		}

		static Vector3 Rotate (Quaternion q, Vector3 v)
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
			float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3 (
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}
	}

	public sealed class Light : Behaviour
	{
	}
}
