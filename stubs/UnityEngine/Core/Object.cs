// Stand-in for UnityEngine.Object: identity, names, destroyed-equals-null, Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public partial class Object
	{
		static int nextId;
		readonly int id;
		string objName = "";
		internal bool destroyed, destroyQueued;

		public Object() { id = ++nextId; }
		public string name
		{
			get => this is Component c ? c.gameObject?.name : objName;
			set { if (this is Component c) c.gameObject.name = value; else objName = value ?? ""; }
		}
		public int GetInstanceID() => id;
		public override int GetHashCode() => id;
		public override bool Equals(object other)
		{
			var o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return Same(this, o);
		}
		static bool Same(Object a, Object b)
		{
			bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator ==(Object x, Object y) => Same(x, y);
		public static bool operator !=(Object x, Object y) => !Same(x, y);
		public static implicit operator bool(Object exists) => !Same(exists, null);
		public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

		public static Object Instantiate(Object original) => World.Clone(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => World.Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => World.Clone(original, parent, false, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		public static void Destroy(Object obj, float t = 0f) => World.Destroy(obj, t);
		public static void DontDestroyOnLoad(Object target) => World.DontDestroy(target);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T), includeInactive), o => (T)o);
		public static Object FindObjectOfType(Type type) { var a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
		public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
		{
			var r = new List<Object>();
			foreach (var go in World.objects)
			{
				if (!includeInactive && !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) r.Add(go);
				foreach (var c in go.comps) if (type.IsInstanceOfType(c)) r.Add(c);
			}
			foreach (var a in World.assets) if (type.IsInstanceOfType(a)) r.Add(a);
			return r.ToArray();
		}
	}
}
