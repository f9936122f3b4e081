// Stand-in for UnityEngine's TextAnchor, TextGenerator and UICharInfo: a plain monospace layout of UI.Text characters.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public struct UICharInfo
	{
		public Vector2 cursorPos;
		public float charWidth;
	}

	public sealed class TextGenerator
	{
		readonly List<UICharInfo> chars = new List<UICharInfo>();

		public UICharInfo[] GetCharactersArray() { return chars.ToArray(); }

		internal void Populate(string text, int fontSize)
		{
			chars.Clear();
			// Every glyph is fontSize/2 wide here; Unity measures the font.
			float w = fontSize * 0.5f, x = 0f, y = 0f;
			foreach (char c in text ?? "")
			{
				chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = c == '\n' ? 0f : w });
				if (c == '\n') { x = 0f; y -= fontSize; }
				else x += w;
			}
		}
	}
}
