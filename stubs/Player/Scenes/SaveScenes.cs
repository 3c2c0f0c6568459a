// Stand-in for the save and load menu prefab ("SaveMenu") that the novel scene's pause menu and the
// title's LoadGame open: twenty slots with their date, title and message, the mode and page texts.
using MyApplication;
using UnityEngine;

namespace Player
{
	public static class SaveScenes
	{
		public static void Register()
		{
			Engine.RegisterPrefab("SaveMenu", () =>
			{
				var go = Build.Panel("SaveMenu", null);
				Build.Text("ModeText", go.transform);
				Build.Text("PageText", go.transform);
				for (int i = 0; i < SaveMenu.SLOT_NUM; i++)
				{
					// One row a slot.
					var slot = Build.At(Build.Button<MyButton>("Slot" + i, go.transform), -480, 450 - 100 * i).transform;
					foreach (var name in new[] { "Date", "Title", "Message" }) Build.Text(name, slot);
				}
				go.AddComponent<SaveMenu>();
				return go;
			});
		}
	}
}
