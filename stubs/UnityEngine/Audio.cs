// Stand-in for UnityEngine.AudioSource: plays its clip for the clip's length on the real-time
// clock (audio ignores Time.timeScale, as in Unity), looping or stopping at the end.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		AudioClip m_clip;
		bool m_playing, m_paused;

		public AudioClip clip
		{
			get { return m_clip; }
			set { if (value != m_clip) Stop(); m_clip = value; }
		}
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public bool mute { get; set; }
		public float time { get; private set; }
		public bool isPlaying { get { return m_playing && !m_paused; } }

		public void Play()
		{
			time = 0;
			m_paused = false;
			m_playing = m_clip != null;
		}
		public void Stop() { m_playing = m_paused = false; time = 0; }
		public void Pause() { m_paused = m_playing; }
		public void UnPause() { m_paused = false; }

		void Update()
		{
			if (!isPlaying) return;
			time += Time.unscaledDeltaTime;
			if (time < m_clip.length) return;
			if (loop && m_clip.length > 0) time %= m_clip.length;
			else Stop();
		}
	}
}

// The game imports UnityEngine.Audio but uses nothing from it; this keeps the namespace there.
namespace UnityEngine.Audio
{
	internal static class Names { }
}
