// Stand-ins for the main story's title scene ("MainTitle") and the novel scene ("NovelScene"), and
// the prefabs they load (ruby text, button caption): the objects the novel scripts look up by name.
using MyApplication;
using MyApplication.Event;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using uTools;

namespace Player
{
	public static class NovelScenes
	{
		public static void Register()
		{
			Engine.RegisterScene("MainTitle", MainTitle);
			Engine.RegisterScene("NovelScene", Novel);
			Engine.RegisterPrefab("Prefabs/ruby_text", () => Build.Obj("ruby_text", null, typeof(TextMeshProUGUI), typeof(TextUpdater)));
		}

		/// <summary>The main story's title: its background, buttons, the button caption bar and the ending list rows.</summary>
		static void MainTitle()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.EventSystem();
			Build.Image("MainBGImage", null, "maintitle_bg").gameObject.AddComponent<SpriteHolder>().sprite_list = new[] { Build.Sprite("maintitle_bg_cleared") };
			var root = Build.Obj("MainTitleRoot");
			Caption(Build.Button<MyButton>("Main", root.transform), MyApplication.Label.SystemMessage.FATA_TITLE_START);
			Caption(Build.Button<MyButton>("Prologue", root.transform), MyApplication.Label.SystemMessage.FATA_TITLE_PROLOGUE);
			Caption(Build.Button<MyButton>("EndingList", root.transform), MyApplication.Label.SystemMessage.FATA_TITLE_ENDING_LIST);
			Caption(Build.Button<MyButton>("ToTitle", root.transform), MyApplication.Label.SystemMessage.FATA_TITLE_TITLE);
			Build.Obj("ButtonCaption", null, typeof(ButtonCaptionUI));
			var rows = Build.Panel("EndingTexts", Build.Panel("EndingListUI", null).transform);
			for (int i = 1; i <= 8; i++) Build.Text("EndingText" + i, rows.transform);
			root.AddComponent<TitleMenuHonpen>();
			Build.CommonDialog();
		}

		static void Caption(MyButton button, MyApplication.Label.SystemMessage id)
		{
			foreach (var name in new[] { "Text", "Text2" })
				button.transform.Find(name).gameObject.AddComponent<SystemMessageSetter>().message_id = id;
		}

		/// <summary>The novel scene: the script root and parser, the two pages and their cameras,
		/// the message layer, playback bar, pause and choice menus, movie, backlog and dialog.</summary>
		static void Novel()
		{
			Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
			Build.Obj("NovelSceneRoot", null, typeof(NovelSceneMain), typeof(NovelPageManager));
			Build.Obj("EventScriptParser", null, typeof(EventScriptParser));
			Build.At(Build.Panel("PauseButton", null).AddComponent<Button>(), 880, 480); // top right
			Build.Obj("Page00Camera", null, typeof(Camera));
			Build.Obj("Page01Camera", null, typeof(Camera));
			var main = Build.Obj("MainRenderCanvas", null, typeof(CanvasScaler));
			Build.Obj("RawImage00", main.transform, typeof(RawImage));
			Build.Obj("RawImage01", main.transform, typeof(RawImage));
			Build.Obj("Page00Canvas", null, typeof(CanvasScaler));
			Build.Obj("Page01Canvas", null, typeof(CanvasScaler));
			var auto = Build.Obj("AutoPlayUI");
			foreach (var name in new[] { "Fast", "Rotary", "Auto" }) Build.Panel(name, auto.transform).AddComponent<Image>().sprite = Build.Sprite(name);
			auto.AddComponent<AutoPlayUI>();

			var layer = Build.Panel("MessageLayerCanvas", null);
			var window = Build.Obj("MessageWindow", layer.transform, typeof(CanvasGroup));
			var fade = window.AddComponent<uTweenAlpha>();
			fade.from = 0; fade.to = 1; fade.duration = 0.2f;
			Build.Text("Text", window.transform).gameObject.AddComponent<TextPutTMPro>().gameObject.AddComponent<HyphenationJpnTMPro>();
			Build.Image("Image", window.transform);
			Build.Obj("Ruby", window.transform);
			var speaker = Build.Panel("SpeakerWindow", layer.transform);
			Build.Text("Text", speaker.transform);
			Build.Image("Image", speaker.transform);
			var face = Build.Obj("FaceImageControl", layer.transform);
			foreach (var name in new[] { "FaceImage00", "FaceImage01" }) Build.Panel(name, face.transform).AddComponent<Image>();
			face.AddComponent<FaceImageControl>();
			window.AddComponent<CommonMesWin>();

			// The playback bar starts hidden 100 below its place, a row at the bottom right.
			var playback = Build.At(Build.Panel("UI_Playback_Root", null).transform, 0, -100).gameObject;
			playback.AddComponent<uTweenValue>();
			var names = new[] { "ButtonBackSkip", "ButtonAutoPlay", "ButtonSkip", "ButtonQuickSave", "ButtonQuickLoad", "ButtonVoice" };
			for (int i = 0; i < names.Length; i++)
				((Image)Build.At(Build.Button<MyButton>(names[i], playback.transform), 280 + 110 * i, -480).targetGraphic).sprite = Build.Sprite(names[i]);
			((Image)Build.At(Build.Button<MyButtonLongPress>("ButtonFast", playback.transform), 940, -480).targetGraphic).sprite = Build.Sprite("ButtonFast");
			playback.AddComponent<UI_Playback>();
			Build.EventSystem();

			// The pause menu on the left, the choices in the middle as the game centres four.
			var pause = Build.Panel("PauseMenu", null);
			pause.AddComponent<Animator>();
			for (int i = 0; i < 6; i++) Build.At(Build.Button<MyButton>("Item" + i, pause.transform), -660, 250 - 100 * i);
			pause.AddComponent<SubMenuBase>();
			var selection = Build.Panel("SelectionMenu", null);
			for (int i = 0; i < 4; i++) Build.At(Build.Button<MyButton>("Button" + i, selection.transform), 0, 150 - 100 * i);
			selection.AddComponent<SelectionMenu>();

			var movie = Build.Obj("Movie");
			Build.Obj("MovieImage", movie.transform, typeof(RawImage));
			Build.Obj("Video Player", movie.transform, typeof(VideoPlayerControl));

			var log = Build.Panel("BackLog", null);
			var mask = Build.Obj("mask", log.transform);
			var logText = Build.Text("LogText", mask.transform);
			logText.rectTransform.sizeDelta = new Vector2(1600, 720);
			logText.gameObject.AddComponent<HyphenationJpnTMPro>();
			Build.Image("VoicePlayBackObj", mask.transform);
			Build.Image("UpArrow", log.transform);
			Build.Image("DownArrow", log.transform);
			Build.Obj("ButtonCaption", log.transform, typeof(ButtonCaptionUI));
			Build.Obj("Scroller", log.transform);
			log.AddComponent<BackLog>();
			Build.CommonDialog();
			NovelMedia.Build();
		}
	}
}
