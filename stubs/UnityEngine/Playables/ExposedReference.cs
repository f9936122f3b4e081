// Stand-in for UnityEngine exposed references: PropertyName, IExposedPropertyTable, ExposedReference<T>.
using System;

namespace UnityEngine
{
	public struct PropertyName : IEquatable<PropertyName>
	{
		string id;
		public PropertyName(string name) { id = name ?? ""; }
		public static implicit operator PropertyName(string name) => new PropertyName(name);
		public bool Equals(PropertyName other) => (id ?? "") == (other.id ?? "");
		public override bool Equals(object obj) => obj is PropertyName p && Equals(p);
		public override int GetHashCode() => (id ?? "").GetHashCode();
		public static bool operator ==(PropertyName a, PropertyName b) => a.Equals(b);
		public static bool operator !=(PropertyName a, PropertyName b) => !a.Equals(b);
		public override string ToString() => id ?? "";
	}

	public interface IExposedPropertyTable
	{
		void SetReferenceValue(PropertyName id, Object value);
		Object GetReferenceValue(PropertyName id, out bool idValid);
		void ClearReferenceValue(PropertyName id);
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
