// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject: lifecycle state, coroutines, Invoke.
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
		public string tag { get => go.tag; set => go.tag = value; }
		public bool CompareTag(string tag) => go.CompareTag(tag);
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public Component[] GetComponents(Type type) => go.GetComponents(type);
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, null, options);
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
		public Coroutine StartCoroutine(string methodName)
		{
			var m = World.FindMethod(GetType(), methodName, false);
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var c in World.coroutines) if (c.owner == this && c.routine == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopAllCoroutines() => World.StopCoroutines(this);
		public void Invoke(string methodName, float time) => World.invokes.Add(new World.Invocation { owner = this, method = methodName, at = Time.time + time, rate = -1 });
		public void InvokeRepeating(string methodName, float time, float repeatRate) => World.invokes.Add(new World.Invocation { owner = this, method = methodName, at = Time.time + time, rate = repeatRate });
		public void CancelInvoke() => World.invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => World.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
		public bool IsInvoking(string methodName) => World.invokes.Exists(i => i.owner == this && i.method == methodName);
		public static void print(object message) => Debug.Log(message);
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
