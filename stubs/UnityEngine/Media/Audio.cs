// Stand-in for UnityEngine audio: AudioSource (plays in real time, frozen by AudioListener.pause), AudioClip, AudioListener.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public partial class AudioClip : Object
	{
		int m_Samples, m_Frequency;
		/// <summary>
		/// Channels and stream are dropped here; Unity keeps the channel count on the clip.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
		public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0;
	}

	public partial class AudioListener : Behaviour
	{
		public static bool pause;
		public static float volume = 1;
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float pitch = 1;
		public float spatialBlend;
		public AudioRolloffMode rolloffMode;
		public float minDistance = 1;
		public float maxDistance = 500;
		public float spread;
		[SerializeField] float m_Volume = 1;
		[NonSerialized] bool m_Playing, m_Paused;
		[NonSerialized] float m_Time;
		public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
		public bool isPlaying => m_Playing && !m_Paused;
		public float time
		{
			get => m_Time;
			set => m_Time = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length);
		}
		public void Play() { if (clip == null) return; m_Playing = true; m_Paused = false; m_Time = 0; }
		public void Stop() { m_Playing = false; m_Paused = false; m_Time = 0; }
		void OnEnable() { if (playOnAwake && clip != null) Play(); }
		void OnDisable() { Stop(); }
		void Update()
		{
			if (!m_Playing || m_Paused || AudioListener.pause || clip == null)
				return;
			m_Time += Time.unscaledDeltaTime * pitch;
			float len = clip.length;
			if (m_Time >= len)
			{
				if (loop && len > 0)
					m_Time %= len;
				else
					Stop();
			}
		}
	}
}

namespace UnityEngine.Audio
{
	public partial class AudioMixerGroup : Object
	{
	}
}

namespace UnityEngine.Animations
{
	[Flags]
	public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
