/*
 * Runs a chapter-select screen that shows two chapters per page, plays a transition movie whenever
 * the page changes, and jumps into the novel scenario of the chosen chapter. Start works out how
 * far the player has unlocked from the novel flags and plays an opening movie. Update (L1/R1) and
 * OnClick (page buttons) move page_index_ and start PlayMovieCoroutine. That coroutine hides the
 * buttons, waits for the movie to finish, then rebuilds the left and right chapter buttons from
 * ChapterMenuDataManager entries page*2 and page*2+1. JumpScenarioCoroutine fades out and requests
 * the novel scene, and Cancel returns to the title scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PushButtonMenuFramework;
using MyApplication;
using MyApplication.Generic;
using MyApplication.Label;
using MyApplication.Menu;
using MyApplication.Event;

namespace MyApplication
{
	public class ChapterMenu : ButtonGroup
	{
		/// <summary>
		/// Pages run from min_page_index_ to max_page_index_. Page p holds data entry p*2 on the
		/// left button and p*2+1 on the right.
		/// </summary>
		private int min_page_index_ = 0;
		private int max_page_index_ = 0;
		/// <summary>
		/// Highest data index whose novel flag is set, found in Start. It decides whether a page's
		/// right button gets any text.
		/// </summary>
		private int max_data_index_ = 0;
		private int page_index_ = 0;
		/// <summary>
		/// Shift per page applied to both chapter buttons from their saved x. For example, page 3
		/// with the default 10 moves them 30 units.
		/// </summary>
		public float page_offset = 10.0f;

		private readonly Data[] Titles = new Data[] {
			new Data(string.Empty, "Chapter/mov/MOV_chapter_2nd.mp4"),
			new Data("Chapter/mov_reverse/MOV_chapter_2nd_re.mp4", "Chapter/mov/MOV_chapter_3rd.mp4")
			};

		/// <summary>
		/// Saved once in Start so each page's layout is computed from the original positions, not
		/// from positions already shifted by an earlier page.
		/// </summary>
		private float buttonleft_orig_posx = 0;
		private float buttonright_orig_posx = 0;
		private float titleright_orig_posy = 0;
		/// <summary>
		/// Page-turn buttons are matched and looked up by these object names in OnClick and
		/// PlayMovieCoroutine.
		/// </summary>
		private string LEFTPAGE = "VoiceCollection";
		private string RIGHTPAGE = "ArtGallery";

		public ChapterMenu()
		{

		}

		public override void Start()
		{
			base.Start();
			GameObject.Find("ButtonLeft").GetComponent<MyButton>().SetFirstSelectFlag();
			Init(true);

			this.Activate(true);

			SoundManager.Instance.PlayBGM(BGM.M_6, SoundManager.BGM_LAYER.FIELD_DEFAULT);

			gameObject.FindChildObjectRecursive("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");

			//初期再生
			StartMenuCoroutine(PlayMovieCoroutine("Chapter/mov/MOV_chapter_1st.mp4"));

			// PlayMovieCoroutine yields before it reads these positions and the unlock values
			// below, so the rest of Start has set them by then.
			buttonleft_orig_posx = GameObject.Find("ButtonLeft").GetComponent<RectTransform>().localPosition.x;
			buttonright_orig_posx = GameObject.Find("ButtonRight").GetComponent<RectTransform>().localPosition.x;
			titleright_orig_posy = GameObject.Find("ButtonRight").transform.Find("TitleRight").GetComponent<RectTransform>().localPosition.y;

			max_page_index_ = 0;
			max_data_index_ = 0;
			ChapterMenuDataManager chap_data = GameObject.Find("ChapterMenuDataManager").GetComponent<ChapterMenuDataManager>();
			// Scans every entry and keeps the last one whose flag is set. For example, with flags
			// set for entries 0, 1 and 4, max_data_index_ becomes 4 and max_page_index_ becomes 2,
			// even though entries 2 and 3 are unset.
			for (int i = 0; i < chap_data.GetDataNum(); i++)
			{
				if (SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag(chap_data.GetFlagName(i)))
				{
					max_page_index_ = i / 2;
					max_data_index_ = i;
				}
			}

			// Caps the reachable pages at 0 through 5, which is entries 0 to 11, however many
			// flags are set.
			max_page_index_ = Mathf.Clamp(max_page_index_, 0, 5);
		}

		public override void Update()
		{
			base.Update();

			if (IsActive() == false)
			{
				return;
			}

			if (MyInput.GetButtonDown(MyInput.Label.Cancel))
			{
				StartMenuCoroutine(ExitMenuCoroutine());
			}
			//ページ数が変わったなら、別の動画に切り替え
			else if (MyInput.GetButtonDown(MyInput.Label.L1) && page_index_ > min_page_index_)
			{
				// Going back plays the reverse clip of the page being left, so the file is picked
				// before the decrement. Going forward increments first and plays the forward clip
				// of the new page.
				StartMenuCoroutine(PlayMovieCoroutine(GetMovieFileName(true, page_index_)));
				page_index_--;
				SoundManager.Instance.PlaySE(SE.CLICK);
			}
			else if (MyInput.GetButtonDown(MyInput.Label.R1) && page_index_ < max_page_index_)
			{
				page_index_++;
				StartMenuCoroutine(PlayMovieCoroutine(GetMovieFileName(false, page_index_)));
				SoundManager.Instance.PlaySE(SE.CLICK);
			}
		}

		/// <summary>
		/// Maps a page to a clip path, with is_rev choosing the reversed clip under mov_reverse.
		/// Page 0 has no reversed clip, and any page outside 0 to 11 gives an empty string.
		/// </summary>
		private string GetMovieFileName(bool is_rev, int page_num)
		{
			switch (page_num)
			{
				case 0:
					return is_rev ? string.Empty : "Chapter/mov/MOV_chapter_3rd.mp4";
				case 1:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_3rd_re.mp4" : "Chapter/mov/MOV_chapter_3rd.mp4";
				case 2:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_4th_re.mp4" : "Chapter/mov/MOV_chapter_4th.mp4";
				case 3:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_6th_re.mp4" : "Chapter/mov/MOV_chapter_6th.mp4";
				case 4:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_7th_re.mp4" : "Chapter/mov/MOV_chapter_7th.mp4";
				case 5:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_9th_re.mp4" : "Chapter/mov/MOV_chapter_9th.mp4";
				case 6:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_Req_re.mp4" : "Chapter/mov/MOV_chapter_Req.mp4";
				case 7:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_Req3_re.mp4" : "Chapter/mov/MOV_chapter_Req3.mp4";
				case 8:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_assento_re.mp4" : "Chapter/mov/MOV_chapter_assento.mp4";
				case 9:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_happy_re.mp4" : "Chapter/mov/MOV_chapter_happy.mp4";
				case 10:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_fragment_re.mp4" : "Chapter/mov/MOV_chapter_fragment.mp4";
				case 11:
					return is_rev ? "Chapter/mov_reverse/MOV_chapter_rein_re.mp4" : "Chapter/mov/MOV_chapter_rein.mp4";
			}

			return string.Empty;
		}


		//Selection Event
		public override void OnClick(SelectableInterface button)
		{
			// This local hides the component's own gameObject; it is the clicked button's object.
			var gameObject = button.GetObject();

			// Same page-turn order as in Update, but without the click sound.
			if (gameObject.name == RIGHTPAGE)
			{
				if (page_index_ < max_page_index_)
				{
					page_index_++;
					StartMenuCoroutine(PlayMovieCoroutine(GetMovieFileName(false, page_index_)));
				}
			}
			if (gameObject.name == LEFTPAGE)
			{
				if (page_index_ > min_page_index_)
				{
					StartMenuCoroutine(PlayMovieCoroutine(GetMovieFileName(true, page_index_)));
					page_index_--;
				}
			}

			// The chapter buttons open the scenario for entry page*2 (left) or page*2+1 (right).
			if (gameObject.name == "ButtonLeft")
			{
				StartMenuCoroutine(JumpScenarioCoroutine(true));
			}

			if (gameObject.name == "ButtonRight")
			{
				StartMenuCoroutine(JumpScenarioCoroutine(false));
			}
		}

		/// <summary>
		/// Fades to black over 0.5 seconds, waits while the fade is changing, then loads the named
		/// scene.
		/// </summary>
		IEnumerator ToOtherScene(string scene_name)
		{
			SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
			while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
			{
				yield return null;
			}

			UnityEngine.SceneManagement.SceneManager.LoadScene(scene_name);
			yield return null;
		}

		/// <summary>
		/// Hides all four buttons, waits one frame, then plays movie_name on the VideoPlayerSub
		/// child and waits until it is displayed.
		/// </summary>
		IEnumerator PlayMovieCoroutine(string movie_name)
		{
			GameObject.Find("ButtonLeft").GetComponent<TweenDispControl>().hide();
			GameObject.Find("ButtonRight").GetComponent<TweenDispControl>().hide();
			GameObject.Find(RIGHTPAGE).GetComponent<TweenDispControl>().hide();
			GameObject.Find(LEFTPAGE).GetComponent<TweenDispControl>().hide();
			yield return null;

			VideoPlayerControl video_player = transform.Find("VideoPlayerSub").GetComponent<VideoPlayerControl>();
			video_player.PlayMovie(movie_name);

			//動画が準備中にフェードインが終了した場合とかに備えてwhile文で準備完了チェック
			while (video_player.IsPreparing() || (video_player.IsDisp() == false))
			{
				yield return null;
			}

			//動画が再生開始したら、フェードアウト
			{
				// A fade-out is requested only when a fade-in is currently showing. That happens,
				// for example, on entry from another scene that faded in.
				if (SingletonMonoBehaviour<FadeManager>.Instance.IsFadeInState())
				{
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
				}
			}

			// The buttons are rebuilt only after playback ends, using page_index_ as it is then.
			// Update and OnClick have already changed it before the movie started.
			while (video_player.IsPlaying())
			{
				yield return null;
			}

			ChapterMenuDataManager data_manager = GameObject.Find("ChapterMenuDataManager").GetComponent<ChapterMenuDataManager>();

			//タイトル表示を更新
			GameObject buttonleft_obj = GameObject.Find("ButtonLeft");
			GameObject buttonright_obj = GameObject.Find("ButtonRight");
			//Stringの更新
			//Left
			buttonleft_obj.GetComponent<RectTransform>().SetLocalPositionX(buttonleft_orig_posx + page_offset * page_index_);
			// Both buttons move by page_offset per page from the x values saved in Start.
			buttonright_obj.GetComponent<RectTransform>().SetLocalPositionX(buttonright_orig_posx + page_offset * page_index_);
			buttonleft_obj.GetComponent<TweenDispControl>().disp();
			buttonright_obj.GetComponent<TweenDispControl>().disp();

			// Language column for GetMessage and GetTitleMessage: 0 when the Japanese flag is set,
			// 1 otherwise.
			int lang_index = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_JP) ? 0 : 1;
			// The left button shows entry page*2, so page 2 shows entry 4. Text and Text2 receive
			// the same message.
			buttonleft_obj.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = data_manager.GetMessage(page_index_ * 2 + 0, lang_index);
			buttonleft_obj.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = data_manager.GetMessage(page_index_ * 2 + 0, lang_index);
			buttonleft_obj.transform.Find("TitleLeft").GetComponent<TextMeshProUGUI>().text = data_manager.GetTitleMessage(page_index_ * 2 + 0, lang_index);

			// A left entry with an empty message leaves the left button unselectable, so its
			// scenario cannot be opened.
			if (buttonleft_obj.transform.Find("Text").GetComponent<TextMeshProUGUI>().text == string.Empty)
			{
				buttonleft_obj.GetComponent<MyButton>().SetUnselectableFlag(true);
			}
			else
			{
				buttonleft_obj.GetComponent<MyButton>().SetUnselectableFlag(false);
			}

			//Right
			if (max_data_index_ >= page_index_ * 2 + 1)
			{
				// The right entry page*2+1 is filled only if it does not exceed max_data_index_.
				// For example, with max_data_index_ 4, page 2 clears the right texts because entry
				// 5 is beyond it.
				buttonright_obj.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = data_manager.GetMessage(page_index_ * 2 + 1, lang_index);
				buttonright_obj.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = data_manager.GetMessage(page_index_ * 2 + 1, lang_index);
				buttonright_obj.transform.Find("TitleRight").GetComponent<TextMeshProUGUI>().text = data_manager.GetTitleMessage(page_index_ * 2 + 1, lang_index);
			}
			else
			{
				buttonright_obj.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = string.Empty;
				buttonright_obj.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = string.Empty;
				buttonright_obj.transform.Find("TitleRight").GetComponent<TextMeshProUGUI>().text = string.Empty;
			}

			// The right title's y drops by 2.5 per page from its saved y, for example by 12.5 on
			// page 5.
			GameObject.Find("ButtonRight").transform.Find("TitleRight").GetComponent<RectTransform>().SetLocalPositionY(titleright_orig_posy - page_index_ * 2.5f);

			// Empty right text, including the cleared case above, makes the right button
			// unselectable.
			if (buttonright_obj.transform.Find("Text").GetComponent<TextMeshProUGUI>().text == string.Empty)
			{
				buttonright_obj.GetComponent<MyButton>().SetUnselectableFlag(true);
			}
			else
			{
				buttonright_obj.GetComponent<MyButton>().SetUnselectableFlag(false);
			}

			//とりあえず全OFFする
			GameObject.Find(LEFTPAGE).GetComponent<MyButton>().SetUnselectableFlag(true);
			// Both page buttons are first made unselectable, then re-enabled and shown below only
			// where a further page exists in that direction. Otherwise they stay hidden from the
			// hide() at the start.
			GameObject.Find(RIGHTPAGE).GetComponent<MyButton>().SetUnselectableFlag(true);

			//表示更新
			if (page_index_ > min_page_index_)
			{
				GameObject.Find(LEFTPAGE).GetComponent<TweenDispControl>().disp();
				GameObject.Find(LEFTPAGE).GetComponent<MyButton>().SetUnselectableFlag(false);
			}
			if (max_page_index_ > page_index_)
			{
				GameObject.Find(RIGHTPAGE).GetComponent<TweenDispControl>().disp();
				GameObject.Find(RIGHTPAGE).GetComponent<MyButton>().SetUnselectableFlag(false);
			}
			yield return null;
		}

		/// <summary>
		/// Reads the root, file and tag for the chosen entry and picks NovelUtil parameters by
		/// root. It then fades to white, stops the BGM, waits two real-time seconds and requests
		/// the novel scene at the tag prefixed with "*".
		/// </summary>
		IEnumerator JumpScenarioCoroutine(bool is_left_page)
		{
			ChapterMenuDataManager data_manager = GameObject.Find("ChapterMenuDataManager").GetComponent<ChapterMenuDataManager>();
			string root = data_manager.GetScenarioRoot(is_left_page ? page_index_ * 2 + 0 : page_index_ * 2 + 1);
			string file = data_manager.GetScenarioFilename(is_left_page ? page_index_ * 2 + 0 : page_index_ * 2 + 1);
			string tag = data_manager.GetScenarioTagName(is_left_page ? page_index_ * 2 + 0 : page_index_ * 2 + 1);

			if (root == "scenario_append")
			{
				NovelUtil.set_param(960, 544, root + "/");
			}
			else
			{
				NovelUtil.set_param(800, 600, root + "/");
			}
			SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_WHITE, 1.0f);
			while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
			{
				yield return null;
			}

			// The one-second BGM fade runs during the following two-second wait.
			// WaitForSecondsRealtime ignores Time.timeScale.
			SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 1.0f);
			//2秒待つ
			yield return new WaitForSecondsRealtime(2);

			SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(file, -1, "*" + tag);
		}

		/// <summary>
		/// Fades to white, waits one real-time second, then loads TitleMenuScene.
		/// </summary>
		IEnumerator ExitMenuCoroutine()
		{
			SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_WHITE, 1.0f);
			while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
			{
				yield return null;
			}

			//1秒待つ
			yield return new WaitForSecondsRealtime(1);

			UnityEngine.SceneManagement.SceneManager.LoadScene("TitleMenuScene");

			//ロード確認できるまで待つ

			yield return null;
		}

		/// <summary>
		/// Holds a forward and reverse clip pair. Nothing reads its fields.
		/// </summary>
		private class Data
		{
			private string next_movie;
			private string prev_movie;

			public Data(string next_movie, string prev_movie)
			{
				this.next_movie = next_movie;
				this.prev_movie = prev_movie;
			}
		}
	}
}
