// Stand-in for UnityEngine.PlayerPrefs: in memory, written to StandIn.Player.PrefsFile by Save(), read back at first use.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
	public partial class PlayerPrefs
	{
		static Dictionary<string, object> data;
		internal static void Unload() => data = null;
		static Dictionary<string, object> D
		{
			get
			{
				if (data != null) return data;
				data = new Dictionary<string, object>();
				if (!File.Exists(Player.PrefsFile)) return data;
				using var doc = JsonDocument.Parse(File.ReadAllText(Player.PrefsFile));
				foreach (var p in doc.RootElement.EnumerateObject())
				{
					var kind = p.Value[0].GetString(); var v = p.Value[1];
					data[p.Name] = kind == "i" ? v.GetInt32() : kind == "f" ? v.GetSingle() : (object)v.GetString();
				}
				return data;
			}
		}
		public static void SetString(string key, string value) => D[key] = value ?? "";
		public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static bool HasKey(string key) => D.ContainsKey(key);
		public static void DeleteKey(string key) => D.Remove(key);
		/// <summary>
		/// Unlike Unity, which writes to the platform's preference store, this writes every key to
		/// Player.PrefsFile as a JSON object of [kind, value] arrays.
		/// </summary>
		public static void Save()
		{
			var dir = Path.GetDirectoryName(Path.GetFullPath(Player.PrefsFile));
			Directory.CreateDirectory(dir);
			using var s = File.Create(Player.PrefsFile);
			using var w = new Utf8JsonWriter(s);
			w.WriteStartObject();
			foreach (var kv in D)
			{
				w.WriteStartArray(kv.Key);
				if (kv.Value is int i) { w.WriteStringValue("i"); w.WriteNumberValue(i); }
				else if (kv.Value is float f) { w.WriteStringValue("f"); w.WriteNumberValue(f); }
				else { w.WriteStringValue("s"); w.WriteStringValue((string)kv.Value); }
				w.WriteEndArray();
			}
			w.WriteEndObject();
		}
	}
}
