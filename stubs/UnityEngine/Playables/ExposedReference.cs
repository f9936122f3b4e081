// Stand-in for UnityEngine exposed references: PropertyName, IExposedPropertyTable, ExposedReference<T>.
using System;

namespace UnityEngine
{
	/// <summary>
	/// This stub keeps and compares the name string itself, where Unity's PropertyName holds an
	/// integer id.
	/// </summary>
	public struct PropertyName : IEquatable<PropertyName>
	{
		string id;
		public PropertyName(string name) { id = name ?? ""; }
		public static implicit operator PropertyName(string name) => new PropertyName(name);
		public bool Equals(PropertyName other) => (id ?? "") == (other.id ?? "");
		public override bool Equals(object obj) => obj is PropertyName p && Equals(p);
		public override int GetHashCode() => (id ?? "").GetHashCode();
		public override string ToString() => id ?? "";
	}

	public interface IExposedPropertyTable
	{
		Object GetReferenceValue(PropertyName id, out bool idValid);
	}

	[Serializable]
	public struct ExposedReference<T> where T : Object
	{
		public PropertyName exposedName;
		public Object defaultValue;

		public T Resolve(IExposedPropertyTable resolver)
		{
			if (resolver != null)
			{
				var obj = resolver.GetReferenceValue(exposedName, out bool valid);
				if (valid)
				{
					return obj as T;
				}
			}
			return defaultValue as T;
		}
	}
}
