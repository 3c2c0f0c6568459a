// Stand-in for UnityEngine.Animator and ParticleSystem. There are no animation clips: a state that
// is played runs for a fixed half second of unscaled time (menus animate while the game is paused
// with timeScale 0); its normalized time keeps counting past 1. Particles are not drawn; a played system only
// records that it plays.
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
	}

	public class Animator : Behaviour
	{
		internal const float StateLength = 0.5f;
		internal string m_state = "";
		float m_time;

		public void Play(string stateName) { Play(stateName, -1); }
		public void Play(string stateName, int layer) { m_state = stateName; m_time = 0; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { normalizedTime = m_time / StateLength, length = StateLength };
		}

		void Update() { m_time += Time.unscaledDeltaTime; }
	}

	public class ParticleSystem : Component
	{
		internal bool m_playing;
		public void Play(bool withChildren) { m_playing = true; }
	}
}
