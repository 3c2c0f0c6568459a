/*
 * Runs the art gallery menu: pages of twelve thumbnail slots, switched with L1/R1, the page tab or
 * on-screen L/R buttons, and a viewer that opens from a slot. page_index_ is one page number
 * counted across all tab groups. RefreshTexture and DispImageCoroutine split it into a group and a
 * page within that group using s_page_num_data, then read that group's list from
 * ArtGalleryDataManager. In the viewer, DispImageCoroutine shows each entry through
 * DispImageCoroutineSub (still images with scrolling) or DispMovieCoroutineSub (movies). Each of
 * these writes next_move_ when it returns, and DispImageCoroutine reads it to choose the next
 * entry or to close. Awake must find the data manager before Start calls RefreshTexture.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.SceneManagement;

using UnityEngine.UI;
using UnityEngine.Video;
using System.Collections.Generic;

using MyApplication;

namespace MyApplication{
    /// <summary>
    /// アートギャラリーのメニュー画面を管理するクラス
    /// </summary>
    public class ArtGalleryMenu : ButtonGroup {

        /// <summary>
        /// Slots per page. Slot objects are named "saveslot" plus a two-digit index ("saveslot00"
        /// to "saveslot11"), and list position = slot + page-within-group * 12.
        /// </summary>
        const int PAGE_IMAGE_NUM = 12;
        /// <summary>
        /// Used both as the highest tab index that SetPlatformSetting may deactivate and as the
        /// highest slot index in the PREV_IMAGE wrap, where it equals PAGE_IMAGE_NUM - 1.
        /// </summary>
        const int MAX_PAGE_NUM = 11;    // 最大11+1=12ページ

        /// <summary>
        /// Set to true only after ExitMenuCoroutine's fade to black has finished, shortly before
        /// the title scene is loaded.
        /// </summary>
        private bool is_finished = false;
        public bool IsFinished {
            get { return is_finished; }
        }

        /// <summary>
        /// Inclusive range of reachable global pages; L1/R1 wrap between the two ends.
        /// SetPlatformSetting overwrites both with 0 and 3 before any paging happens.
        /// </summary>
        private int max_page_index = 10;
        private int min_page_index = 0;

        /// <summary>
        /// Global page number across tab groups, in TabGroupID numeric order. For example, if the
        /// first two group values had 4 and 2 pages, page 5 would be page 1 of the second group.
        /// </summary>
        private int page_index_ = 0;

        private TweenDispControl button_caption_root;

        /// <summary>
        /// Written by the viewer sub-coroutines right before they return, then read by
        /// DispImageCoroutine to pick the next entry or to close.
        /// </summary>
        private NEXT_MOVE next_move_ = NEXT_MOVE.CLOSE;

        private ArtGalleryDataManager data_manager;

        /// <summary>
        /// Pages per tab group. Every TabGroupID value below NUM must have an entry, because the
        /// group search indexes this dictionary with each of them and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        static private readonly Dictionary<ArtGalleryDataManager.TabGroupID, int> s_page_num_data = new Dictionary<ArtGalleryDataManager.TabGroupID, int>{
            {ArtGalleryDataManager.TabGroupID.HONPEN, 4 },
            {ArtGalleryDataManager.TabGroupID.ANOTHER, 2 },
            {ArtGalleryDataManager.TabGroupID.REIN, 2 },
            {ArtGalleryDataManager.TabGroupID.ILLUSTRATIONS, 3 },
        };

        /// <summary>
        /// 初期化
        /// </summary>
        public void Awake() {
            // The tab callback passes no direction, so ChangePageCoroutine derives the slide
            // direction by comparing the new index with the current page.
            MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
            tab.SetOnChangedCallback((int index) => {
                StartMenuCoroutine(ChangePageCoroutine(index));
            });

            // Looked up here in Awake so that it is already set when Start calls RefreshTexture.
            data_manager = GameObject.Find("ArtGalleryDataManager").GetComponent<ArtGalleryDataManager>();
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        public override void Start() {
            base.Start();

            // The returned caption object is kept so the tab's Up navigation can point at its Back
            // button below.
            GameObject cancel_captionpart = transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");

            SoundManager.Instance.PlayBGM(Label.BGM.ルチオレ, SoundManager.BGM_LAYER.FIELD_DEFAULT, 1.0f, false);

            button_caption_root = GameObject.Find("ButtonCaptionRoot").GetComponent<TweenDispControl>();

            // Navigation is a struct, so it is copied, edited and assigned back; editing the
            // property result in place would not reach the tab.
            Navigation select_nav;
            select_nav = GameObject.Find("PageTab").GetComponent<MenuItemTab>().navigation;
            select_nav.selectOnUp = cancel_captionpart.GetComponentInChildren<MyButton>();
            GameObject.Find("PageTab").GetComponent<MenuItemTab>().navigation = select_nav;

            // Must run before RefreshTexture because it sets page_index_ and the page range that
            // the thumbnails are built from.
            SetPlatformSetting();

            SelectFirstItem(true);

            RefreshTexture();

            Activate(false);

            // Started last so its one-frame delay runs after the setup above.
            StartCoroutine(InitCoroutine());

        }

        /// <summary>
        /// Shifts the tab items and the header right, shows only HonpenHeader, limits paging to
        /// pages 0 to 3 and selects the first page.
        /// </summary>
        private void SetPlatformSetting() {
            MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();

            // The four tab items move by 1800 units and the header by 1800 * 0.44635, about 803.4.
            float delta_x = 1800.0f;
            SetOffset(tab.transform.Find("Item0").gameObject, delta_x);
            SetOffset(tab.transform.Find("Item1").gameObject, delta_x);
            SetOffset(tab.transform.Find("Item2").gameObject, delta_x);
            SetOffset(tab.transform.Find("Item3").gameObject, delta_x);
            SetOffset(GameObject.Find("HonpenHeader"), delta_x * 0.44635f);

            GameObject.Find("HonpenHeader").SetActive(true);
            GameObject.Find("ReinHeader").SetActive(false);
            GameObject.Find("IllustHeader").SetActive(false);
            GameObject.Find("FDHeader").SetActive(false);

            // HeaderText is hidden no matter which header is shown.
            GameObject.Find("HeaderText").SetActive(false);

            {
                min_page_index = 0;
                max_page_index = 3;

                page_index_ = min_page_index;

                // Tab indices outside the allowed range, up to MAX_PAGE_NUM, are disabled.
                for (int i = 0; i <= MAX_PAGE_NUM; ++i) {
                    // With the range 0 to 3, this loop deactivates tab indices 4 to 11, which is
                    // eight tabs.
                    if (i < min_page_index || max_page_index < i) {
                        tab.SetDeactiveIndex(i);
                    }
                }

                // Selecting the tab here puts its highlight on the page that RefreshTexture will
                // draw in Start.
                tab.SetSelectIndex(page_index_);
            }
        }

        /// <summary>
        /// Adds the offset to local x only. Each call moves the object again, so calling this twice
        /// shifts it twice.
        /// </summary>
        private void SetOffset(GameObject obj, float offset) {
            Vector3 pos = obj.transform.localPosition;
            pos = new Vector3(pos.x + offset, pos.y, pos.z);
            obj.transform.localPosition = pos;
        }

        /// <summary>
        /// Defers one frame, starts the looping background movie, and lifts the fade only once the
        /// video reports it is shown, so the screen does not open on an empty background.
        /// </summary>
        private IEnumerator InitCoroutine() {

            yield return null;

            VideoPlayerControl video_player = transform.Find("VideoPlayerSub").GetComponent<VideoPlayerControl>();
            video_player.PlayMovie("MOV_config_effect.mp4", true, 0.0f, 1.0f, true);

            while (!video_player.IsDisp()) {
                yield return null;
            }

            // Stores value 1 under this novel flag in the user data when the gallery is entered.
            SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag("sf.enterArtGallery", 1);

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

            yield return null;
        }

        /// <summary>
        /// 更新処理
        /// </summary>
        public override void Update() {
            // The base update runs before the active check, so it still runs while input here is
            // ignored.
            base.Update();

            if (!IsActive()) {
                return;
            }

            if (MyInput.GetButtonDown(MyInput.Label.Cancel)) {
                StartMenuCoroutine(ExitMenuCoroutine());
            } else if (MyInput.GetButtonDown(MyInput.Label.L1)) {
                // At the first page, L1 wraps to the last page, for example from page 0 to page 3.
                // The button sound plays in both branches.
                if (page_index_ > min_page_index) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(page_index_ - 1);
                    // Passes an explicit direction so the slide stays "MoveRight" even on the
                    // wrap, where comparing indices would give the other direction.
                    StartMenuCoroutine(ChangePageCoroutine(page_index_ - 1, true, true));
                } else {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(max_page_index);
                    StartMenuCoroutine(ChangePageCoroutine(max_page_index, true, true));
                }
            } else if (MyInput.GetButtonDown(MyInput.Label.R1)) {
                // At the last page, R1 wraps to the first page, for example from page 3 to page 0,
                // with the left slide forced.
                if (page_index_ < max_page_index) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(page_index_ + 1);
                    StartMenuCoroutine(ChangePageCoroutine(page_index_ + 1, true, false));
                } else {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(min_page_index);
                    StartMenuCoroutine(ChangePageCoroutine(min_page_index, true, false));
                }
            }
        }

        /// <summary>
        /// ボタンクリック時に呼ばれるコールバック
        /// </summary>
        /// <param name="button"></param>
        public override void OnClick(SelectableInterface button) {
            // Dispatches on object names: the title button, a slot inside a "saveslot" parent, the
            // page tab, and the on-screen L and R buttons.
            GameObject button_obj = button.GetObject();

            if (button_obj.name == "Title") {
                StartMenuCoroutine(ExitMenuCoroutine());
            } else if (button_obj.transform.parent.name.IndexOf("saveslot") != -1) {
                // The slot number comes from the parent's name, for example "saveslot07" gives 7.
                // int.Parse throws FormatException if what remains is not a number.
                int slot_index = int.Parse(button_obj.transform.parent.name.Replace("saveslot", string.Empty));

                StartMenuCoroutine(DispImageCoroutine(slot_index));
            } else if (button_obj.name.IndexOf("PageTab") != -1) {
                int page_index = (int)button_obj.GetComponent<MenuItemTab>().GetValue();

                StartMenuCoroutine(ChangePageCoroutine(page_index));
            } else if (button_obj.name.IndexOf("LButton") != -1) {
                if (page_index_ > min_page_index) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(page_index_ - 1);
                    StartMenuCoroutine(ChangePageCoroutine(page_index_ - 1, true, true));
                } else {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(max_page_index);
                    StartMenuCoroutine(ChangePageCoroutine(max_page_index, true, true));
                }
            } else if (button_obj.name.IndexOf("RButton") != -1) {
                if (page_index_ < max_page_index) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(page_index_ + 1);
                    StartMenuCoroutine(ChangePageCoroutine(page_index_ + 1, true, false));
                } else {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    MenuItemTab tab = GameObject.Find("PageTab").GetComponent<MenuItemTab>();
                    tab.SetSelectIndex(min_page_index);
                    StartMenuCoroutine(ChangePageCoroutine(min_page_index, true, false));
                }
            }
        }

        /// <summary>
        /// メニューを終了します。
        /// </summary>
        private IEnumerator ExitMenuCoroutine() {

            // Waits for the fade to black to finish before marking the menu finished.
            // WaitForSecondsRealtime is not affected by Time.timeScale.
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }

            is_finished = true;

            // 暗転待ち
            yield return new WaitForSecondsRealtime(0.2f);

            // タイトルメニューへ戻る
            SceneManager.LoadScene("TitleMenuScene");

            // Code after this runs only if the coroutine is still running after LoadScene.
            yield return null;
        }

        /// <summary>
        /// ページを変更します。
        /// </summary>
        /// <param name="page_index"></param>
        private IEnumerator ChangePageCoroutine(int page_index, bool use_move_right_param=false, bool is_move_right_param=false) {

            // With no explicit direction, moving to a lower index plays "MoveRight". For example,
            // a tab change from page 3 to page 1 slides right.
            Animator anime = GetComponent<Animator>();

            bool is_move_right = use_move_right_param ? is_move_right_param : page_index_ > page_index;

            // Updated before the animation starts, so anything reading page_index_ during the
            // slide already sees the target page.
            page_index_ = page_index;
            
            if (is_move_right) {
                anime.Play("MoveRight");
            } else {
                anime.Play("MoveLeft");
            }

            yield return new WaitForSecondsRealtime(0.5f);

            while (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime == GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length) {
                yield return null;
            }

            // Thumbnails are swapped between the out and in animations, while the old page has
            // slid away.
            RefreshTexture();

            // The in-animation enters from the side opposite to the exit, so the new page follows
            // the old one in the same direction.
            if (is_move_right) {
                anime.Play("InFromLeft");
            } else {
                anime.Play("InFromRight");
            }

            yield return new WaitForSecondsRealtime(0.5f);

            yield return null;

            while (GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime == GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length) {
                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Finds the group and page-within-group for page_index_, then fills each of the twelve
        /// slots from that group's list. Slots with no entry are hidden and made unselectable.
        /// </summary>
        private void RefreshTexture() {

            int page_index_sum = 0;
            int page_index = 0;

            ArtGalleryDataManager.TabGroupID src_tab = ArtGalleryDataManager.TabGroupID.NUM;

            for (int i = 0; i < (int)ArtGalleryDataManager.TabGroupID.NUM; ++i) {
                // page_index is the page offset within the group, taken before adding this
                // group's size. page_index_sum becomes the first global page of the next group, so
                // the loop stops at the first group whose end lies past page_index_.
                page_index = page_index_ - page_index_sum;

                page_index_sum += s_page_num_data[(ArtGalleryDataManager.TabGroupID)i];

                if (page_index_ < page_index_sum) {
                    src_tab = (ArtGalleryDataManager.TabGroupID)i;
                    break;
                }
            }

            // When page_index_ is at or beyond the total page count, no group matches and the
            // slots keep their previous contents.
            if (src_tab == ArtGalleryDataManager.TabGroupID.NUM) {
                return;
            }

            List<ArtGalleryDataManager.ArtGalleryData> data_array = data_manager.GetDataArray(src_tab);

            for (int i = 0; i < PAGE_IMAGE_NUM; ++i) {
                // Raycasts are turned on for every slot, including hidden ones; the Shine button's
                // unselectable flag is what varies.
                GameObject.Find("saveslot" + i.ToString("00")).GetComponent<CanvasGroup>().blocksRaycasts = true;

                // Example: a group list of 30 entries on page 2 covers indices 24 to 35, so slots
                // 0 to 5 show entries 24 to 29 and slots 6 to 11 are hidden.
                if (data_array.Count <= i + page_index * PAGE_IMAGE_NUM) {
                    Transform transform = GameObject.Find("saveslot" + i.ToString("00")).transform.Find("Shine");
                    transform.GetComponent<MyButton>().SetUnselectableFlag(true);

                    Image[] images = GameObject.Find("saveslot" + i.ToString("00")).GetComponentsInChildren<Image>();
                    foreach (Image image in images) {
                        Color col = image.color;
                        col.a = 0.0f;
                        image.color = col;
                    }

				// Hidden slots skip the thumbnail lookup below, so their Image and NoData states
				// stay as they were.
				continue;
                }

                {
                    // Undoes the hiding of an earlier page, because slot objects are reused across
                    // pages.
                    Transform transform = GameObject.Find("saveslot" + i.ToString("00")).transform.Find("Shine");
                    transform.GetComponent<MyButton>().SetUnselectableFlag(false);

                    Image[] images = GameObject.Find("saveslot" + i.ToString("00")).GetComponentsInChildren<Image>();
                    foreach (Image image in images) {
                        Color col = image.color;
                        col.a = 1.0f;
                        image.color = col;
                    }
                }

                ArtGalleryDataManager.ArtGalleryData data = data_array[i + page_index * PAGE_IMAGE_NUM];

                string file_name = data.thumb_name;

                // Thumbnails come from the "ui_images" bundle. When none is found, the slot shows
                // its NoData image instead of a thumbnail.
                Sprite thumb_image = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData("ui_images", file_name);
                if (thumb_image == null) {
                    GameObject.Find("saveslot" + i.ToString("00")).transform.Find("Image").GetComponent<Image>().enabled = false;
                    GameObject.Find("saveslot" + i.ToString("00")).transform.Find("NoData").GetComponent<Image>().enabled = true;
                    GameObject.Find("saveslot" + i.ToString("00")).transform.Find("New").GetComponent<Image>().enabled = false;
                    continue;
                }

                GameObject.Find("saveslot" + i.ToString("00")).transform.Find("Image").GetComponent<Image>().enabled = true;
                GameObject.Find("saveslot" + i.ToString("00")).transform.Find("NoData").GetComponent<Image>().enabled = false;

                GameObject.Find("saveslot" + i.ToString("00")).transform.Find("Image").GetComponent<Image>().sprite = thumb_image;

                // The New badge is turned off for every filled slot.
                GameObject.Find("saveslot" + i.ToString("00")).transform.Find("New").GetComponent<Image>().enabled = false;
            }
        }

        private void SetCaptionDisp(bool is_disp) {
            if (is_disp) {
                button_caption_root.disp();
            } else {
                button_caption_root.hide();
            }
        }

        /// <summary>
        /// Clears and rebuilds the caption row. "Another" is added only when the entry has more
        /// than one file; the other four captions always appear.
        /// </summary>
        private void SetCaption(bool is_multi_disp, bool need_scroll) {
            GameObject.Find("ButtonCaptionImage").GetComponent<ButtonCaptionUI>().Clear();

            if (is_multi_disp) {
                GameObject.Find("ButtonCaptionImage").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.DECIDE, "Another");
            }

            GameObject.Find("ButtonCaptionImage").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.TRIANGLE, "Hide");
            GameObject.Find("ButtonCaptionImage").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.L, "Prev");
            GameObject.Find("ButtonCaptionImage").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.R, "Next");
            GameObject.Find("ButtonCaptionImage").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");
        }

        /// <summary>
        /// Returns null when the file is missing, otherwise reads the whole file. The 480x270 size
        /// is only the starting size, because Texture2D.LoadImage resizes the texture to the
        /// decoded image.
        /// </summary>
        private Texture2D CreateTexture(string path) {
            if (File.Exists(path) == false) {
                return null;
            }

            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader bin = new BinaryReader(fs);
            byte[] texture_bytes = bin.ReadBytes((int)bin.BaseStream.Length);
            bin.Close();

            Texture2D texture = new Texture2D(480, 270);
            texture.LoadImage(texture_bytes);

            return texture;
        }

        /// <summary>
        /// Combines the global page with the slot, for example page 2 slot 5 gives 2 * 12 + 5 = 29.
        /// LoadCoroutine uses this value.
        /// </summary>
        private int GetSaveDataIndex(int slot_index) {
            return page_index_ * PAGE_IMAGE_NUM + slot_index;
        }

        /// <summary>
        ///　画像を表示します。
        /// </summary>
        private IEnumerator DispImageCoroutine(int slot_index) {

            // Does the same group search as RefreshTexture, then loops through the clicked entry's
            // files. After each file it follows next_move_ to another file, a neighbouring slot or
            // closing.
            int page_index_sum = 0;
            int page_index = 0;

            ArtGalleryDataManager.TabGroupID src_tab = ArtGalleryDataManager.TabGroupID.NUM;

            for (int i = 0; i < (int)ArtGalleryDataManager.TabGroupID.NUM; ++i) {
                page_index = page_index_ - page_index_sum;

                page_index_sum += s_page_num_data[(ArtGalleryDataManager.TabGroupID)i];

                if (page_index_ < page_index_sum) {
                    src_tab = (ArtGalleryDataManager.TabGroupID)i;
                    break;
                }
            }

            List<ArtGalleryDataManager.ArtGalleryData> data_array = data_manager.GetDataArray(src_tab);

            // First list index of the current page. For example, page 1 of a group starts at index
            // 12.
            int data_start_index = page_index * PAGE_IMAGE_NUM;

            ArtGalleryDataManager.ArtGalleryData data = data_array[slot_index + data_start_index];

            // Position in the entry's image_file_name array. It resets to 0 whenever the entry
            // changes.
            int index = 0;

            while (true) {
		// Every entry needs at least two file names, because index 1 is read here. A non-empty
		// second name turns on the "Another" caption and the Submit input.
		bool is_multi_page = data.image_file_name[1] != string.Empty;

                // Wraps around so that repeated ANOTHER_PAGE cycles through the entry's files.
                if (index == data.image_file_name.Length) {
                    index = 0;
                }

                // Empty names are skipped without yielding.
                if (data.image_file_name[index] == string.Empty) {
                    ++index;
                    continue;
                }

                // Any name containing ".mp4" is played as a movie; every other name is loaded as a
                // sprite.
                if (data.image_file_name[index].IndexOf(".mp4") == -1) {
                    yield return DispImageCoroutineSub(data.image_file_name[index], data.GetDirName(), is_multi_page);
                } else {
                    yield return DispMovieCoroutineSub(data.image_file_name[index]);
                }

                if (next_move_ == NEXT_MOVE.CLOSE) {
                    break;
                } else if (next_move_ == NEXT_MOVE.ANOTHER_PAGE) {
                    ++index;
                    continue;
                } else if (next_move_ == NEXT_MOVE.NEXT_IMAGE) {
                    // Advances to the next filled slot, wrapping to 0. Example: with 30 entries on
                    // page 2 (start 24), moving on from slot 5 passes slots 6 to 11, which have no
                    // entry, and lands on slot 0.
                    while (true) {
                        ++slot_index;
                        if (slot_index >= PAGE_IMAGE_NUM) {
                            slot_index = 0;
                        }

                        if (data_array.Count > slot_index + data_start_index) {
                            break;
                        }
                    }
                    data = data_array[slot_index + data_start_index];
                    index = 0;
                } else if (next_move_ == NEXT_MOVE.PREV_IMAGE) {
                    // Steps back; below slot 0 it jumps to the last filled slot, Min(11, Count -
                    // start - 1). With 30 entries and start 24 that is Min(11, 5) = 5.
                    while (true) {
                        --slot_index;
                        if (slot_index < 0) {
                            slot_index = Mathf.Min(MAX_PAGE_NUM, data_array.Count - data_start_index - 1);
                        }

                        if (data_array.Count > slot_index + data_start_index) {
                            break;
                        }
                    }

                    data = data_array[slot_index + data_start_index];

                    index = 0;
                }

                // One-frame wait, so the button press that ended the previous file is not read
                // again by the next one.
                yield return null;
            }

            // On close, hides the main image and captions, then waits one real-time second before
            // the coroutine ends.
            TweenDispControl image_disp = GameObject.Find("MainImage").GetComponent<TweenDispControl>();
            image_disp.hide();

            SetCaptionDisp(false);

            yield return new WaitForSecondsRealtime(1.0f);

            yield return null;
        }

        /// <summary>
        /// Tries the "bgimage" bundle first and then "ui_images". The sprite must exist in one of
        /// them because its rect is read below. The image is fitted to 1920 wide or 1080 high, and
        /// the other axis scrolls.
        /// </summary>
        private IEnumerator DispImageCoroutineSub(string image_file_name, string dir_name, bool is_multi) {

            string file_name = image_file_name;

            Sprite sprite_image = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData("bgimage", file_name);
            if (!sprite_image) {
                sprite_image = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetSpriteData("ui_images", file_name);
            }

            GameObject image_fade_obj = GameObject.Find("MainImage2");
            TweenDispControl image_fade = image_fade_obj.GetComponent<TweenDispControl>();
            Vector2 size_delta = image_fade_obj.GetComponent<RectTransform>().sizeDelta;


            // スクロール判定
            bool vertical_scroll = (sprite_image.rect.height / sprite_image.rect.width > 9.0f / 16.0f);

            // Taller than 16:9 scrolls vertically. Example: 1920x2160 has ratio 1.125 > 0.5625, so
            // the size is 1920x2160 and the range is ±540. Example: 3840x1080 uses 1080*3.556 =
            // 3840 by 1080, with a range of ±960.
            size_delta.x = 1920.0f;
            size_delta.y = 1920.0f * (sprite_image.rect.height / sprite_image.rect.width);

            float min_scroll_value = -(size_delta.y - 1080) / 2.0f;
            float max_scroll_value = (size_delta.y - 1080) / 2.0f;

            if (!vertical_scroll) {
                size_delta.x = 1080.0f * (sprite_image.rect.width / sprite_image.rect.height);
                size_delta.y = 1080.0f;

                min_scroll_value = -(size_delta.x - 1920) / 2.0f;
                max_scroll_value = (size_delta.x - 1920) / 2.0f;
            }

            // An exact 16:9 image gives a range of 0, so need_scroll is false.
            bool need_scroll = (min_scroll_value > 1.0f || max_scroll_value > 1.0f);

            SetCaption(is_multi, need_scroll);


            SetCaptionDisp(true);

            image_fade_obj.GetComponent<RectTransform>().sizeDelta = size_delta;
            // Both layouts start at the max end of the range: Y = +540 in the tall example, X =
            // -960 in the wide one.
            if (vertical_scroll) {
                image_fade_obj.GetComponent<RectTransform>().SetLocalPositionX(0.0f);
                image_fade_obj.GetComponent<RectTransform>().SetLocalPositionY(max_scroll_value);
            } else {
                image_fade_obj.GetComponent<RectTransform>().SetLocalPositionX(-max_scroll_value);
                image_fade_obj.GetComponent<RectTransform>().SetLocalPositionY(0.0f);
            }
            image_fade.GetComponent<Image>().sprite = sprite_image;

            // When the fade manager reports the fade-in state, as after a movie that ended with
            // anything but CLOSE, the image is placed at once and the screen fades back. Otherwise
            // MainImage2 tweens in over one second.
            if (!SingletonMonoBehaviour<FadeManager>.Instance.IsFadeInState()) {
                image_fade.disp();

                yield return new WaitForSecondsRealtime(1.0f);
            } else {
                image_fade.disp();
                image_fade.change_immediate();

                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                    yield return null;
                }
            }

            // The sprite and layout are handed over to MainImage, which the scroll loop below
            // moves, and MainImage2 is hidden at once so only one copy stays visible.
            GameObject image_disp_obj = GameObject.Find("MainImage");
            TweenDispControl image_disp = image_disp_obj.GetComponent<TweenDispControl>();
            size_delta = image_disp_obj.GetComponent<RectTransform>().sizeDelta;

            // 画像を確実な位置にセットする。
            size_delta.x = 1920.0f;
            // Recomputes the same size as above so both layers match exactly; the scroll limits
            // are reused as they are.
            size_delta.y = 1920.0f * (sprite_image.rect.height / sprite_image.rect.width);

            if (!vertical_scroll) {
                size_delta.x = 1080.0f * (sprite_image.rect.width / sprite_image.rect.height);
                size_delta.y = 1080.0f;
            }
            
            image_disp_obj.GetComponent<RectTransform>().sizeDelta = size_delta;
            if (vertical_scroll) {
                image_disp_obj.GetComponent<RectTransform>().SetLocalPositionX(0.0f);
                image_disp_obj.GetComponent<RectTransform>().SetLocalPositionY(max_scroll_value);
            } else {
                image_disp_obj.GetComponent<RectTransform>().SetLocalPositionX(-max_scroll_value);
                image_disp_obj.GetComponent<RectTransform>().SetLocalPositionY(0.0f);
            }

            image_disp.GetComponent<Image>().sprite = sprite_image;
            image_disp.disp();

            image_disp.change_immediate();
            image_fade.hide();
            image_fade.change_immediate();

            // 待ち
            bool auto_scroll = true;
            // Starts where the image was placed, at max_scroll_value.
            float scroll_value = max_scroll_value;

            while (true) {
                // Submit counts only for entries with several files. Otherwise the checks fall
                // through to Cancel, L1 and R1.
                if (MyInput.GetButtonDown(MyInput.Label.Submit) && is_multi) {
                    next_move_ = NEXT_MOVE.ANOTHER_PAGE;
                    break;
                } else if (MyInput.GetButtonDown(MyInput.Label.Cancel)) {
                    next_move_ = NEXT_MOVE.CLOSE;
                    break;
                } else if (MyInput.GetButtonDown(MyInput.Label.L1)) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    next_move_ = NEXT_MOVE.PREV_IMAGE;
                    break;
                } else if (MyInput.GetButtonDown(MyInput.Label.R1)) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    next_move_ = NEXT_MOVE.NEXT_IMAGE;
                    break;
                }

                if (auto_scroll) {
                    // Dividing deltaTime by 0.01666 scales the step to a 60 Hz frame: 2 units per
                    // frame at 60 fps, 4 at 30 fps, about 120 units per second.
                    scroll_value -= (Time.deltaTime / 0.01666f) * 2.0f;
                }

                // && binds tighter than ||, so Triangle always toggles the captions, while a mouse
                // click toggles them only when they are hidden.
                if (MyInput.GetButtonDown(MyInput.Label.Triangle) || !button_caption_root.is_disp() && Input.GetMouseButtonDown(0)) {
                    SetCaptionDisp(!GameObject.Find("ButtonCaptionRoot").GetComponent<TweenDispControl>().is_disp());
                }

                // 左スティックで移動
                if (Input.GetAxis("Vertical") < -0.05f) {
                    // Any stick deflection beyond 0.05 stops auto-scroll for the rest of this
                    // image. The step is 4 units per 60 Hz frame times the axis value, with the
                    // sign flipped.
                    auto_scroll = false;
                    scroll_value -= (Time.deltaTime / 0.01666f) * 4.0f * Input.GetAxis("Vertical");
                } else if (Input.GetAxis("Vertical") > 0.05f) {
                    // Uses the same formula as the branch above, because the sign of the axis
                    // value already gives the direction.
                    auto_scroll = false;
                    scroll_value -= (Time.deltaTime / 0.01666f) * 4.0f * Input.GetAxis("Vertical");
                } else if ((vertical_scroll && MyInput.GetButton(MyInput.Label.Down)) || (!vertical_scroll && MyInput.GetButton(MyInput.Label.Right))) {
                    auto_scroll = false;
                    scroll_value += (Time.deltaTime / 0.01666f) * 4.0f;
                } else if ((vertical_scroll && MyInput.GetButton(MyInput.Label.Up)) || (!vertical_scroll && MyInput.GetButton(MyInput.Label.Left))) {
                    // Up or Left lowers the scroll value at the same rate.
                    auto_scroll = false;
                    scroll_value -= (Time.deltaTime / 0.01666f) * 4.0f;
                }

                // Keeps the image within its edges, for example between -540 and 540 for the tall
                // example. When the range is 0, the value stays at 0.
                scroll_value = Mathf.Clamp(scroll_value, min_scroll_value, max_scroll_value);
                if (vertical_scroll) {
                    image_disp_obj.GetComponent<RectTransform>().SetLocalPositionX(0.0f);
                    image_disp_obj.GetComponent<RectTransform>().SetLocalPositionY(scroll_value);
                } else {
                    image_disp_obj.GetComponent<RectTransform>().SetLocalPositionX(-scroll_value);
                    image_disp_obj.GetComponent<RectTransform>().SetLocalPositionY(0.0f);
                }

                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Fades to black and plays the movie on the same VideoPlayerSub that shows the background
        /// loop. It raises the movie image above a white backdrop, waits for input, then puts the
        /// order and the background loop back.
        /// </summary>
        private IEnumerator DispMovieCoroutineSub(string image_file_name) {
            SetCaption(false, false);

            SetCaptionDisp(true);

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }

            VideoPlayerControl video_player = transform.Find("VideoPlayerSub").GetComponent<VideoPlayerControl>();
            Transform movie_image = transform.Find("MovieImage");
            Transform white_image = transform.Find("WhiteImage");

            video_player.PlayMovie(image_file_name, true, 0.0f, 1.0f, true);
            // The fade is lifted only once preparation ends, so the screen never shows a movie
            // that has not loaded.
            while (video_player.IsPreparing()) {
                yield return null;
            }

            white_image.GetComponent<Image>().enabled = true;

            // Saved so that the MovieImage sibling order can be restored after playback.
            int old_pos = movie_image.GetSiblingIndex();
            // In uGUI, later siblings draw on top, so this places the movie directly above the
            // white backdrop.
            movie_image.SetSiblingIndex(white_image.GetSiblingIndex() + 1);


            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }

            // Movies have no Submit handling and no scrolling. Only Cancel, L1, R1 and the caption
            // toggle are checked.
            while (true) {
                if (MyInput.GetButtonDown(MyInput.Label.Cancel)) {
                    next_move_ = NEXT_MOVE.CLOSE;
                    break;
                } else if (MyInput.GetButtonDown(MyInput.Label.L1)) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    next_move_ = NEXT_MOVE.PREV_IMAGE;
                    break;
                } else if (MyInput.GetButtonDown(MyInput.Label.R1)) {
                    SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                    next_move_ = NEXT_MOVE.NEXT_IMAGE;
                    break;
                }

                if (MyInput.GetButtonDown(MyInput.Label.Triangle) || !button_caption_root.is_disp() && Input.GetMouseButtonDown(0)) {
                    SetCaptionDisp(!GameObject.Find("ButtonCaptionRoot").GetComponent<TweenDispControl>().is_disp());
                }

                yield return null;
            }

            // Changes happen behind the fade to black, so the reordering and the movie switch stay
            // hidden.
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }

            movie_image.SetSiblingIndex(old_pos);
            white_image.GetComponent<Image>().enabled = false;

            // Restarts the same looping background movie that InitCoroutine starts.
            video_player.PlayMovie("MOV_config_effect.mp4", true, 0.0f, 1.0f, true);

            while (video_player.IsPreparing()) {
                yield return null;
            }

            TweenDispControl image_disp = GameObject.Find("MainImage").GetComponent<TweenDispControl>();
            image_disp.hide();
            image_disp.change_immediate();

            // The screen is faded back only on CLOSE. For NEXT or PREV it stays black until the
            // next entry lifts it, as DispImageCoroutineSub does in its fade-in branch.
            if (next_move_ == NEXT_MOVE.CLOSE) {
                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                    yield return null;
                }
            }

            yield return null;
        }

        /// <summary>
        /// Resamples with bilinear filtering into a new texture of the target size. incX simplifies
        /// to 1/targetWidth and incY to 1/targetHeight.
        /// </summary>
        Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight) {
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
            Color[] rpixels = result.GetPixels(0);
            float incX = ((1.0f / source.width) * ((float)source.width / targetWidth));
            float incY = ((1.0f / source.height) * ((float)source.height / targetHeight));
            for (int px = 0; px < rpixels.Length; px++) {
                // Pixels are in row-major order. For a 4x2 target, px 5 gives x = 1 and y = 1,
                // which sample at (0.25, 0.5).
                rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth), incY * Mathf.Floor(px / targetWidth));
            }
            result.SetPixels(rpixels, 0);
            // Only mip level 0 is written; Apply recomputes the lower mip levels from it, because
            // the texture was created with mipmaps.
            result.Apply();
            return result;
        }


        /// <summary>
        ///　ロードします。
        /// </summary>
        private IEnumerator LoadCoroutine(int slot_index) {

            // A slot whose Image component is disabled (no thumbnail, or NoData) ends the
            // coroutine before anything loads.
            Transform image_transform = GameObject.Find("saveslot" + slot_index.ToString("00")).transform.Find("Image");
            Transform button_transform = GameObject.Find("saveslot" + slot_index.ToString("00")).transform.Find("Shine");

            if (!image_transform.GetComponent<Image>().enabled) {
                yield break;
            }

            CommonDialog.DispMessageDialog("now loading...");

            //ウェイト追加
            yield return new WaitForSecondsRealtime(0.3f);

            // The BGM is stopped and the fade to black starts together, so both run while the
            // dialog is hidden and the novel scene is requested.
            SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
            SoundManager.Instance.PlaySE(Label.SE.金貨の音);
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);

            yield return new WaitForSecondsRealtime(0.1f);

            CommonDialog.HideMessageDialog();

            // The save index comes from the global page and the slot through GetSaveDataIndex.
            SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(string.Empty, GetSaveDataIndex(slot_index), string.Empty, false);

            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Set by the viewer sub-coroutines. ANOTHER_PAGE is only set for entries with several
        /// files, and only the image viewer sets it.
        /// </summary>
        private enum NEXT_MOVE {
            ANOTHER_PAGE,
            NEXT_IMAGE,
            PREV_IMAGE,
            CLOSE,
        }
    }
}
