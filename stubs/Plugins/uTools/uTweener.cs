// Stand-in for the uTools tween plug-in: a tweener moves its factor between 0 and 1 over duration
// seconds of unscaled time (menus fade while the game has timeScale 0), stays enabled while it runs
// and disables itself at the end; uTweenValue and uTweenAlpha map the factor from→to.
using UnityEngine;

namespace uTools
{
	public abstract class uTweener : MonoBehaviour
	{
		public float duration = 1f;
		public LoopStyle loopStyle = LoopStyle.Once;
		float m_factor;
		int m_dir = 1;

		public float factor { get { return m_factor; } set { m_factor = Mathf.Clamp01(value); } }

		/// <summary>Runs on from the current factor toward 1 (Forward) or 0 (Reverse); a duration of 0 ends at once.</summary>
		public void Play(PlayDirection dir)
		{
			m_dir = dir == PlayDirection.Toggle ? -m_dir : (int)dir;
			enabled = true;
			if (duration <= 0f) Step(0f);
		}

		void Update() { Step(Time.unscaledDeltaTime); }

		void Step(float dt)
		{
			float f = duration > 0f ? m_factor + m_dir * dt / duration : (m_dir > 0 ? 1f : 0f);
			if (f > 0f && f < 1f) { m_factor = f; return; }
			if (duration > 0f && loopStyle == LoopStyle.Loop) m_factor = f - Mathf.Floor(f);
			else if (duration > 0f && loopStyle == LoopStyle.PingPong) { m_factor = f > 1f ? 2f - f : -f; m_dir = -m_dir; }
			else { m_factor = Mathf.Clamp01(f); enabled = false; }
		}
	}

	public class uTweenValue : uTweener
	{
		public float from = 0f, to = 1f;
		public float value { get { return from + (to - from) * factor; } }
	}

	public class uTweenAlpha : uTweenValue
	{
		public float alpha { get { return value; } }
	}
}
