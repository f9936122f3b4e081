// Stand-in for RotaryHeart SerializableDictionary: a dictionary kept in two serialized lists, so JsonUtility and Instantiate copy it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RotaryHeart.Lib.SerializableDictionary
{
	[Serializable]
	public class SerializableDictionaryBase<TKey, TValue> : ISerializationCallbackReceiver
	{
		[SerializeField] List<TKey> keys = new List<TKey>();
		[SerializeField] List<TValue> values = new List<TValue>();


		public TValue this[TKey key]
		{
			get
			{
				int i = IndexOf(key);
				if (i < 0) throw new KeyNotFoundException("The given key '" + key + "' was not present in the dictionary.");
				return values[i];
			}
			set
			{
				int i = IndexOf(key);
				if (i < 0)
				{
					keys.Add(key);
					values.Add(value);
				}
				else values[i] = value;
			}
		}

		public bool ContainsKey(TKey key)
		{
			return IndexOf(key) >= 0;
		}

		public void Add(TKey key, TValue value)
		{
			if (ContainsKey(key)) throw new ArgumentException("An item with the same key has already been added. Key: " + key);
			keys.Add(key);
			values.Add(value);
		}

		public bool Remove(TKey key)
		{
			int i = IndexOf(key);
			if (i < 0) return false;
			keys.RemoveAt(i);
			values.RemoveAt(i);
			return true;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			for (int i = 0; i < keys.Count; i++)
			{
				yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
			}
		}

		/// <summary>
		/// Keys are found by a linear List.IndexOf scan using Equals, so a null key is looked up or
		/// added like any other; RotaryHeart's class goes through a .NET Dictionary, which throws
		/// ArgumentNullException for a null key.
		/// </summary>
		int IndexOf(TKey key)
		{
			return keys.IndexOf(key);
		}

		public void OnBeforeSerialize() { }

		public void OnAfterDeserialize()
		{
			keys ??= new List<TKey>();
			values ??= new List<TValue>();
			while (values.Count < keys.Count) values.Add(default);
			if (values.Count > keys.Count) values.RemoveRange(keys.Count, values.Count - keys.Count);
		}
	}
}
