// Stand-in for the Unity engine's inspector and component attributes (UnityEngine): markers with the values
// given to them; SerializeField and HideInInspector are read by the engine stand-in's field filling.
using System;

namespace UnityEngine
{
	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		public int order { get; set; }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute (string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute (float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;

		public TooltipAttribute (string tooltip)
		{
			this.tooltip = tooltip;
		}
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public readonly float height;

		public SpaceAttribute ()
		{
			height = 8f;
		}

		public SpaceAttribute (float height)
		{
			this.height = height;
		}
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TextAreaAttribute : PropertyAttribute
	{
		public readonly int minLines;
		public readonly int maxLines;

		public TextAreaAttribute ()
		{
			minLines = 3;
			maxLines = 3;
		}

		public TextAreaAttribute (int minLines, int maxLines)
		{
			this.minLines = minLines;
			this.maxLines = maxLines;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		/// <summary>
		/// Only the one-type form exists; Unity also accepts two or three types, kept in m_Type1
		/// and m_Type2.
		/// </summary>
		public RequireComponent (Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage (AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class AddComponentMenu : Attribute
	{
		public string componentMenu { get; }
		public int componentOrder { get; }

		public AddComponentMenu (string menuName)
		{
			componentMenu = menuName;
		}

		public AddComponentMenu (string menuName, int order)
		{
			componentMenu = menuName;
			componentOrder = order;
		}
	}
}
