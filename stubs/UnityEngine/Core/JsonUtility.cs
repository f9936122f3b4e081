// Stand-in for UnityEngine.JsonUtility: Unity's serialized-field rules over System.Text.Json, with serialization callbacks.
using System;
using System.Collections;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
	public static partial class JsonUtility
	{
		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return "";
			using var ms = new MemoryStream();
			using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4 })) WriteObject(w, obj, 0);
			return System.Text.Encoding.UTF8.GetString(ms.ToArray());
		}
		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var o = Serializer.NewInstance(type);
			FromJsonOverwrite(json, o);
			return o;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) throw new ArgumentException("JSON parse error: The document is empty.");
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json); } catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			using (doc) ReadObject(doc.RootElement, objectToOverwrite);
		}

		static void WriteObject(Utf8JsonWriter w, object o, int depth)
		{
			(o as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			foreach (var f in Serializer.Fields(o.GetType()))
			{
				if (!Serializer.IsSerializable(f.FieldType)) continue;
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(o), f.FieldType, depth);
			}
			w.WriteEndObject();
		}
		static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
		{
			if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
			else if (t == typeof(float)) w.WriteNumberValue((float)v);
			else if (t == typeof(double)) w.WriteNumberValue((double)v);
			else if (t == typeof(ulong)) w.WriteNumberValue((ulong)v);
			else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(v));
			else if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject(); }
			else if (t.IsArray || Serializer.IsList(t))
			{
				w.WriteStartArray();
				if (v != null) foreach (var x in (IList)v) WriteValue(w, x, Serializer.ElementType(t), depth);
				w.WriteEndArray();
			}
			else if (depth >= 10) { w.WriteStartObject(); w.WriteEndObject(); }
			else WriteObject(w, v ?? Serializer.NewInstance(t), depth + 1);
		}
		static void ReadObject(JsonElement e, object o)
		{
			if (e.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
			foreach (var f in Serializer.Fields(o.GetType()))
				if (Serializer.IsSerializable(f.FieldType) && e.TryGetProperty(f.Name, out var p)) f.SetValue(o, ReadValue(p, f.FieldType, f.GetValue(o)));
			(o as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}
		static object ReadValue(JsonElement p, Type t, object cur)
		{
			var k = p.ValueKind;
			if (t == typeof(string)) return k == JsonValueKind.String ? p.GetString() : cur;
			if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.False ? k == JsonValueKind.True : cur;
			if (t.IsEnum || t.IsPrimitive)
			{
				if (k != JsonValueKind.Number) return cur;
				if (t == typeof(float)) return (float)p.GetDouble();
				if (t == typeof(double)) return p.GetDouble();
				object n = p.TryGetInt64(out var l) ? l : (object)p.GetDouble();
				return t.IsEnum ? Enum.ToObject(t, Convert.ToInt64(n)) : Convert.ChangeType(n, t);
			}
			if (typeof(Object).IsAssignableFrom(t)) return cur;
			if (t.IsArray || Serializer.IsList(t))
			{
				if (k != JsonValueKind.Array) return cur;
				var et = Serializer.ElementType(t);
				var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(et));
				foreach (var x in p.EnumerateArray()) list.Add(ReadValue(x, et, et.IsValueType ? Activator.CreateInstance(et) : null));
				if (!t.IsArray) return list;
				var a = Array.CreateInstance(et, list.Count);
				list.CopyTo(a, 0);
				return a;
			}
			if (k != JsonValueKind.Object) return cur;
			var o = cur ?? Serializer.NewInstance(t);
			ReadObject(p, o);
			return o;
		}
	}
}
