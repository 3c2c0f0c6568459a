// Stand-ins for the first scenes (SplashScene, TitleMenuScene) and the persistent manager prefabs
// that GlobalObjectCreator loads from Resources/Prefabs.
using MyApplication;
using UnityEngine;

namespace Player
{
	public static class BootScenes
	{
		public static readonly string[] TitleBackgrounds = { "Default", "MainTitle", "LoadGame", "Chapter", "Config", "ArtGallery", "ConcertHall", "Omake", "Quit" };

		public static void Register()
		{
			Engine.RegisterScene("SplashScene", Splash);
			Engine.RegisterScene("TitleMenuScene", Title);

			Engine.RegisterPrefab("Prefabs/SoundManager", () =>
			{
				var go = Build.Obj("SoundManager");
				go.tag = "SoundManager";
				go.AddComponent<SoundManager>();
				return go;
			});
			Engine.RegisterPrefab("Prefabs/CharaYOffsetDataManager", () =>
			{
				var go = Build.Obj("CharaYOffsetDataManager");
				go.AddComponent<CharaYOffsetDataManager>().csv_files = new[] { Build.Table("data/yoffset_data") };
				return go;
			});
			Engine.RegisterPrefab("Prefabs/MessWinDataManager", () =>
			{
				var go = Build.Obj("MessWinDataManager");
				go.AddComponent<MessWinDataManager>().csv_files = new[] { Build.Table("data/mess_win_data"), Build.Table("data/yoffset_data") };
				return go;
			});
			Engine.RegisterPrefab("Prefabs/UserDataManager", () =>
			{
				var go = Build.Obj("UserDataManager", null, typeof(UserData), typeof(MaterialManager));
				foreach (var name in new[] { "SpriteGamma", "SpriteGammaGrayScale" })
					go.GetComponent<MaterialManager>().material_list.Add(new Material(Shader.Find(name)) { name = name });
				return go;
			});
			Engine.RegisterPrefab("Prefabs/FadeManager", () =>
			{
				var go = Build.Obj("FadeManager", null, typeof(FadeManager));
				Build.Obj("FadeCanvas", go.transform);
				return go;
			});
			Engine.RegisterPrefab("Prefabs/TransitionManager", () => Build.Obj("TransitionManager", null, typeof(TransitionManager)));
			Engine.RegisterPrefab("Prefabs/QuakeControlManager", () => Build.Obj("QuakeControlManager", null, typeof(QuakeControlManager)));
			// One button hint of ButtonCaptionUI: the icon button and its "Text"; it is clicked,
			// never reached by the arrows.
			Engine.RegisterPrefab("ButtonCaption/Caption", () =>
			{
				var go = Build.Obj("Caption", null, typeof(UnityEngine.UI.Image), typeof(MyButton));
				go.GetComponent<MyButton>().navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
				Build.Text("Text", go.transform);
				return go;
			});
			Engine.RegisterPrefab("Prefabs/ConsoleSaveManager", () => Build.Obj("ConsoleSaveManager", null, typeof(ConsoleSaveManager)));
		}

		/// <summary>The first scene: the managers, the dialog, the save plug-in set-up and the
		/// splash script that checks the system data.</summary>
		static void Splash()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.Obj("ES2Init", null, typeof(ES2Init));
			Build.Obj("SystemMessageDataManager", null, typeof(SystemMessageDataManager));
			Build.Obj("SaveRequestManager", null, typeof(SaveRequestManager));
			Build.Obj("MyAssetBundleManager", null, typeof(MyAssetBundleManager));
			Build.EventSystem();
			Build.CommonDialog();
			Build.Obj("SplashScreen", null, typeof(SplashScreen));
		}

		/// <summary>The title menu: eight entries and a background per entry.</summary>
		static void Title()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.EventSystem();
			var root = Build.Obj("TitleMenuRoot");
			for (int i = 0; i < 8; i++) Build.At(Build.Button<MyButton>("TitleItem" + i, root.transform), 0, -70 * i);
			var backgrounds = Build.Obj("BGImages");
			foreach (var name in TitleBackgrounds)
				Build.Image("Image", Build.Panel(name, backgrounds.transform).transform, "title_bg_" + name.ToLowerInvariant());
			root.AddComponent<TitleMenuRoot>();
			Build.CommonDialog();
		}
	}
}
