// Stand-in host part for media: resets audio state and builds clips, animator controllers, sprites and materials.
using UnityEngine;

namespace StandIn
{
	public static partial class Player
	{
		static partial void ResetMedia()
		{
			AudioListener.pause = false;
			AudioListener.volume = 1;
			Random.InitState(0);
		}
		public static AudioClip MakeAudioClip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
		public static AnimationClip MakeAnimationClip(string name, float length) => new AnimationClip { name = name, m_Length = length };
		public static RuntimeAnimatorController MakeAnimatorController(string name) => new RuntimeAnimatorController { name = name };
		public static void AddAnimatorState(RuntimeAnimatorController c, string state, string tag = "", float length = 0, string next = null) => c.states.Add(new RuntimeAnimatorController.State { name = state, tag = tag, length = length, next = next });
		public static void AddAnimatorTrigger(RuntimeAnimatorController c, string trigger, string toState, string fromState = null) => c.transitions.Add(new RuntimeAnimatorController.Transition { trigger = trigger, to = toState, from = fromState });
		public static Sprite MakeSprite(string name, int width = 64, int height = 64)
		{
			Sprite s = Sprite.Create(new Texture2D(width, height) { name = name }, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
			s.name = name;
			return s;
		}
		public static Material MakeMaterial(string name, bool hasColor = true)
		{
			Material m = new Material(Shader.Find("Standard")) { name = name };
			if (hasColor)
				m.color = Color.white;
			return m;
		}
	}
}
