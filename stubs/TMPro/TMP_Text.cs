// Stand-in for TextMeshPro: text, colour, size and a plain monospace text info (characterCount = text with rich-text tags stripped).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public struct Extents
	{
		public Vector2 min, max;
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index, lineNumber;
		public bool isVisible;
		public Vector3 topLeft, bottomLeft, topRight, bottomRight;
	}

	public struct TMP_LineInfo
	{
		public int characterCount, firstCharacterIndex, lastCharacterIndex;
		public Extents lineExtents;
	}

	public class TMP_TextInfo
	{
		public int characterCount, lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		static readonly Regex Tags = new Regex(@"<[^<>\s][^<>]*>");

		protected string m_text = "";
		[NonSerialized] TMP_TextInfo m_textInfo;
		[NonSerialized] bool m_dirty = true;
		public float fontSize = 36f;
		public int maxVisibleCharacters = 99999;
		public bool richText = true;

		public virtual string text
		{
			get => m_text;
			set { m_text = value ?? ""; m_dirty = true; }
		}

		public TMP_TextInfo textInfo
		{
			get { if (m_dirty || m_textInfo == null) ForceMeshUpdate(); return m_textInfo; }
		}

		public void SetText(string sourceText, bool syncTextInputBox = true) { text = sourceText; }

		public TMP_TextInfo GetTextInfo(string text)
		{
			SetText(text);
			return textInfo;
		}

		public void ForceMeshUpdate()
		{
			// Any angle-bracketed run is stripped as a tag, whereas TextMeshPro removes only tags
			// it recognises and shows unknown ones as text.
			string s = richText ? Tags.Replace(m_text, "") : m_text;
			TMP_TextInfo info = m_textInfo ??= new TMP_TextInfo();
			RectTransform rt = GetComponent<RectTransform>();
			// Each glyph is fontSize/2 wide and each line is fontSize tall, and lines break only
			// at '\n' (36 gives 18 by 36); TextMeshPro takes metrics from the font asset and wraps
			// words.
			float x0 = 0f, y0 = 0f, w = fontSize * 0.5f, h = fontSize;
			if (rt != null) { Rect r = rt.rect; x0 = r.xMin; y0 = r.yMax; }
			var chars = new TMP_CharacterInfo[s.Length];
			var lines = new List<TMP_LineInfo>();
			int line = 0, first = 0;
			float x = x0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				float top = y0 - line * h, bottom = top - h, cw = c == '\n' ? 0f : w;
				chars[i] = new TMP_CharacterInfo
				{
					character = c, index = i, lineNumber = line, isVisible = !char.IsWhiteSpace(c),
					topLeft = new Vector3(x, top, 0f), bottomLeft = new Vector3(x, bottom, 0f),
					topRight = new Vector3(x + cw, top, 0f), bottomRight = new Vector3(x + cw, bottom, 0f)
				};
				x += cw;
				if (c == '\n' || i == s.Length - 1)
				{
					lines.Add(new TMP_LineInfo
					{
						characterCount = i - first + 1, firstCharacterIndex = first, lastCharacterIndex = i,
						lineExtents = new Extents { min = new Vector2(x0, bottom), max = new Vector2(x, top) }
					});
					line++;
					first = i + 1;
					x = x0;
				}
			}
			info.characterCount = s.Length;
			info.characterInfo = chars;
			info.lineCount = lines.Count;
			info.lineInfo = lines.ToArray();
			m_dirty = false;
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
