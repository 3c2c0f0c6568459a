// Stand-ins for the extras scenes (ChapterMenu, ArtGalleryScene, ConcertHallScene).
using MyApplication;
using UnityEngine;
using UnityEngine.UI;
using uTools;

namespace Player
{
	public static class ExtraScenes
	{
		public static void Register()
		{
			Engine.RegisterScene("ChapterMenu", Chapter);
			Engine.RegisterScene("ArtGalleryScene", ArtGallery);
			Engine.RegisterScene("ConcertHallScene", ConcertHall);
		}

		/// <summary>A menu button that TweenDispControl shows and hides.</summary>
		static MyButton FadingButton(string name, Transform parent)
		{
			var button = Build.Button<MyButton>(name, parent);
			button.gameObject.AddComponent<CanvasGroup>();
			var tween = button.gameObject.AddComponent<uTweenAlpha>();
			tween.from = 0; tween.to = 1; tween.duration = 0.2f;
			button.gameObject.AddComponent<TweenDispControl>();
			return button;
		}

		/// <summary>The caption bar and the background movie player with its picture.</summary>
		static void MenuParts(Transform menu)
		{
			Build.Obj("ButtonCaption", menu, typeof(ButtonCaptionUI));
			Build.Obj("VideoPlayerSub", menu, typeof(VideoPlayerControl));
			Build.Obj("MovieImage", menu, typeof(RawImage));
		}

		static void Chapter()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.EventSystem();
			Build.Obj("ChapterMenuDataManager").AddComponent<ChapterMenuDataManager>().csv_files = new[] { Build.Table("data/ChapterMenuData") };
			var menu = Build.Obj("ChapterMenu");
			// The two chapters of a page side by side, the page arrows at the edges.
			Build.Text("TitleLeft", Build.At(FadingButton("ButtonLeft", menu.transform), -400, 0).transform);
			Build.Text("TitleRight", Build.At(FadingButton("ButtonRight", menu.transform), 400, 0).transform);
			Build.At(FadingButton("VoiceCollection", menu.transform), -800, 0);
			Build.At(FadingButton("ArtGallery", menu.transform), 800, 0);
			MenuParts(menu.transform);
			menu.AddComponent<ChapterMenu>();
		}

		static void ArtGallery()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.EventSystem();
			Build.Obj("ArtGalleryDataManager").AddComponent<ArtGalleryDataManager>().csv_files = new[] { Build.Table("data/ArtGalleryData") };
			Build.Obj("ButtonCaptionImage", Build.Panel("ButtonCaptionRoot", null).transform, typeof(ButtonCaptionUI));
			foreach (var name in new[] { "HonpenHeader", "ReinHeader", "IllustHeader", "FDHeader", "HeaderText" }) Build.Obj(name);
			var menu = Build.Obj("ArtGalleryMenu", null, typeof(Animator));
			// The twelve page tabs above four columns of three pictures.
			var tab = Build.At(Build.Obj("PageTab", menu.transform).transform, 0, 420).gameObject;
			for (int i = 0; i < 12; i++) Build.Obj("Item" + i, tab.transform);
			tab.AddComponent<MenuItemTab>();
			for (int i = 0; i < 12; i++)
			{
				var slot = Build.At(Build.Obj("saveslot" + i.ToString("00"), menu.transform, typeof(CanvasGroup)).transform, -540 + 360 * (i % 4), 200 - 250 * (i / 4));
				var shine = Build.Image("Shine", slot.transform);
				shine.gameObject.AddComponent<MyButton>().targetGraphic = shine;
				foreach (var name in new[] { "Image", "NoData", "New" }) Build.Image(name, slot.transform);
			}
			foreach (var name in new[] { "MainImage", "MainImage2" }) Build.Panel(name, menu.transform).AddComponent<Image>();
			MenuParts(menu.transform);
			Build.Image("WhiteImage", menu.transform).enabled = false;
			menu.AddComponent<ArtGalleryMenu>();
		}

		static void ConcertHall()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.EventSystem();
			Build.Obj("ConcertHallDataManager").AddComponent<ConcertHallDataManager>().csv_files = new[] { Build.Table("data/ConcertHallData_honpen") };
			var menu = Build.Obj("ConcertHallMenu");
			// The page tabs above the list of tracks, one row a track, and the player's buttons below it.
			var pages = Build.At(Build.Obj("PageTab", menu.transform).transform, 0, 100).gameObject;
			for (int i = 0; i < 7; i++) Build.Obj("Item" + i, pages.transform);
			pages.AddComponent<MenuItemTab>();
			var list = Build.At(Build.Obj("ButtonList", menu.transform).transform, 0, -1800).gameObject;
			for (int i = 0; i < 4; i++)
			{
				var item = Build.Obj("Item" + i, list.transform);
				if (i % 2 == 1) continue;
				item.AddComponent<Image>();
				string a = i == 0 ? "repeat_on" : "play", b = i == 0 ? "repeat_off" : "stop";
				item.AddComponent<SpriteHolder>().sprite_list = new[] { Build.Sprite(a), Build.Sprite(a + "_selected"), Build.Sprite(b), Build.Sprite(b + "_selected") };
				Build.Image("Selected", item.transform);
			}
			list.AddComponent<MenuItemTab>();
			for (int i = 0; i < 18; i++)
			{
				var button = Build.At(Build.Button<MyButton>("ConcertHallTextButton (" + i + ")", menu.transform), 0, -100 * i).transform;
				Build.Text("TextNo", button);
				Build.Text("TextNo2", button);
				Build.Image("Image_lyric", button, "icon_lyric");
				Build.Image("Image_note", button, "icon_note");
			}
			Build.Text("PlayingBGMText", menu.transform);
			Build.Panel("MainImage", menu.transform).AddComponent<Image>();
			MenuParts(menu.transform);
			menu.AddComponent<ConcertHallMenu>();
		}
	}
}
