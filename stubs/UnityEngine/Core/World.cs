// Stand-in engine core: the object world, message dispatch, lifecycle, coroutines, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
	internal static class World
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Object> assets = new List<Object>();
		internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static GameObject constructing;
		internal static int fixedSteps;
		const int PhaseUpdate = 0, PhaseFixed = 1, PhaseEnd = 2, PhaseWait = 3;
		static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
		static World() { SceneManager.ResetScenes(); LayerMask.ResetNames(); }

		internal static void Report(Exception e)
		{
			if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
			Player.Exceptions.Add(e);
			Debug.LogException(e);
		}
		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			if (methods.TryGetValue((type, name, withArg), out var m)) return m;
			for (var k = type; k != null && k != typeof(object) && m == null; k = k.BaseType)
				foreach (var c in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (c.Name != name || c.IsAbstract || c.ContainsGenericParameters) continue;
					int n = c.GetParameters().Length;
					if (n == (withArg ? 1 : 0)) { m = c; break; }
					if (n == 0 && m == null) m = c;
				}
			return methods[(type, name, withArg)] = m;
		}
		internal static bool Call(Object target, string name, object arg = null, bool withArg = false)
		{
			var m = FindMethod(target.GetType(), name, withArg);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
				// Any message method that returns an IEnumerator is started as a coroutine, and
				// one on an inactive object is skipped without a message; Unity runs only some
				// messages, such as Start, as coroutines (not Awake or Update), and logs an error
				// when starting one on an inactive object.
				if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
			}
			catch (Exception e) { Report(e); }
			return true;
		}

		internal static Component CreateComponent(GameObject go, Type t)
		{
			var prev = constructing;
			constructing = go;
			Component c;
			try { c = (Component)Activator.CreateInstance(t, true); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { constructing = prev; }
			c.go = go;
			go.comps.Add(c);
			if (c is Behaviour b) behaviours.Add(b);
			return c;
		}
		internal static Component AddComponent(GameObject go, Type t)
		{
			if (t == null || !typeof(Component).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError("AddComponent with invalid type " + t); return null; }
			if (t == typeof(Transform)) return go.transform;
			if (t == typeof(RectTransform)) return go.transform as RectTransform ?? ToRect(go);
			foreach (RequireComponent a in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var r in new[] { a.m_Type0, a.m_Type1, a.m_Type2 })
					if (r != null && !r.IsAbstract && go.GetComponent(r) == null) AddComponent(go, r);
			var c = CreateComponent(go, t);
			Serializer.FillDefaults(c);
			if (c is Behaviour b && go.activeInHierarchy) AwakeEnable(b);
			return c;
		}
		static RectTransform ToRect(GameObject go)
		{
			var old = go.transform;
			var prev = constructing;
			constructing = go;
			var rt = new RectTransform();
			constructing = prev;
			rt.go = go;
			rt.lp = old.lp; rt.lr = old.lr; rt.ls = old.ls; rt.parentT = old.parentT;
			rt.children.AddRange(old.children);
			foreach (var ch in rt.children) ch.parentT = rt;
			if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
			go.comps[0] = rt;
			old.destroyed = true;
			return rt;
		}

		internal static void AwakeEnable(Behaviour b)
		{
			if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
			if (b.destroyed || !b.go.activeInHierarchy || !b.enabledFlag || b.onEnabled) return;
			b.onEnabled = true;
			Call(b, "OnEnable");
			if (!b.started && !b.startQueued) { b.startQueued = true; pendingStart.Add(b); }
		}
		internal static void Activate(GameObject go)
		{
			foreach (var c in go.comps.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (c is Behaviour b && !b.destroyed) AwakeEnable(b);
			}
			foreach (var ch in go.transform.children.ToArray())
				if (ch.go.active && go.activeInHierarchy) Activate(ch.go);
		}
		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.comps.ToArray())
			{
				if (c is Behaviour b && b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
				if (c is MonoBehaviour m) StopCoroutines(m);
			}
			foreach (var ch in go.transform.children.ToArray()) if (ch.go.active) Deactivate(ch.go);
		}
		internal static void AddAsset(Object so)
		{
			assets.Add(so);
			Call(so, "Awake");
			Call(so, "OnEnable");
		}

		internal static void Destroy(Object obj, float t)
		{
			if ((object)obj == null || obj.destroyed) return;
			if (t > 0) timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
			else if (!obj.destroyQueued) { obj.destroyQueued = true; destroyQueue.Add(obj); }
		}
		internal static void RunDestroys()
		{
			for (int i = timedDestroys.Count - 1; i >= 0; i--)
				if (timedDestroys[i].Value <= Time.time) { Destroy(timedDestroys[i].Key, 0); timedDestroys.RemoveAt(i); }
			for (int guard = 0; destroyQueue.Count > 0 && guard < 100; guard++)
			{
				var q = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (var o in q) DestroyNow(o);
			}
		}
		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed) return;
			switch (obj)
			{
				case GameObject go:
					if (go.activeInHierarchy) Deactivate(go);
					MarkDestroyed(go);
					var p = go.transform.parentT;
					if (p != null) p.children.Remove(go.transform); else go.sceneData?.roots.Remove(go);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					if (c is Behaviour b)
					{
						if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
						if (b.awoken) Call(b, "OnDestroy");
						if (b is MonoBehaviour m) StopCoroutines(m);
						behaviours.Remove(b);
					}
					c.destroyed = true;
					c.go.comps.Remove(c);
					break;
				default:
					if (assets.Contains(obj)) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); assets.Remove(obj); }
					obj.destroyed = true;
					break;
			}
		}
		static void MarkDestroyed(GameObject go)
		{
			foreach (var c in go.comps.ToArray())
				if (c is Behaviour b)
				{
					if (b.awoken) Call(b, "OnDestroy");
					if (b is MonoBehaviour m) StopCoroutines(m);
					behaviours.Remove(b);
				}
			foreach (var ch in go.transform.children.ToArray()) MarkDestroyed(ch.go);
			foreach (var c in go.comps) c.destroyed = true;
			go.destroyed = true;
			objects.Remove(go);
		}
		internal static void DontDestroy(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			// Non-root objects are ignored silently here, whereas Unity logs a warning that
			// DontDestroyOnLoad works only for root GameObjects.
			if (go == null || go.transform.parentT != null) return;
			go.sceneData.roots.Remove(go);
			go.sceneData = SceneManager.ddol;
			go.sceneData.roots.Add(go);
		}

		internal static Object Clone(Object orig, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if ((object)orig == null || orig.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(orig is GameObject) && !(orig is Component))
			{
				var n = (Object)Serializer.NewInstance(orig.GetType());
				Serializer.CopyFields(orig, n, null, 0);
				n.name = orig.name + "(Clone)";
				if (n is ScriptableObject) AddAsset(n);
				return n;
			}
			var src = orig as GameObject ?? ((Component)orig).gameObject;
			var map = new Dictionary<Object, Object>();
			var root = CopyTree(src, null, map);
			foreach (var kv in map)
				if (kv.Key is Component c && !(c is Transform)) Serializer.CopyFields(c, kv.Value, map, 0);
			root.name = src.name + "(Clone)";
			var t = root.transform;
			if (parent != null)
			{
				t.SetParent(parent, false);
				if (worldStays && pos == null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
			}
			else if (pos == null) { t.lp = src.transform.position; t.lr = src.transform.rotation; }
			if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
			root.SetActive(src.active);
			return map[orig];
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.active = parent != null && src.active;
			if (parent != null) { go.sceneData.roots.Remove(go); go.transform.parentT = parent; parent.children.Add(go.transform); }
			var st = src.transform;
			var t = st is RectTransform ? ToRect(go) : go.transform;
			t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
			if (st is RectTransform sr && t is RectTransform r) { r.aMin = sr.aMin; r.aMax = sr.aMax; r.piv = sr.piv; r.size = sr.size; }
			map[src] = go; map[st] = t;
			foreach (var c in src.comps.ToArray())
			{
				if (c is Transform) continue;
				var n = CreateComponent(go, c.GetType());
				if (n is Behaviour b) b.enabledFlag = ((Behaviour)c).enabledFlag;
				map[c] = n;
			}
			foreach (var ch in st.children.ToArray()) CopyTree(ch.go, t, map);
			return go;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour m) { foreach (var c in coroutines) if (c.owner == m) c.done = true; }
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				bool more;
				try { more = c.routine.MoveNext(); } catch (Exception e) { Report(e); more = false; }
				if (!more || c.done) { Finish(c); return; }
				var y = c.routine.Current;
				c.ready = null; c.phase = PhaseUpdate; c.due = Time.frameCount + 1;
				switch (y)
				{
					case WaitForSeconds w: { float at = Time.time + w.seconds; c.ready = () => Time.time >= at; break; }
					case WaitForEndOfFrame _: c.phase = PhaseEnd; c.due = Time.frameCount; break;
					case WaitForFixedUpdate _: c.phase = PhaseFixed; c.due = fixedSteps + 1; break;
					case CustomYieldInstruction cy: if (!cy.keepWaiting) continue; c.ready = () => !cy.keepWaiting; break;
					case Coroutine co: if (co.done) continue; co.waiters.Add(c); c.phase = PhaseWait; break;
					case IEnumerator e: { var ch = StartCoroutine(c.owner, e); if (ch.done) continue; ch.waiters.Add(c); c.phase = PhaseWait; break; }
					case AsyncOperation op: if (op.isDone) continue; c.ready = () => op.isDone; break;
				}
				return;
			}
		}
		static void Finish(Coroutine c)
		{
			c.done = true;
			foreach (var w in c.waiters.ToArray()) if (!w.done && w.phase == PhaseWait) Step(w);
		}
		internal static void RunCoroutines(int phase)
		{
			int now = phase == PhaseFixed ? fixedSteps : Time.frameCount;
			foreach (var c in coroutines.ToArray())
			{
				if (c.done || c.phase != phase || c.due > now) continue;
				if (!c.owner || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
				if (c.ready != null && !c.ready()) continue;
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
		static void Broadcast(string message)
		{
			foreach (var b in behaviours.ToArray())
				if (b.started && b.onEnabled && !b.destroyed && FindMethod(b.GetType(), message, false) != null) Call(b, message);
		}
		static void RunStarts()
		{
			if (pendingStart.Count == 0) return;
			foreach (var b in pendingStart.ToArray())
			{
				if (b.destroyed) { pendingStart.Remove(b); continue; }
				if (!b.onEnabled || b.started) continue;
				b.started = true;
				pendingStart.Remove(b);
				Call(b, "Start");
			}
		}
		internal static void RunPendingScenes()
		{
			var ops = SceneManager.pending.ToArray();
			SceneManager.pending.Clear();
			foreach (var op in ops) op();
		}
		internal static void Frame(Action beginHooks, Action fixedHook, Action endHook)
		{
			// Objects destroyed by host calls between frames (clicks, taps) go before the next frame, as the end of the frame they belong to.
			RunDestroys();
			float udt = Player.FrameDeltaTime;
			Time.frames++;
			Time.udt = udt; Time.dt = udt * Time.scale;
			Time.t += Time.dt; Time.ut += udt; Time.real += udt;
			beginHooks();
			RunPendingScenes();
			RunStarts();
			// Unlike Unity, nothing like Time.maximumDeltaTime caps the catch-up here, so every
			// fixed step that is due runs within this frame.
			while (Time.scale > 0 && Time.ft + Time.fdt <= Time.t + 1e-5f)
			{
				Time.ft += Time.fdt;
				fixedSteps++;
				Time.inFixed = true;
				try
				{
					Broadcast("FixedUpdate");
					fixedHook();
					RunCoroutines(PhaseFixed);
				}
				finally { Time.inFixed = false; }
			}
			RunStarts();
			Broadcast("Update");
			RunCoroutines(PhaseUpdate);
			Broadcast("LateUpdate");
			Camera.RenderAll();
			// As in Unity, OnGUI runs more than once a frame: for a Layout and then a Repaint event.
			foreach (var type in new[] { EventType.Layout, EventType.Repaint })
			{
				Event.current = new Event { type = type };
				Broadcast("OnGUI");
			}
			Event.current = null;
			endHook();
			RunCoroutines(PhaseEnd);
			RunDestroys();
		}
		internal static void Clear()
		{
			// Objects are only flagged destroyed, with no OnDisable or OnDestroy calls; Unity
			// sends those messages when objects are torn down at scene unload or quit.
			foreach (var go in objects) { go.destroyed = true; foreach (var c in go.comps) c.destroyed = true; }
			foreach (var a in assets) a.destroyed = true;
			objects.Clear(); behaviours.Clear(); assets.Clear(); pendingStart.Clear(); destroyQueue.Clear(); timedDestroys.Clear();
			coroutines.Clear(); constructing = null; fixedSteps = 0;
			Time.t = Time.dt = Time.ut = Time.udt = Time.ft = Time.real = 0; Time.scale = 1; Time.fdt = 0.02f; Time.frames = 0; Time.inFixed = false;
		}
	}
}
