// The Player's frame loop and input: builds the first scene, presses buttons for a frame, clicks
// objects by name, runs frames, and reads the screen as text. Tests drive it in process.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
	public class GamePlayer
	{
		public static readonly string[] Buttons = { "Submit", "Cancel", "Up", "Down", "Left", "Right", "Square", "Triangle", "L1", "R1", "Start", "Select" };
		List<string> shown = new List<string>();

		public bool Quit { get { return Engine.QuitRequested; } }

		public GamePlayer()
		{
			// The game saves under the Personal folder, which Unity's runtime takes to be the home
			// folder; .NET gives $HOME/Documents, and nothing at all when that folder is missing.
			if (Environment.GetFolderPath(Environment.SpecialFolder.Personal) == "")
				System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", "Documents"));
			Engine.Reset();
			Builders.RegisterAll();
		}

		/// <summary>Loads the first scene and runs its first frame.</summary>
		public void Start(string scene)
		{
			Engine.LoadScene(scene);
			Frames(1);
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count && !Quit; i++) Engine.Frame();
		}

		public void Wait(float seconds) { Frames(Mathf.RoundToInt(seconds / Engine.FrameStep)); }

		/// <summary>One step: a button name presses it for one frame, "click NAME" clicks the active
		/// object of that name (the left mouse button is down for the next frame), "wait S" runs S seconds;
		/// after a press or click one second of frames runs.</summary>
		public void Step(string line)
		{
			string[] parts = line.Split(new[] { ' ' }, 2);
			switch (parts[0])
			{
				case "wait":
					Wait(float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
					return;
				case "click":
					var go = GameObject.Find(parts[1].Trim());
					if (go == null || !EventSystem.Click(go)) Console.WriteLine("(nothing to click named " + parts[1].Trim() + ")");
					Press("Mouse0");
					Wait(1);
					return;
			}
			if (!Buttons.Contains(parts[0])) { Console.WriteLine("(unknown step: " + line + ")"); return; }
			Press(parts[0]);
			Wait(1);
		}

		public void Press(string button)
		{
			Input.SetHeld(new[] { button });
			Frames(1);
			Input.SetHeld(new string[0]);
		}

		/// <summary>The screen now, one line per thing seen or heard.</summary>
		public List<string> Screen() { return ScreenReader.Read(); }

		/// <summary>The lines that appeared ("+ ") or went ("- ") since the last call.</summary>
		public string TakeChanges()
		{
			var now = Screen();
			var lines = new List<string>();
			foreach (var l in shown) if (!now.Contains(l)) lines.Add("- " + l);
			foreach (var l in now) if (!shown.Contains(l)) lines.Add("+ " + l);
			shown = now;
			return lines.Count == 0 ? "(no change)" : string.Join("\n", lines);
		}
	}
}
