// Stand-in for Unity's serializer rules: which fields are serialized, default filling, deep copies for Instantiate.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	internal static class Serializer
	{
		static readonly Assembly stubs = typeof(Serializer).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsStub(FieldInfo f) => f.DeclaringType.Assembly == stubs;
		static bool CoreBase(Type k) => k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour) || k == typeof(MonoBehaviour)
			|| k == typeof(ScriptableObject) || k == typeof(Transform) || k == typeof(RectTransform) || k == typeof(GameObject);
		internal static FieldInfo[] Fields(Type t)
		{
			if (cache.TryGetValue(t, out var r)) return r;
			var chain = new List<Type>();
			for (var k = t; k != null && k != typeof(object) && k != typeof(ValueType) && !CoreBase(k); k = k.BaseType) chain.Insert(0, k);
			var list = new List<FieldInfo>();
			foreach (var k in chain)
				foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (IsStub(f) || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && IsSerializable(f.FieldType))) list.Add(f);
				}
			return cache[t] = list.ToArray();
		}
		internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray || IsList(t)) { var e = ElementType(t); return (!t.IsArray || t.GetArrayRank() == 1) && !e.IsArray && !IsList(e) && IsSerializable(e); }
			if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return Marked(t) || (t.IsValueType && t.Assembly == stubs);
		}
		static bool Marked(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;
		static bool IsSerialClass(Type t) => t.IsClass && !t.IsArray && !IsList(t) && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && IsSerializable(t);

		internal static object NewInstance(Type t)
		{
			var c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void FillDefaults(object o) => Fill(o, new List<Type> { o.GetType() });
		static void Fill(object o, List<Type> stack)
		{
			// Filling stops once seven types are on the stack, so more deeply nested objects are
			// not filled; Unity's limit on nested serialized classes is ten levels.
			if (stack.Count > 6) return;
			foreach (var f in Fields(o.GetType()))
			{
				if (IsStub(f)) continue;
				var ft = f.FieldType;
				var v = f.GetValue(o);
				if (v == null)
				{
					if (ft == typeof(string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
					else if (IsList(ft)) v = Activator.CreateInstance(ft);
					else if (IsSerialClass(ft) && !stack.Contains(ft)) v = NewInstance(ft);
					else continue;
					f.SetValue(o, v);
				}
				if (IsSerialClass(ft) && !stack.Contains(v.GetType()))
				{
					stack.Add(v.GetType());
					Fill(v, stack);
					stack.RemoveAt(stack.Count - 1);
				}
			}
		}

		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			(src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
			(dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}
		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map != null && map.TryGetValue(o, out var n) ? n : o;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 10) return v;
			if (v is Array a)
			{
				if (a.Rank != 1) return a.Clone();
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (IsList(t))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (var x in (IList)v) r.Add(Copy(x, map, depth + 1));
				return r;
			}
			if (t.Assembly == typeof(object).Assembly || v is Delegate || !(Marked(t) || t.IsValueType)) return v;
			var c = t.IsValueType ? RuntimeHelpers.GetObjectValue(v) : NewInstance(t);
			CopyFields(v, c, map, depth + 1);
			return c;
		}
	}
}
