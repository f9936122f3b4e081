// Stand-in for UnityEngine attributes and small enums/interfaces: metadata only.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)] public partial class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public partial class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public partial class RequireComponent : Attribute
	{
		/// <summary>
		/// m_Type2 is never set, because only the one-type and two-type constructors exist here;
		/// Unity's RequireComponent also takes three types.
		/// </summary>
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
	}
	public partial class PropertyAttribute : Attribute { }
	public partial class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	public partial class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	public partial class MultilineAttribute : PropertyAttribute { public readonly int lines; public MultilineAttribute() { lines = 3; } }
	[AttributeUsage(AttributeTargets.Class)]
	public partial class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
	[AttributeUsage(AttributeTargets.Class)] public partial class ExecuteInEditMode : Attribute { }

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public partial class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
