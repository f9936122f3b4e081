// Stand-in for UnityEngine.GameObject: components, activation, tags, layers, messages.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool active = true;
		internal SceneData sceneData;
		string tagName = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			World.CreateComponent(this, typeof(Transform));
			sceneData = SceneManager.NewObjectScene();
			sceneData.roots.Add(this);
			World.objects.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

		public Transform transform => (Transform)comps[0];
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag here, and CompareTag just compares strings; Unity
		/// rejects a tag that is not defined in the tag manager, throwing on set and reporting an
		/// error from CompareTag.
		/// </summary>
		public string tag { get => tagName; set => tagName = value; }
		public int layer { get; set; }
		public bool activeSelf => active;
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.parentT) if (!t.gameObject.active) return false;
				return !destroyed;
			}
		}
		public bool CompareTag(string tag) => tagName == tag;
		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			bool now = activeInHierarchy;
			if (was == now) return;
			if (now) World.Activate(this); else World.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType) => World.AddComponent(this, componentType);
		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() { var r = new List<T>(); Collect(this, typeof(T), r); return r.ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var r = new List<T>(); Down(this, typeof(T), includeInactive, r); return r.ToArray(); }
		public T GetComponentInParent<T>(bool includeInactive = false) { var a = GetComponentsInParent<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var r = new List<T>();
			for (var t = transform; t != null; t = t.parentT) if (includeInactive || t.gameObject.activeInHierarchy) Collect(t.gameObject, typeof(T), r);
			return r.ToArray();
		}
		static void Collect<T>(GameObject go, Type type, List<T> r) { foreach (var c in go.comps) if (type.IsInstanceOfType(c)) r.Add((T)(object)c); }
		static void Down<T>(GameObject go, Type type, bool inactive, List<T> r)
		{
			Collect(go, type, r);
			foreach (var ch in go.transform.children) if (inactive || ch.gameObject.activeSelf) Down(ch.gameObject, type, inactive, r);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			if (activeInHierarchy) foreach (var c in comps.ToArray()) if (c is MonoBehaviour && !c.destroyed) any |= World.Call(c, methodName, value, true);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public static GameObject Find(string name)
		{
			// Compares the whole name only; Unity's GameObject.Find also treats a name containing
			// '/' as a path through the hierarchy.
			foreach (var go in World.objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}
}
