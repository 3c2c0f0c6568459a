// The Player's builders, standing in for the game's scene and prefab assets: one per scene and
// prefab that the game loads, each making the objects its scripts look up.
namespace Player
{
	public static class Builders
	{
		public static void RegisterAll()
		{
			BootScenes.Register();
			ExtraScenes.Register();
			OptionScenes.Register();
			NovelScenes.Register();
			SaveScenes.Register();
			PlaybackScenes.Register();
		}
	}
}
