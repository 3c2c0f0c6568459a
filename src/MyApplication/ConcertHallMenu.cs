/*
 * Runs a music-player menu that lists tracks from ConcertHallDataManager on pages of 18 buttons
 * and plays the chosen one as BGM through SoundManager. Page tabs, L1/R1 and the L/R buttons
 * switch pages, wrapping at both ends. A four-item button list toggles repeat and handles
 * previous, play/stop and next. playing_index_ and page_index_ are the shared state that
 * RefreshTexture redraws from after every change. Awake must assign data_manager before Start uses
 * it, and leaving fades to black and loads TitleMenuScene.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using TMPro;

using MyApplication.Label;

namespace MyApplication
{
	public class ConcertHallMenu : ButtonGroup
	{
		public bool IsFinished { get { return is_finished; } }

		private bool is_finished;

		/// <summary>
		/// Index of the track StopBGM last stopped, so the play button can resume it; stays -1
		/// until something is stopped.
		/// </summary>
		private int last_played_index_ = -1;
		/// <summary>
		/// Data index across all pages of the track now playing; -1 means nothing plays.
		/// </summary>
		private int playing_index_  = -1;
		/// <summary>
		/// Button slot (0 to 17) on the current page, not a data index; set by OnButtonSelected.
		/// </summary>
		private int selecting_index_ = -1;
		/// <summary>
		/// True loops the current track; false makes Update move to the next track when one ends.
		/// </summary>
		private bool repeat_one_ = true;
		private int page_index_ = 0;
		/// <summary>
		/// Recomputed in Start from the track count.
		/// </summary>
		private int page_num_ = MAX_PAGE_NUM;
		private ConcertHallDataManager data_manager;
		private const int MAX_PAGE_NUM = 7;
		/// <summary>
		/// Button slots per page; data index = page_index_ * 18 + slot.
		/// </summary>
		private const int PAGE_IMAGE_NUM = 18;

		public void Awake()
		{
			MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
			page.SetOnChangedCallback((int index) => {
				ChangePageCoroutine(index);
			});

			MenuItemTab buttonlist = GameObject.Find("ButtonList").GetComponent<MenuItemTab>();
			buttonlist.SetOnChangedCallback((int index) => {
				// Button list items: 0 toggles repeat, 1 is previous, 2 is play/stop, 3 is next.
				switch (index) {
					case 0:
						// Sprites 0 and 1 show repeat-one, sprites 2 and 3 show continuous play,
						// for the normal and selected images.
						repeat_one_ = !repeat_one_;
						SoundManager.Instance.SetBGMLoopFlag(repeat_one_);
						Transform item0 = buttonlist.transform.Find("Item0");
						Transform item0_selected = buttonlist.transform.Find("Item0").transform.Find("Selected");
						if (repeat_one_) {
							item0.GetComponent<Image>().sprite = item0.GetComponent<SpriteHolder>().sprite_list[0];
							item0_selected.GetComponent<Image>().sprite = item0.GetComponent<SpriteHolder>().sprite_list[1];
						}
						else
						{
							item0.GetComponent<Image>().sprite = item0.GetComponent<SpriteHolder>().sprite_list[2];
							item0_selected.GetComponent<Image>().sprite = item0.GetComponent<SpriteHolder>().sprite_list[3];
						}
						break;
					case 1:
						// Previous wraps from track 0 to the last track and does nothing while no
						// track plays.
						if (playing_index_ > 0)
						{
							PlayBGMCoroutine(playing_index_ - 1);
						}
						else if (playing_index_ == 0)
						{
							List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
							PlayBGMCoroutine((data_array.Count) - 1);
						}
						break;
					case 2:
						Transform item2 = buttonlist.transform.Find("Item2");
						Transform item2_selected = buttonlist.transform.Find("Item2").transform.Find("Selected");
						// Stops a playing track, or else resumes the one stopped last; if nothing
						// was ever stopped, nothing happens.
						if (playing_index_ != -1)
						{
							StopBGM();
						}
						else if (last_played_index_ != -1)
						{
							PlayBGMCoroutine(last_played_index_);
						}
						break;
					case 3:
						if (playing_index_ != -1)
						{
							// Next wraps past the end; with 20 tracks, 19 goes to 0.
							int next_index = playing_index_ + 1;
							List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
							if (next_index == data_array.Count)
							{
								next_index = 0;
							}
							PlayBGMCoroutine(next_index);
						}
						break;
				}
			});

			data_manager = GameObject.Find("ConcertHallDataManager").GetComponent<ConcertHallDataManager>();
		}

		static readonly Dictionary<ArtGalleryDataManager.TabGroupID, int> s_page_num_data = new Dictionary<ArtGalleryDataManager.TabGroupID, int> {
			{ArtGalleryDataManager.TabGroupID.HONPEN, 4 },
			{ArtGalleryDataManager.TabGroupID.ANOTHER, 2 },
			{ArtGalleryDataManager.TabGroupID.REIN, 2 },
			{ArtGalleryDataManager.TabGroupID.ILLUSTRATIONS, 3 },
		};

		// Use this for initialization
		public override void Start()
		{
			base.Start();

			Activate(true);

			GameObject.Find("ConcertHallTextButton (0)").GetComponent<MyButton>().SetFirstSelectFlag();

			SetCaption();

			{
				List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
				// Ceiling of count / 18, with at least one page: 37 tracks give 36/18+1 = 3, 36
				// give 35/18+1 = 2, and 0 give 1. Tabs at or past page_num_ are deactivated.
				page_num_ = (Mathf.Max(0, data_array.Count - 1) / PAGE_IMAGE_NUM) + 1;
				MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
				for (int i = 0; i < MAX_PAGE_NUM; i++)
				{
					if (page_num_ <= i)
					{
						page.SetDeactiveIndex(i, true);
					}
				}
			}

			SelectFirstItem(true, false);

			RefreshTexture();

			StartCoroutine(InitCoroutine());
		}

		private void SetCaption()
		{
			// The lyrics caption is added only when the playing track has a lyric file; Back is
			// always added. Clear comes first so repeated calls don't stack captions.
			bool is_lyric = false;
			List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
			if (data_array.Count > 0 && playing_index_ >= 0)
			{
				ConcertHallDataManager.ConcertHallData data = data_array[playing_index_];

				string lyric_filename = data.lyric_filename;
				if (lyric_filename != string.Empty)
				{
					is_lyric = true;
				}
			}
			transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().Clear();
			if (is_lyric)
			{
				transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.LYRICS, SystemMessageDataManager.GetMessage(SystemMessage.VIEW_LYRIC));
			}
			transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");
		}

		private IEnumerator InitCoroutine()
		{
			// Waits one frame before starting the movie.
			yield return null;

			// ロード完了(動画予約の方が早く終わるので、動画も見ておく)
			VideoPlayerControl video_player = transform.Find("VideoPlayerSub").GetComponent<VideoPlayerControl>();
			video_player.PlayMovie("MOV_config_effect.mp4", true, 0f, 1f, true);
			// Waits until the movie shows before setting the flag and fading in the screen.
			while (!video_player.IsDisp())
			{
				yield return null;
			}

			UserData.Instance.SetNovelFlag("sf.enterConcertHall", 1);
			FadeManager.Instance.RequestFadeOut(0.5f);

			yield return null;
		}


		// Update is called once per frame
		public override void Update()
		{
			base.Update();

			if (!IsActive())
			{
				return;
			}

			// With repeat off, a track that has ended moves to the next one, wrapping at the end.
			// StopBGM sets playing_index_ to -1, so a manual stop does not trigger this.
			if (!repeat_one_)
			{
				if (!SoundManager.Instance.IsBGMPlaying() && playing_index_ != -1)
				{
					int next_index = playing_index_ + 1;
					List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
					if (next_index == data_array.Count)
					{
						next_index = 0;
					}
					PlayBGMCoroutine(next_index);
				}
			}

			// キャンセルボタンでメニューに戻る
			if (MyInput.GetButtonDown(MyInput.Label.Cancel)) {
				StartMenuCoroutine(ExitMenuCoroutine());

			}
			else if (MyInput.GetButtonDown(MyInput.Label.Triangle) && selecting_index_ >= 0) {

				//　△ボタンで歌詞を表示
				if (playing_index_ < 0)
				{
					return;
				}
				// Lyrics belong to the playing track, not the focused button; an empty
				// lyric_filename means it has none.
				List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
				ConcertHallDataManager.ConcertHallData data = data_array[playing_index_];

				string lyric_filename = data.lyric_filename;
				if (lyric_filename == string.Empty)
				{
					return;
				}
				StartMenuCoroutine(DispLyricsCoroutine(lyric_filename));
			}
			else if (MyInput.GetButtonDown(MyInput.Label.L1)) {
				// L1 moves the tab selection and the page together, wrapping from page 0 to the
				// last page.
				if (page_index_ > 0) {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(page_index_ - 1);
					ChangePageCoroutine(page_index_ - 1);
				} else {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(page_num_ - 1);
					ChangePageCoroutine(page_num_ - 1);
				}
			}
			else if (MyInput.GetButtonDown(MyInput.Label.R1)) {
				// R1 wraps from the last page back to page 0.
				if (page_index_ < page_num_ - 1) {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(page_index_ + 1);
					ChangePageCoroutine(page_index_ + 1);
				} else {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(0);
					ChangePageCoroutine(0);
				}
			}
		}

		// ItemButtonが選択されるときに呼ばれる関数
		public override void OnButtonSelected(SelectableInterface button)
		{
			// The slot comes from names like "ConcertHallTextButton (7)": removing the prefix, "
			// (" and ")" leaves "7". int.Parse throws if anything else remains.
			GameObject go = button.GetObject();
			if (go.name.IndexOf("ConcertHallTextButton") != -1) {
				string title_no = go.name.Replace("ConcertHallTextButton", string.Empty);
				title_no = title_no.Replace(" (", string.Empty);
				title_no = title_no.Replace(")", string.Empty);

				selecting_index_ = int.Parse(title_no);
			} else {
			}
		}

		// クリックイベント
		public override void OnClick(SelectableInterface button)
		{
			base.OnClick(button);

			GameObject go = button.GetObject();
			// A button named "Title" leaves the menu just as Cancel does.
			if (go.name == "Title") {
				StartMenuCoroutine(ExitMenuCoroutine());
			}
			else if (go.name.IndexOf("ConcertHallTextButton") != -1) {
				string title_no = go.name.Replace("ConcertHallTextButton", string.Empty);
				title_no = title_no.Replace(" (", string.Empty);
				title_no = title_no.Replace(")", string.Empty);

				// Turns the slot into a data index; page 2, slot 5 gives 2*18+5 = 41.
				int button_index = int.Parse(title_no);
				int head_data_index = page_index_ * PAGE_IMAGE_NUM;
				int data_index = head_data_index + button_index;

				PlayBGMCoroutine(data_index);
			}
			else if (go.name.IndexOf("PageTab") != -1) {
				int index = (int)go.GetComponent<MenuItemTab>().GetValue();
			} else if (go.name.IndexOf("LButton") != -1) {
				// Same paging and wrap as L1 and R1 in Update.
				if (page_index_ > 0) {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(page_index_ - 1);
					ChangePageCoroutine(page_index_ - 1);
				} else {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(page_num_ - 1);
					ChangePageCoroutine(page_num_ - 1);
				}
			} else if (go.name.IndexOf("RButton") != -1) {
				if (page_index_ < page_num_ - 1) {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(page_index_ + 1);
					ChangePageCoroutine(page_index_ + 1);
				} else {
					SoundManager.Instance.PlaySE(SE.BUTTON);
					MenuItemTab page = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
					page.SetSelectIndex(0);
					ChangePageCoroutine(0);
				}
			}
		}

		private IEnumerator ExitMenuCoroutine()
		{
			// Resets the loop flag that this menu changed with SetBGMLoopFlag before leaving.
			SoundManager.Instance.ResetBGMLoopFlag();
			FadeManager.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);

			// Waits for the fade to black to finish before marking the menu done.
			while (FadeManager.Instance.isChanging()) {
				yield return null;
			}

			// IsFinished reports true from here on, before the scene loads.
			is_finished = true;
			VideoPlayerControl video_player = FindObjectOfType<VideoPlayerControl>();
			if (video_player != null)
			{
			}

			// Uses real time so the wait does not depend on Time.timeScale.
			yield return new WaitForSecondsRealtime(0.2f);

			// フェードアウト終了後に遷移
			SceneManager.LoadScene("TitleMenuScene");

			yield return null;
		}


		/// <summary>
		/// Runs at once despite its name: stores the page, then redraws.
		/// </summary>
		private void ChangePageCoroutine(int page_index)
		{
			page_index_ = page_index;
			RefreshTexture();
		}

		/// <summary>
		/// Redraws all 18 slots for page_index_ from the track list and playing_index_. rest_num is
		/// how many tracks remain from the page's first index and may be 0 or less.
		/// </summary>
		private void RefreshTexture()
		{
			List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
			int head_data_index = page_index_ * PAGE_IMAGE_NUM;

			int rest_num = data_array.Count - head_data_index;

			EventSystem event_system = GameObject.Find("EventSystem").GetComponent<EventSystem>();
			// If focus sits on a slot past the last track of the new page, focus moves to the last
			// filled slot without the select sound. With 40 tracks, page 2 starts at 36 and
			// rest_num is 4, so focus on slot 10 moves to slot 3.
			if (event_system.currentSelectedGameObject) {
				GameObject go = event_system.currentSelectedGameObject;
				if (go.name.IndexOf("ConcertHallTextButton") != -1) {
					string title_no = go.name.Replace("ConcertHallTextButton", string.Empty);
					title_no = title_no.Replace(" (", string.Empty);
					title_no = title_no.Replace(")", string.Empty);
					int button_index = int.Parse(title_no);

					if (rest_num <= button_index) {
						GameObject another = GameObject.Find("ConcertHallTextButton (" + (rest_num - 1) + ")");
						if (another && another.GetComponent<MyButton>()) {
							another.GetComponent<MyButton>().SetSelectSEEnabled(false);
							another.GetComponent<MyButton>().Select();
							another.GetComponent<MyButton>().SetSelectSEEnabled(true);
						}
					}
				}
			}

			// Slots past the end are blanked, disabled, made unselectable and have both icons made
			// transparent.
			for (int i = 0; i < PAGE_IMAGE_NUM; ++i) {
				int data_index = i + head_data_index;
				if (data_array.Count <= data_index) {
					GameObject button = GameObject.Find("ConcertHallTextButton (" + i + ")");
					button.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = string.Empty;
					button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = string.Empty;
					button.transform.Find("TextNo2").GetComponent<TextMeshProUGUI>().text = string.Empty;
					button.transform.Find("TextNo").GetComponent<TextMeshProUGUI>().text = string.Empty;
					button.GetComponent<MyButton>().enabled = false;
					button.GetComponent<MyButton>().SetUnselectableFlag(true);
					Color col = button.transform.Find("Image_lyric").GetComponent<Image>().color;
					col.a = 0.0f;
					button.transform.Find("Image_lyric").GetComponent<Image>().color = col;
					button.transform.Find("Image_note").GetComponent<Image>().color = col;
				} else {
					ConcertHallDataManager.ConcertHallData data = data_array[data_index];

					GameObject button = GameObject.Find("ConcertHallTextButton (" + i + ")");
					button.GetComponent<MyButton>().enabled = true;
					button.GetComponent<MyButton>().SetUnselectableFlag(false);

					// Text2 and TextNo2 are shown only on the playing track's slot.
					if (data_index == playing_index_)
					{
						button.transform.Find("Text2").GetComponent<TextMeshProUGUI>().enabled = true;
						button.transform.Find("TextNo2").GetComponent<TextMeshProUGUI>().enabled = true;
					}
					else
					{
						button.transform.Find("Text2").GetComponent<TextMeshProUGUI>().enabled = false;
						button.transform.Find("TextNo2").GetComponent<TextMeshProUGUI>().enabled = false;
					}

					// LANG_JP selects disp_text, otherwise disp_text_en. "00" pads to two digits,
					// so 5 gives "05" and 123 gives "123".
					if (UserData.Instance.GetFlag(UserData.Flags.LANG_JP))
					{
						button.transform.Find("TextNo2").GetComponent<TextMeshProUGUI>().text = data_index.ToString("00") + ". ";
						button.transform.Find("TextNo").GetComponent<TextMeshProUGUI>().text = data_index.ToString("00") + ". ";
						button.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = data.disp_text;
						button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = data.disp_text;

					}
					else
					{
						button.transform.Find("TextNo2").GetComponent<TextMeshProUGUI>().text = data_index.ToString("00") + ". ";
						button.transform.Find("TextNo").GetComponent<TextMeshProUGUI>().text = data_index.ToString("00") + ". ";
						button.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = data.disp_text_en;
						button.transform.Find("Text2").GetComponent<TextMeshProUGUI>().text = data.disp_text_en;
					}

					// Three-digit numbers are wider, so the title moves from x 70 to 87 for
					// indices of 100 and up.
					Vector3 vec = new Vector3((data_index >= 100) ? 87 : 70, button.transform.Find("Text2").transform.localPosition.y, button.transform.Find("Text2").transform.localPosition.z);
					button.transform.Find("Text").transform.localPosition = vec;
					button.transform.Find("Text2").transform.localPosition = vec;

					string lyric_filename = data.lyric_filename;
					// The lyric icon shows only when the track has a lyric file.
					if (lyric_filename != string.Empty)
					{
						Color col = button.transform.Find("Image_lyric").GetComponent<Image>().color;
						col.a = 1.0f;
						button.transform.Find("Image_lyric").GetComponent<Image>().color = col;
					}
					else
					{
						Color col = button.transform.Find("Image_lyric").GetComponent<Image>().color;
						col.a = 0.0f;
						button.transform.Find("Image_lyric").GetComponent<Image>().color = col;
					}

					// The note icon marks only the playing track.
					if (data_index == playing_index_)
					{
						Color col = button.transform.Find("Image_note").GetComponent<Image>().color;
						col.a = 1.0f;
						button.transform.Find("Image_note").GetComponent<Image>().color = col;
					}
					else
					{
						Color col = button.transform.Find("Image_note").GetComponent<Image>().color;
						col.a = 0.0f;
						button.transform.Find("Image_note").GetComponent<Image>().color = col;
					}
				}
			}

			// Lets the base ButtonGroup react to the changed items.
			OnItemChanged();
		}


		/// <summary>
		/// Returns null if the file is missing; otherwise it reads all bytes and decodes them with
		/// LoadImage, which sizes the texture to the image.
		/// </summary>
		private Texture2D CreateTexture(string path)
		{
			if (!File.Exists(path)) {
				return null;
			}

			FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
			BinaryReader bin = new BinaryReader(fileStream);
			byte[] contents = bin.ReadBytes((int)bin.BaseStream.Length);
			bin.Close();

			Texture2D texture = new Texture2D(480, 270);
			texture.LoadImage(contents);

			return texture;
		}


		/// <summary>
		/// Runs at once despite its name. playing_index_ is set before RefreshTexture so the
		/// highlight and note icon follow the new track. An index out of range throws. The loop
		/// flag is set again for every track.
		/// </summary>
		private void PlayBGMCoroutine(int data_index)
		{
			List<ConcertHallDataManager.ConcertHallData> data_array = data_manager.GetDataArray();
			playing_index_ = data_index;
			ConcertHallDataManager.ConcertHallData data = data_array[data_index];
			BGM bgm_label = BGMLabel.GetLabel(data.bgm_file_name);
			SoundManager.Instance.PlayBGM(bgm_label, SoundManager.BGM_LAYER.FIELD_DEFAULT);
			SoundManager.Instance.SetBGMLoopFlag(repeat_one_);

			if (UserData.Instance.GetFlag(UserData.Flags.LANG_JP))
			{
				GameObject.Find("PlayingBGMText").GetComponent<TextMeshProUGUI>().text = data_index.ToString("00") + ". " + data.disp_text;
			}
			else
			{
				GameObject.Find("PlayingBGMText").GetComponent<TextMeshProUGUI>().text = data_index.ToString("00") + ". " + data.disp_text_en;
			}
			RefreshTexture();

			MenuItemTab buttonlist = GameObject.Find("ButtonList").GetComponent<MenuItemTab>();
			Transform item2 = buttonlist.transform.Find("Item2");
			Transform item2_selected = buttonlist.transform.Find("Item2").transform.Find("Selected");
			// Play/stop sprites 2 and 3 show the playing state; StopBGM sets 0 and 1.
			item2.GetComponent<Image>().sprite = item2.GetComponent<SpriteHolder>().sprite_list[2];
			item2_selected.GetComponent<Image>().sprite = item2.GetComponent<SpriteHolder>().sprite_list[3];

			SetCaption();

			OnItemChanged();
		}

		private IEnumerator DispLyricsCoroutine(string file_name)
		{
			// 言語の取得
			string lang_tag = "jp";
			// Uses "lyrics_jp" unless LANG_EN is set, then "lyrics_en"; the file name picks the
			// sprite in that bundle.
			if (UserData.Instance.GetFlag(UserData.Flags.LANG_EN))
			{
				lang_tag = "en";
			}
			Sprite sprite_image = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData("lyrics_" + lang_tag, file_name);

			TweenDispControl image_tween = GameObject.Find("MainImage").GetComponent<TweenDispControl>();
			image_tween.GetComponent<Image>().sprite = sprite_image;
			image_tween.disp();

			// 必ず一息おく
			yield return new WaitForSecondsRealtime(1.0f);

			// After the one-second pause, this waits for Submit, Cancel or a left click, then
			// hides the image and pauses again.
			while (!MyInput.GetButtonDown(MyInput.Label.Submit) && !MyInput.GetButtonDown(MyInput.Label.Cancel) && !Input.GetMouseButtonDown(0)) { yield return null; }

			image_tween.hide();

			// 必ず一息おく
			yield return new WaitForSecondsRealtime(1.0f);
			
			yield return null;
		}

		private void StopBGM()
		{
			// Keeps the stopped index for resume, then fades the BGM out over 0.5 seconds and
			// clears the now-playing text.
			last_played_index_ = playing_index_;
			playing_index_ = -1;
			SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
			GameObject.Find("PlayingBGMText").GetComponent<TextMeshProUGUI>().text = string.Empty;
			RefreshTexture();

			MenuItemTab buttonlist = GameObject.Find("ButtonList").GetComponent<MenuItemTab>();
			Transform item2 = buttonlist.transform.Find("Item2");
			Transform item2_selected = buttonlist.transform.Find("Item2").transform.Find("Selected");
			item2.GetComponent<Image>().sprite = item2.GetComponent<SpriteHolder>().sprite_list[0];
			item2_selected.GetComponent<Image>().sprite = item2.GetComponent<SpriteHolder>().sprite_list[1];
		}

		/// <summary>
		/// Bilinear resample. incX reduces to 1/targetWidth, so output pixel px samples u = (px %
		/// w)/w and v = floor(px / w)/h. With w = 4, px 5 samples u 0.25 in row 1. Apply uploads
		/// the pixels.
		/// </summary>
		private Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
		{
			Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
			Color[] rpixels = result.GetPixels(0);
			float incX = (1.0f / (float)source.width) * ((float)source.width / targetWidth);
			float incY = (1.0f / (float)source.height) * ((float)source.height / targetHeight);
			for (int px = 0; px < rpixels.Length; px++) {
				rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * Mathf.Floor(px / targetWidth));
			}
			result.SetPixels(rpixels, 0);
			result.Apply();
			return result;
		}
	}
}
