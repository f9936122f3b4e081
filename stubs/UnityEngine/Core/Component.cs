// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject: lifecycle state, coroutines.
using System;
using System.Collections;
using StandIn;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject go;
		public Component() { go = World.constructing; }
		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public bool CompareTag(string tag) => go.CompareTag(tag);
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
	}

	public partial class Behaviour : Component
	{
		internal bool enabledFlag = true, awoken, onEnabled, started, startQueued;
		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (!awoken || destroyed || !go.activeInHierarchy) return;
				if (value) World.AwakeEnable(this);
				else if (onEnabled) { onEnabled = false; World.Call(this, "OnDisable"); }
			}
		}
		public bool isActiveAndEnabled => enabledFlag && onEnabled && !destroyed;
	}

	public partial class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
			return World.StartCoroutine(this, routine);
		}
	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serializer.FillDefaults(so);
			World.AddAsset(so);
			return so;
		}
	}
}
