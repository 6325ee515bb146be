// Stand-in for the Unity engine's UI graphics (UnityEngine.UI): Graphic, Text and Image hold their text,
// colour, sprite and fill; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		Color m_Color = Color.white;
		// The colour a cross-fade ends at: in Unity it tints the canvas renderer, not Graphic.color.
		Color m_CrossFadeColor = Color.white;

		public virtual Color color {
			get { return m_Color; }
			set { m_Color = value; }
		}

		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}

		// Nothing is drawn, so the fade ends at once at its target.
		public virtual void CrossFadeColor (Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			if (!useAlpha)
				targetColor.a = m_CrossFadeColor.a;
			m_CrossFadeColor = targetColor;
		}
	}

	public class Text : Graphic
	{
		string m_Text = string.Empty;

		public virtual string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
	}

	public class Image : Graphic
	{
		Sprite m_Sprite;
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;

		public Sprite sprite {
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// Reads back the sprite shown: the override when there is one, else the sprite.
		public Sprite overrideSprite {
			get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount {
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01 (value); }
		}
	}
}
