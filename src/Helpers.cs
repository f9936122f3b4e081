using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// Shared static helpers: assertions, constraint bit masks, enum listing, parsing and the
/// camera, canvas and timeline conversions used across the game.
/// </summary>
public static class Helpers
{
	/// <summary>
	/// Logs an error when the condition is false; execution goes on.
	/// </summary>
	public static void Assert(bool condition)
	{
		if (!condition)
		{
			Debug.LogError("Assertion failed");
		}
	}

	public static void BitSet(ref InputManagement.InputConstraints.ConstraintTypeEnum mask, InputManagement.InputConstraints.ConstraintTypeEnum bits)
	{
		mask |= bits;
	}

	/// <summary>
	/// True when any of the given bits is set.
	/// </summary>
	public static bool BitIsSet(InputManagement.InputConstraints.ConstraintTypeEnum mask, InputManagement.InputConstraints.ConstraintTypeEnum bits)
	{
		return (mask & bits) != 0;
	}

	public static void BitUnset(ref InputManagement.InputConstraints.ConstraintTypeEnum mask, InputManagement.InputConstraints.ConstraintTypeEnum bits)
	{
		mask &= ~bits;
	}

	/// <summary>
	/// Every value of the enum, negative ones included.
	/// </summary>
	public static List<T> EnumGetIterator<T>() where T : struct, Enum
	{
		return Enum.GetValues(typeof(T)).Cast<T>().ToList();
	}

	/// <summary>
	/// Parses with the invariant culture, so "0.5" reads the same on every system language. Text
	/// that is not a number gives 0.
	/// </summary>
	public static float FloatParse(string s)
	{
		float result;
		float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
		return result;
	}

	static readonly Dictionary<SystemLanguage, string> isoCodes = new Dictionary<SystemLanguage, string>
	{
		{ SystemLanguage.Italian, "IT" }, { SystemLanguage.English, "EN" }, { SystemLanguage.French, "FR" }, { SystemLanguage.German, "DE" },
		{ SystemLanguage.Spanish, "ES" }, { SystemLanguage.Portuguese, "PT" }, { SystemLanguage.Dutch, "NL" }, { SystemLanguage.Russian, "RU" },
		{ SystemLanguage.Polish, "PL" }, { SystemLanguage.Chinese, "ZH" }, { SystemLanguage.ChineseSimplified, "ZH" }, { SystemLanguage.ChineseTraditional, "ZH" },
		{ SystemLanguage.Japanese, "JA" }, { SystemLanguage.Korean, "KO" }, { SystemLanguage.Turkish, "TR" }, { SystemLanguage.Greek, "EL" },
	};

	/// <summary>
	/// ISO 639-1 code of the language in upper case. Languages not listed give "EN", so the
	/// result is never empty.
	/// </summary>
	public static string Get2LetterISOCodeFromSystemLanguage(SystemLanguage lang)
	{
		string code;
		return isoCodes.TryGetValue(lang, out code) ? code : "EN";
	}

	/// <summary>
	/// Height of the camera view in world units at the transform's depth: twice the orthographic
	/// size, or 2 * distance * tan(fov / 2) with the distance along the camera's forward axis.
	/// </summary>
	public static float GetCameraConstantScaleSize(Camera cam, Transform t)
	{
		if (cam.orthographic)
		{
			return cam.orthographicSize * 2f;
		}
		float dist = Vector3.Dot(t.position - cam.transform.position, cam.transform.forward);
		return 2f * dist * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
	}

	/// <summary>
	/// The clip of any track that starts after fromTime: the earliest one in closest mode,
	/// otherwise the latest one. Null when no clip starts later.
	/// </summary>
	public static TimelineClip GetNextClipInTimeline(PlayableDirector director, double fromTime, bool closestTimeMode = true)
	{
		TimelineClip result = null;
		foreach (PlayableBinding playableBinding in director.playableAsset.outputs)
		{
			TrackAsset track = playableBinding.sourceObject as TrackAsset;
			if (track == null) continue;
			foreach (TimelineClip clip in track.GetClips())
			{
				if (clip.start > fromTime && (result == null || (closestTimeMode ? clip.start < result.start : clip.start > result.start)))
				{
					result = clip;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// World position of a UI.Text character cursor. The generator lays out in pixels, so the
	/// position is scaled back by the canvas scale factor into the text's local space.
	/// </summary>
	public static Vector3 UiTextCharGetWorldPosition(RectTransform rt, TextGenerator gen, Vector3 charCursorPos)
	{
		Canvas canvas = rt.GetComponentInParent<Canvas>();
		float scale = (canvas != null && canvas.scaleFactor > 0f) ? canvas.scaleFactor : 1f;
		return rt.TransformPoint(charCursorPos / scale);
	}

	/// <summary>
	/// Projects a world point onto the canvas plane and returns it as a world position, so that
	/// it can be compared with the positions of the canvas' own elements.
	/// </summary>
	public static Vector3 WorldToUISpace(Canvas canvas, Vector3 worldPos)
	{
		Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
		Vector3 screenPos = cam != null ? cam.WorldToScreenPoint(worldPos) : worldPos;
		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, screenPos, cam, out localPos);
		return canvas.transform.TransformPoint(localPos);
	}
}
