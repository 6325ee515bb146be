// Stand-in for the Unity engine's UI controls (UnityEngine.UI): Selectable, Button, Toggle, Slider,
// InputField and ScrollRect. They hold their state and invoke their events when code changes them or calls
// their handlers; no input is read and nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		bool m_Interactable = true;

		public bool interactable {
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		// As in Unity, a CanvasGroup above that is not interactable turns the control off too.
		public virtual bool IsInteractable ()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent) {
				var group = t.GetComponent<CanvasGroup> ();
				if (group != null && group.enabled && !group.interactable)
					return false;
			}
			return true;
		}

		public virtual void Select ()
		{
			EventSystem system = EventSystem.current;
			if (system != null)
				system.SetSelectedGameObject (gameObject);
		}

		// Selection states only tint what would be drawn; nothing is drawn here, so there is none to clear.
		protected virtual void InstantClearState ()
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent ();

		public ButtonClickedEvent onClick {
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public virtual void OnPointerClick (PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
				return;
			if (!IsActive () || !IsInteractable ())
				return;
			onClick.Invoke ();
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent ();

		public bool isOn {
			get { return m_IsOn; }
			set {
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke (value);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_MinValue;
		float m_MaxValue = 1f;
		bool m_WholeNumbers;
		float m_Value;

		public SliderEvent onValueChanged = new SliderEvent ();

		public float minValue {
			get { return m_MinValue; }
			set { m_MinValue = value; Set (m_Value); }
		}

		public float maxValue {
			get { return m_MaxValue; }
			set { m_MaxValue = value; Set (m_Value); }
		}

		public bool wholeNumbers {
			get { return m_WholeNumbers; }
			set { m_WholeNumbers = value; Set (m_Value); }
		}

		public virtual float value {
			get { return m_WholeNumbers ? Mathf.Round (m_Value) : m_Value; }
			set { Set (value); }
		}

		// Clamps to the range (rounded for whole numbers) and tells the listeners when the value changed.
		void Set (float input)
		{
			float v = Mathf.Clamp (input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers)
				v = Mathf.Round (v);
			if (m_Value == v)
				return;
			m_Value = v;
			onValueChanged.Invoke (v);
		}
	}

	public class InputField : Selectable
	{
		string m_Text = string.Empty;

		public string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public bool vertical { get; set; } = true;

		// Nothing is laid out, so the position is the one last set (0 = bottom, 1 = top).
		public float verticalNormalizedPosition { get; set; }
	}
}
