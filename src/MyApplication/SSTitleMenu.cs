/*
 * Shows a paged menu of eighteen scenario entries, ten per page, by refilling the same ten scene
 * buttons (Button0 to Button9) from a shared list whenever the page changes. Awake copies the
 * list, works out the page count and wires the page tab before Start runs. Start sets up the
 * button group, BGM and caption, then InitCoroutine waits a frame, opens the page holding the last
 * novel script and selects its button, plays a looping video and requests a fade. page_index_ is
 * the single page state; every page change goes through ChangePageCoroutine, which then calls
 * RefreshDisp. Choosing an entry requests its novel scene, and Cancel fades and loads
 * TitleMenuScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using MyApplication.Event;
using TMPro;

namespace MyApplication
{
	/// <summary>
	/// シーン最初のシーンメニュー
	/// </summary>
	public class SSTitleMenu : ButtonGroup
	{
		/// <summary>
		/// 1ページあたりのボタン数
		/// </summary>
		private const int PAGE_BUTTON_NUM = 10;

		/// <summary>
		/// Pairs the system message shown on a button with the script name that is passed to
		/// RequestNovelScene and matched against the last played script.
		/// </summary>
		private class SSButtonData
		{
			public Label.SystemMessage label;
			public string script_name;

			public SSButtonData(Label.SystemMessage label, string script_name)
			{
				this.label = label;
				this.script_name = script_name;
			}
		}

		/// <summary>
		/// ボタンの表記、命令のラベル定義
		/// </summary>
		private static readonly List<SSButtonData> ss_button_setting_all;

		/// <summary>
		/// Per-instance copy of the shared list, filled in Awake; all page and index maths reads
		/// this list.
		/// </summary>
		private List<SSButtonData> ss_button_setting = new List<SSButtonData>();
		/// <summary>
		/// Zero-based index of the page currently shown.
		/// </summary>
		private int page_index_;
		/// <summary>
		/// Replaced in Awake by the value computed from the list size.
		/// </summary>
		private int max_page_num = 2;

		public SSTitleMenu()
		{

		}

		public void Awake()
		{
			for (int i = 0; i < ss_button_setting_all.Count; i++) {
				ss_button_setting.Add(ss_button_setting_all [i]);
			}
			// With 18 entries this gives 18 / 10 + 1 = 2 pages.
			this.max_page_num = ss_button_setting.Count / PAGE_BUTTON_NUM + 1;

			MenuItemTab tab = GameObject.Find ("PageTab").GetComponent<MenuItemTab>();
			tab.SetOnChangedCallback (delegate(int index) {
				ChangePageCoroutine (index);
			});

			// With fewer than ten entries there is a single page, so the tab and arrows are
			// hidden; later lookups of "PageTab" then return null, which ChangePageCoroutine
			// checks for.
			if (ss_button_setting.Count < PAGE_BUTTON_NUM) {
				GameObject.Find ("PageTab").SetActive (false);
				GameObject.Find ("RButton").SetActive (false);
				GameObject.Find ("LButton").SetActive (false);
			}
		}

		public override void Start()
		{
			base.Start ();

			Init (true);
			Activate (true);

            if (SoundManager.Instance.GetPlayingBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT) != Label.BGM.DESOLATE)
            {
                SoundManager.Instance.PlayBGM(Label.BGM.DESOLATE, SoundManager.BGM_LAYER.FIELD_DEFAULT);
            }

			this.gameObject.FindChildObjectRecursive ("ButtonCaption").GetComponent<ButtonCaptionUI> ().AddCaption (ButtonCaptionUI.ButtonType.CANCEL, "Back");

			RefreshDisp ();
			StartCoroutine(InitCoroutine());
		}

		private IEnumerator InitCoroutine()
		{
			// Waits one frame before choosing the page and the first selected button.
			yield return null;

			int first_index = 0;
			for (int i = 0; i < ss_button_setting.Count; i++) {
				// If no entry matches the last script name, first_index stays 0, so the first page
				// and Button0 are used.
				if (ss_button_setting [i].script_name == TransitionManager.Instance.novelscene_init_data_.script_name) {
					first_index = i;
					break;
				}
			}
			// The list index becomes a page and an on-page slot, e.g. "ss13" at index 12 gives
			// page 12 / 10 = 1 and Button2.
			ChangePageCoroutine (first_index / PAGE_BUTTON_NUM);
			GameObject.Find ("Button" + first_index % PAGE_BUTTON_NUM).GetComponent<MyButton> ().SetFirstSelectFlag ();

			VideoPlayerControl video_player = this.gameObject.FindChildObjectRecursive ("VideoPlayerSub").GetComponent<VideoPlayerControl>();
			video_player.PlayMovie ("MOV_config_effect.mp4", true, 0, 1, true);

			// The fade is requested only once the video reports it is displayed.
			while (! video_player.IsDisp()) {
				yield return null;
			}
			FadeManager.Instance.RequestFadeOut (2.0f);

			yield return null;
		}

		// Update is called once per frame
		public override void Update()
		{
			base.Update ();
			// Cancel is checked first; L1 and R1 only change pages when there is more than one,
			// and both wrap, so L1 on page 0 goes to the last page and R1 on the last page goes to
			// page 0.
			if( MyInput.GetButtonDown( MyInput.Label.Cancel ) )
			{
				StartMenuCoroutine (ExitMenuCoroutine());
			}
			else if( MyInput.GetButtonDown( MyInput.Label.L1 ) && (max_page_num != 1) )
			{
				if (page_index_ > 0) {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (page_index_ - 1);
				} else {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (max_page_num - 1);
				}
			}
			else if( MyInput.GetButtonDown( MyInput.Label.R1 ) && (max_page_num != 1) )
			{
				if (page_index_ < max_page_num-1) {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (page_index_ + 1);
				} else {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (0);
				}
			}
		}

		/// <summary>
		/// 決定ボタンが押された時の処理
		/// </summary>
		/// <param name="button">押されたボタン</param>
		public override void OnClick(SelectableInterface button)
		{
			GameObject pObj = button.GetObject();
			// Only names that start with "Button" pass this test; "LButton" and "RButton" contain
			// "Button" at index 1, so they fall through to the checks below.
			if(pObj.name.IndexOf("Button") == 0)
			{
				string number_string = pObj.name.Replace("Button", string.Empty);
				// The digits after "Button" give the slot; int.Parse throws if the rest of the
				// name is not a number.
				int number = int.Parse(number_string);
				int button_count = page_index_ * PAGE_BUTTON_NUM;
				// Slot plus page offset gives the list index, e.g. Button3 on page 1 is 1 * 10 + 3
				// = 13, which is "ss14".
				int next_scene_index = button_count + number;
				StartMenuCoroutine (StartNovelScene (next_scene_index));
			}
			else if(pObj.name.IndexOf("LButton") != -1)
			{
				if (page_index_ > 0) {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (page_index_ - 1);
				} else {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (max_page_num - 1);
				}
			}
			else if(pObj.name.IndexOf("RButton") != -1)
			{
				if (page_index_ < max_page_num-1) {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (page_index_ + 1);
				} else {
					SoundManager.Instance.PlaySE (Label.SE.BUTTON);
					ChangePageCoroutine (0);
				}
			}
		}

		private IEnumerator StartNovelScene(int data_index)
		{
			SSButtonData setting = ss_button_setting[data_index];

			// The novel parameters are set before the scene request is made.
			NovelUtil.set_param(3840, 2160, "scenario_ss/");
			TransitionManager.Instance.RequestNovelScene(setting.script_name, -1);

            SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 1f);
            SoundManager.Instance.PlaySE(Label.SE.CLICK);

            // Yields every frame and never finishes.
            while (true) {
				yield return null;
			}
		}

		/// <summary>
		/// Fades to black over 0.5 s, waits until the fade ends, waits 0.2 s more and then loads
		/// the named scene.
		/// </summary>
		private IEnumerator ToOtherScene(string scene_name)
		{
			// フェードアウト処理
			FadeManager.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
			while(FadeManager.Instance.isChanging()) {
				yield return null;
			}

			// シーンを別のシーンに移行する
			VideoPlayerControl video_player = GameObject.FindObjectOfType<VideoPlayerControl>();
			if (video_player != null) {
			}
			// WaitForSecondsRealtime counts real time, so the pause is unaffected by
			// Time.timeScale.
			yield return new WaitForSecondsRealtime( 0.2f );
			UnityEngine.SceneManagement.SceneManager.LoadScene(scene_name);

			yield return null;
		}

		/// <summary>
		/// Same sequence as ToOtherScene, but it also stops the BGM over 0.5 s and stops sound
		/// effects, and it always loads TitleMenuScene.
		/// </summary>
		private IEnumerator ExitMenuCoroutine()
		{
			// フェードアウト処理
			FadeManager.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
            SoundManager.Instance.StopSE();

            while (FadeManager.Instance.isChanging()) {
				yield return null;
			}

			// シーンを別のシーンに移行する
			VideoPlayerControl video_player = GameObject.FindObjectOfType<VideoPlayerControl>();
			if (video_player != null) {
			}
			yield return new WaitForSecondsRealtime( 0.2f );
			UnityEngine.SceneManagement.SceneManager.LoadScene("TitleMenuScene");

			yield return null;
		}

		/// <summary>
		/// Runs at once, not as a coroutine: it moves the tab highlight when the tab exists, stores
		/// the page and redraws the buttons.
		/// </summary>
		private void ChangePageCoroutine(int page_index)
		{
			if(null != GameObject.Find("PageTab")) {
				MenuItemTab tab = GameObject.Find ("PageTab").GetComponent<MenuItemTab>();
				tab.SetSelectIndex (page_index);
			}

			page_index_ = page_index;
			RefreshDisp();
		}
			
		private void RefreshDisp()
		{
			int button_count = page_index_ * PAGE_BUTTON_NUM;
			// Entries left from this page onward; for page 1 of 18 entries this is 8, so only
			// Button0 to Button7 get data.
			int ss_button_count = ss_button_setting.Count - button_count;

			{
				EventSystem event_system = GameObject.Find("EventSystem").GetComponent<EventSystem>();
				if(null != event_system.currentSelectedGameObject)
				{
					GameObject game_object = event_system.currentSelectedGameObject;
					if(game_object.name.IndexOf("Button") == 0)
					{
						string number_string = game_object.name.Replace("Button", string.Empty);
						int number = int.Parse(number_string);

						// A selection on a slot that is about to be blanked moves to the last
						// filled slot, e.g. Button9 moves to Button7 when ss_button_count is 8.
						if(number >= ss_button_count)
						{
							GameObject target = GameObject.Find("Button" + (ss_button_count - 1) + "");
							if(null != target &&
							   null != target.GetComponent<MyButton>())
							{
								// The select sound is turned off around Select so this forced move
								// plays no sound.
								target.GetComponent<MyButton>().SetSelectSEEnabled(false);
								target.GetComponent<MyButton>().Select();
								target.GetComponent<MyButton>().SetSelectSEEnabled(true);
							}
						}
					}
				}
			}

			// Each of the ten slots is filled from the list, or else cleared and made unselectable
			// so navigation skips it.
			for(int i = 0; i < PAGE_BUTTON_NUM; i++)
			{
				int array_index = i + button_count;
				if(array_index < ss_button_setting.Count)
				{
					SSButtonData setting = ss_button_setting[array_index];
					GameObject target = GameObject.Find("Button" + i);
					target.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(setting.label);
					target.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = SystemMessageDataManager.GetMessage(setting.label);
					target.GetComponent<MyButton>().enabled = true;
					target.GetComponent<MyButton>().SetUnselectableFlag(false);
					target.transform.Find("Image (1)").GetComponent<Image>().enabled = true;
					target.transform.Find("Image").GetComponent<Image>().enabled = true;
				}
				else
				{
					GameObject target = GameObject.Find("Button" + i);
					target.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = "";
					target.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "";
					target.GetComponent<MyButton>().enabled = false;
					target.GetComponent<MyButton>().SetUnselectableFlag(true);
					target.transform.Find("Image (1)").GetComponent<Image>().enabled = false;
				}
			}
		}

		/// <summary>
		/// The order here fixes the on-screen order and the index used by OnClick and
		/// InitCoroutine, index 0 to 17.
		/// </summary>
		private static System.Collections.Generic.List<SSButtonData> GetDefaultSSButtonSetting()
		{
			List<SSButtonData> list = new List<SSButtonData> ();
            list.Add(new SSButtonData(Label.SystemMessage.SS_01, "ss1"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_02, "ss2"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_03, "ss3"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_04, "ss4"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_05, "ss5"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_06, "ss6"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_07, "ss7"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_08, "ss8"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_09, "ss9"));

			list.Add(new SSButtonData(Label.SystemMessage.SS_10_, "ss10"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_11_, "ss11"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_12_, "ss12"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_13_, "ss13"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_14_, "ss14"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_15_, "ss15"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_16_, "ss16"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_17_, "ss17"));
			list.Add(new SSButtonData(Label.SystemMessage.SS_18_, "ss18"));
			return list;
		}

		/// <summary>
		/// Runs once before the class is first used, so the shared list already exists when any
		/// Awake copies it.
		/// </summary>
		static SSTitleMenu()
		{
			ss_button_setting_all = GetDefaultSSButtonSetting();
		}
	}
}
