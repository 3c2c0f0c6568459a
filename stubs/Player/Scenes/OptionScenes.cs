// Stand-ins for the options screen: the scene "OptionMenuScene" and the prefab "OptionMenuRoot" that
// the novel scene puts over the game (both the same objects).
using MyApplication;
using MyApplication.Label;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public static class OptionScenes
	{
		public static void Register()
		{
			Engine.RegisterScene("OptionMenuScene", () =>
			{
				Build.Obj("GlobalObjectCreator", null, typeof(GlobalObjectCreator));
				OptionMenu();
				Build.EventSystem();
				Build.CommonDialog();
			});
			Engine.RegisterPrefab("OptionMenuRoot", OptionMenu);
		}

		/// <summary>The options menu: tabs "MainTab", a group of items per tab, the footer, the
		/// captions and the background movie.</summary>
		static GameObject OptionMenu()
		{
			var root = Build.Obj("OptionMenuRoot");
			var t = root.transform;
			Build.Obj("ButtonCaption", t, typeof(ButtonCaptionUI));
			Build.Obj("MovieImage", t, typeof(RawImage));
			Build.Obj("VideoPlayerSub", t, typeof(VideoPlayerControl));
			var menu = Build.Obj("Menu", t).transform;
			Tab("MainTab", menu, null, "サウンド", null, "テキスト", "システム", SystemMessage.CONFIG_TAB_GUIDE);
			var groups = Build.At(Build.Obj("MenuGroups", menu).transform, 0, -100);

			var sound = Build.Obj("SoundOptionGroup", groups).transform;
			Item<MenuItemSlider>("BGMVolume", sound, SystemMessage.CONFIG_BGM_VOL);
			Item<MenuItemSlider>("VoiceVolume", sound, SystemMessage.CONFIG_VOICE_VOL);
			Item<MenuItemSlider>("SEVolume", sound, SystemMessage.CONFIG_SE_VOL);
			Tab("BGMAutoControll", sound, SystemMessage.CONFIG_AUTO_BGM, SystemMessage.CONFIG_OFF, SystemMessage.CONFIG_ON);
			Build.Obj("VoiceOptionGroup", groups);

			var text = Build.Obj("TextOptionGroup", groups).transform;
			foreach (var (name, caption) in new[] { ("TextDispSpeed", SystemMessage.CONFIG_TEXT_SPEED), ("TextAutoSpeed", SystemMessage.CONFIG_AUTO_TEXT_SPEED), ("WindowAlpha", SystemMessage.CONFIG_WIN_TRANSPA) })
				Build.Text("Value_Text", Item<MenuItemSlider>(name, text, caption).transform);

			var system = Build.Obj("SystemOptionGroup", groups).transform;
			Tab("SkipMode", system, SystemMessage.CONFIG_SKIP_MODE, SystemMessage.CONFIG_SKIP_MODE_ALL, SystemMessage.CONFIG_SKIP_MODE_READ);
			Tab("StopSkipOnSelect", system, SystemMessage.CONFIG_SKIP_AUTO_STOP, SystemMessage.CONFIG_OFF, SystemMessage.CONFIG_ON);
			var auto = Tab("AutoSave", system, SystemMessage.CONFIG_AUTO_SAVE, SystemMessage.CONFIG_AUTO_SAVE_SEL, SystemMessage.CONFIG_AUTO_SAVE_CHAPTER);
			for (int i = 0; i < 2; i++) Message(Build.Text("Text_toggle", auto.GetItem(i).transform), SystemMessage.CONFIG_ON);
			Build.Text("Text", Item<MenuItemSelect>("DecideButtonSwap", system, SystemMessage.CONFIG_BUTTON_LAYOUT).transform);
			Build.Text("Text", Item<MenuItemSelect>("LanguageSelect", system, SystemMessage.CONFIG_LANG_SEL).transform);

			var guide = Build.Obj("GuideOptionGroup", groups).transform;
			Build.Obj("BG", guide);
			var pc = Build.Obj("BG_PC", guide).transform;
			Build.Image("Button_for_JP", pc, "config_guide_jp");
			Build.Image("Button_for_WW", pc, "config_guide_ww");

			Build.Text("FooterText", Build.Panel("Footer", t).transform);
			root.AddComponent<Animator>();
			root.AddComponent<OptionMenuRoot>();
			return root;
		}

		static T Item<T>(string name, Transform parent, SystemMessage caption) where T : Selectable
		{
			var go = Build.Obj(name, parent);
			if (caption != SystemMessage.INVALID) Message(Build.Text("Label", go.transform), caption);
			// One row a child, top to bottom.
			return Build.At(go.AddComponent<T>(), 0, -100 * go.transform.GetSiblingIndex());
		}

		/// <summary>A MenuItemTab with items "Item0".. labelled by a message id or a plain text
		/// (null: no label).</summary>
		static MenuItemTab Tab(string name, Transform parent, SystemMessage? caption, params object[] items)
		{
			var tab = Item<MenuItemTab>(name, parent, caption ?? SystemMessage.INVALID);
			for (int i = 0; i < items.Length; i++)
			{
				var label = Build.Text("Text", Build.Obj("Item" + i, tab.transform).transform, items[i] as string ?? "");
				if (items[i] is SystemMessage) Message(label, (SystemMessage)items[i]);
			}
			return tab;
		}

		static void Message(TextMeshProUGUI text, SystemMessage id) { text.gameObject.AddComponent<SystemMessageSetter>().message_id = id; }
	}
}
