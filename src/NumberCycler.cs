using System.Collections.Generic;

/// <summary>
/// Global counters, one a key, shared by every caller: each Get returns the key's current index
/// and moves it on by one, wrapping at count.
/// </summary>
public static class NumberCycler
{
	static readonly Dictionary<object, int> counters = new Dictionary<object, int>();

	public static int Get<T>(T key, int count)
	{
		int index;
		counters.TryGetValue(key, out index);
		index %= count;
		counters[key] = (index + 1) % count;
		return index;
	}
}
