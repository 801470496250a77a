// Stand-in for the Unity engine: the inspector and component attributes the scripts carry.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public sealed class HideInInspector : Attribute
	{
	}

	public abstract class PropertyAttribute : Attribute
	{
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public TooltipAttribute(string tooltip)
		{
		}
	}

	// AddComponent adds the required component first when the object lacks it.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type m_type;

		public RequireComponent(Type requiredComponent)
		{
			m_type = requiredComponent;
		}
	}

	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}
}
