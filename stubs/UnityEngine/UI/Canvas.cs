// Stand-in for the Unity engine's canvas types (UnityEngine): Canvas with its sorting and camera settings,
// RenderMode, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter, RectOffset and RectTransformUtility. They
// hold what is set on them; nothing is laid out or drawn.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;

		// Canvases are never laid out here, so there is nothing to bring up to date.
		public static void ForceUpdateCanvases ()
		{
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class CanvasRenderer : Component
	{
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid (Vector2 sp, Camera eventCamera);
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset ()
		{
		}

		public RectOffset (int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public sealed class RectTransformUtility
	{
		// The screen point is taken onto the rect's plane (through the camera when there is one, else
		// straight, as for an overlay canvas) and measured from the rect's pivot in its own scale.
		public static bool ScreenPointToLocalPointInRectangle (RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 pivot = rect.position;
			Vector3 world;
			if (cam == null)
				world = new Vector3 (screenPoint.x, screenPoint.y, pivot.z);
			else
				world = cam.ScreenToWorldPoint (new Vector3 (screenPoint.x, screenPoint.y, cam.DepthOf (pivot)));
			Vector3 scale = rect.localScale;
			localPoint = new Vector2 (
				scale.x != 0f ? (world.x - pivot.x) / scale.x : 0f,
				scale.y != 0f ? (world.y - pivot.y) / scale.y : 0f);
			return true;
		}
	}
}
