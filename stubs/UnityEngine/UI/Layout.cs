// Stand-in for the Unity engine's UI layout and canvas helpers (UnityEngine.UI): HorizontalLayoutGroup,
// CanvasScaler and GraphicRaycaster hold their settings; nothing is laid out, scaled or ray-cast.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class HorizontalLayoutGroup : UIBehaviour
	{
		RectOffset m_Padding = new RectOffset ();

		public RectOffset padding {
			get { return m_Padding; }
			set { m_Padding = value; }
		}

		public float spacing { get; set; }
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2 (800f, 600f);
		public float matchWidthOrHeight { get; set; }
	}

	public class GraphicRaycaster : UIBehaviour
	{
	}
}
