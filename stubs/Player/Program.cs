// The Player: stands in for the Unity player. It starts the game at its first scene, reads one
// step a line from stdin and prints what changed on the screen after each step.
using System;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var player = new GamePlayer();
			player.Start(args.Length > 0 ? args[0] : "SplashScene");
			Console.WriteLine(player.TakeChanges());
			string line;
			while (!player.Quit && (line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				Console.WriteLine("> " + line);
				player.Step(line);
				Console.WriteLine(player.TakeChanges());
			}
			if (player.Quit) Console.WriteLine("(the game has quit)");
			return 0;
		}
	}
}
