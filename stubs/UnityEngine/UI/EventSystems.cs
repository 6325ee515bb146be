// Stand-in for the Unity engine's UnityEngine.EventSystems: UIBehaviour (base of the UI components), the
// EventSystem (current one, drag threshold, selected object), pointer event data and the pointer handler
// interfaces. No input is read here: pointer handlers run only when code calls them.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake () { }
		protected virtual void OnEnable () { }
		protected virtual void Start () { }
		protected virtual void OnDisable () { }
		protected virtual void OnDestroy () { }

		public virtual bool IsActive ()
		{
			return isActiveAndEnabled;
		}
	}

	public class EventSystem : UIBehaviour
	{
		// Enabled event systems, oldest first; the first is the current one, as in Unity.
		static readonly List<EventSystem> systems = new List<EventSystem> ();

		public int pixelDragThreshold = 10;

		GameObject selected;

		public static EventSystem current {
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		public GameObject currentSelectedGameObject {
			get { return selected; }
		}

		public void SetSelectedGameObject (GameObject selected)
		{
			this.selected = selected;
		}

		protected override void OnEnable ()
		{
			base.OnEnable ();
			if (!systems.Contains (this))
				systems.Add (this);
		}

		protected override void OnDisable ()
		{
			systems.Remove (this);
			base.OnDisable ();
		}
	}

	public class BaseEventData
	{
		protected readonly EventSystem m_EventSystem;

		public BaseEventData (EventSystem eventSystem)
		{
			m_EventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public InputButton button { get; set; }

		public PointerEventData (EventSystem eventSystem) : base (eventSystem)
		{
		}
	}

	public interface IEventSystemHandler { }

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter (PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit (PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown (PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp (PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick (PointerEventData eventData);
	}
}
