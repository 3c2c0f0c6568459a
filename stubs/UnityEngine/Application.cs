// Stand-ins for UnityEngine.Application, Screen, Debug, Physics/Physics2D and SceneManager.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string data_path;

		/// <summary>The game's src/ folder: $GAME_DATA_PATH, or the src/ found above the program.</summary>
		public static string dataPath
		{
			get
			{
				// Unity gives the player's data folder; here the result is null when neither the
				// variable nor a src/Game.csproj above the program is found, and a null result is
				// searched for again on the next call.
				if (data_path != null) return data_path;
				data_path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				for (var d = new DirectoryInfo(AppContext.BaseDirectory); data_path == null && d != null; d = d.Parent)
					if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) data_path = Path.Combine(d.FullName, "src");
				return data_path;
			}
		}
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static bool isEditor { get { return false; } }
		public static void Quit() { Engine.QuitRequested = true; }
		[Obsolete] public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 1920 by 1080, while Unity reports the real resolution.
		/// </summary>
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
	}

	public static class Debug
	{
		/// <summary>Debug.Log lines go to stderr only when $UNITY_LOG is set; errors always do.</summary>
		static bool verbose = Environment.GetEnvironmentVariable("UNITY_LOG") != null;
		public static void Log(object message) { if (verbose) Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { if (verbose) Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	public static class Physics { public static bool autoSimulation { get; set; } = true; }
	public static class Physics2D { public static bool autoSimulation { get; set; } = true; }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>Loads at the end of the frame, as Unity does.</summary>
		public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName, false); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestScene(sceneName, mode == LoadSceneMode.Additive); }
		public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveScene }; }
	}
}
