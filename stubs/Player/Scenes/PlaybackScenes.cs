// Stand-in for the voice collection prefab ("VoiceSaveMenu") that the novel scene's backlog
// loads: the list of six slots, the two backgrounds, captions, movie and scroll bar.
using MyApplication;
using UnityEngine;

namespace Player
{
	public static class PlaybackScenes
	{
		public static void Register()
		{
			Engine.RegisterPrefab("VoiceSaveMenu", VoiceSaveMenu);
		}

		static GameObject VoiceSaveMenu()
		{
			var menu = Build.Panel("VoiceSaveMenu", null);
			var list = Build.Obj("MenuItemList", menu.transform);
			for (int i = 0; i < 6; i++)
			{
				var row = Build.Obj("Slot" + i, list.transform);
				foreach (var name in new[] { "Text_", "Text_num", "Text_speaker" }) Build.Text(name, row.transform);
			}
			list.AddComponent<MenuItemList>();
			Build.Obj("BG_Save", menu.transform);
			Build.Obj("BG_Play", menu.transform);
			Build.Obj("ButtonCaption", menu.transform, typeof(ButtonCaptionUI));
			Build.Obj("VideoPlayerSub", menu.transform, typeof(VideoPlayerControl));
			Build.Obj("MovieImage", menu.transform, typeof(UnityEngine.UI.RawImage));
			Build.Obj("Scroller", menu.transform);
			menu.AddComponent<VoiceSave>();
			return menu;
		}
	}
}
