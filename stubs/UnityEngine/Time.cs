// Stand-in for UnityEngine.Time: a fixed frame step of 1/60 s, so that runs are deterministic.
namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		/// <summary>
		/// Unity reads a real clock here; this stub gives the summed fixed steps.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = Engine.FrameStep;
			deltaTime = Engine.FrameStep * timeScale;
			unscaledTime += unscaledDeltaTime;
			time += deltaTime;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
			frameCount = 0;
		}
	}
}
