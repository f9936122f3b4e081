using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Extension methods shared across the game. They sit in the global namespace, so every file
/// reaches them without a using.
/// </summary>
public static class MyExtensions
{
	/// <summary>
	/// Fisher-Yates shuffle of the array in place.
	/// </summary>
	public static void Shuffle<T>(this System.Random rng, T[] array)
	{
		for (int n = array.Length - 1; n > 0; n--)
		{
			int k = rng.Next(n + 1);
			T temp = array[n];
			array[n] = array[k];
			array[k] = temp;
		}
	}

	public static Vector2 ToVector2(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	/// <summary>
	/// A copy of the vector with y replaced.
	/// </summary>
	public static Vector3 SetY(this Vector3 v, float y)
	{
		v.y = y;
		return v;
	}

	/// <summary>
	/// The set bits of the mask by name, for logs.
	/// </summary>
	public static string GetString(this InputManagement.InputConstraints constraints)
	{
		return constraints.Get().ToString();
	}

	/// <summary>
	/// A copy without the control characters the fonts cannot draw; line breaks and tabs are
	/// kept. A null string throws.
	/// </summary>
	public static string RemoveIllegalCharacters(this string text)
	{
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			if (!char.IsControl(c) || c == '\n' || c == '\t')
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Adds an entry for the event type whose callback hands the pointer data on to the action.
	/// </summary>
	public static void AddListener(this EventTrigger trigger, EventTriggerType triggerType, UnityAction<PointerEventData> action)
	{
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = triggerType;
		entry.callback.AddListener((data) => { action(data as PointerEventData); });
		trigger.triggers.Add(entry);
	}

	public static void RemoveAllListeners(this EventTrigger trigger)
	{
		trigger.triggers.Clear();
	}
}
