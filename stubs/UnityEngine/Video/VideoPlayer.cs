// Stand-in for UnityEngine.Video.VideoPlayer: a movie is prepared as soon as its url is set and
// plays as a placeholder of a fixed length (2 s at 30 fps) on game time, counting frames. Nothing
// is decoded or drawn, so the file the url names may be a blank placeholder.
using System.Collections.Generic;

namespace UnityEngine.Video
{
	public enum VideoAudioOutputMode { AudioSource }
	public enum VideoAspectRatio { Stretch }

	public class VideoPlayer : Behaviour
	{
		internal const float FrameRate = 30f, Length = 2f;
		string m_url;
		bool m_playing, m_paused;
		float m_time;
		int m_end_frame = -1;
		internal Dictionary<ushort, AudioSource> m_audio_targets = new Dictionary<ushort, AudioSource>();
		internal Dictionary<ushort, bool> m_audio_tracks = new Dictionary<ushort, bool>();

		public string url
		{
			get { return m_url; }
			set
			{
				m_url = value;
				m_playing = m_paused = false;
				m_time = 0;
				m_end_frame = -1;
				frame = -1;
				isPrepared = !string.IsNullOrEmpty(value);
			}
		}
		public bool isLooping { get; set; }
		public bool isPrepared { get; private set; }
		/// <summary>True while playing, and for the frame after the last one of a movie that ended.</summary>
		public bool isPlaying { get { return m_playing && !m_paused && (m_end_frame < 0 || Time.frameCount <= m_end_frame + 1); } }
		public long frame { get; private set; } = -1;
		public ulong frameCount { get { return isPrepared ? (ulong)(Length * FrameRate) : 0; } }
		public RenderTexture targetTexture { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public VideoAspectRatio aspectRatio { get; set; }
		public ushort controlledAudioTrackCount { get; set; }

		public void EnableAudioTrack(ushort trackIndex, bool enabled) { m_audio_tracks[trackIndex] = enabled; }
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { m_audio_targets[trackIndex] = source; }

		/// <summary>Goes on after a pause; a stopped or ended movie starts again from its first frame.</summary>
		public void Play()
		{
			if (!isPrepared) return;
			if (!m_playing || m_end_frame >= 0) { m_time = 0; frame = 0; m_end_frame = -1; }
			m_playing = true;
			m_paused = false;
		}
		public void Pause() { m_paused = m_playing; }
		/// <summary>Stops; frame keeps its value (the last one) until the next Play.</summary>
		public void Stop() { m_playing = m_paused = false; m_time = 0; m_end_frame = -1; }

		void Update()
		{
			if (!m_playing || m_paused) return;
			if (m_end_frame >= 0)
			{
				if (Time.frameCount > m_end_frame + 1) m_playing = false;
				return;
			}
			m_time += Time.deltaTime;
			if (m_time >= Length)
			{
				if (isLooping) m_time %= Length;
				else { frame = (long)frameCount; m_end_frame = Time.frameCount; return; }
			}
			frame = (long)(m_time * FrameRate);
		}
	}
}
