/*
 * Runs the title screen menu. Start claims the generic TitleItem slots for the PC main layout and
 * hides the slots left over. It then greys out and locks the entries whose unlock flags from
 * UserData are unset, and hands the label map to ButtonGroup before activating the group. While
 * the menu runs, selecting a button shows the background image with the same name. Clicking a
 * button dispatches on its GameObject name: local coroutines wait for FadeManager and then load a
 * scene, TransitionManager starts novel scenes, a SaveMenu is opened for loading, or the game
 * quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace MyApplication
{
    public class TitleMenuRoot : ButtonGroup
    {
        /// <summary>
        /// Keys must equal the GameObject names given by SetItemName, because those names are the
        /// lookup keys. The map also holds names that the active layout does not use, such as
        /// AnotherTitle under the PC main layout.
        /// </summary>
        private static Dictionary<string, Label.SystemMessage> message_label_list = new Dictionary<string, Label.SystemMessage>()
        {
            {"MainTitle",      Label.SystemMessage.TITLE_HONPEN},
            {"AnotherTitle",    Label.SystemMessage.TITLE_REQUIEM},
            {"ReinTitle",      Label.SystemMessage.TITLE_REIN},
            {"ShortStories", Label.SystemMessage.TITLE_SHORT_STO},
            {"LoadGame", Label.SystemMessage.TITLE_LOAD},
            {"Chapter", Label.SystemMessage.TITLE_CHAPTER},
            {"Config", Label.SystemMessage.TITLE_CONFIG},
            {"Extra", Label.SystemMessage.TITLE_EXTRA},
            {"Password", Label.SystemMessage.TITLE_PASSWORD},
            {"ArtGallery", Label.SystemMessage.TITLE_ARTGALLERY},
            {"ConcertHall", Label.SystemMessage.TITLE_CONCERTHALL },
            {"Omake", Label.SystemMessage.TITLE_OMAKE},
            {"Quit", Label.SystemMessage.TITLE_QUIT},
        };
        /// <summary>
        /// These flags are read once in Start and checked again in OnClick, so a locked entry
        /// ignores clicks and does not depend only on its greyed, unselectable look.
        /// </summary>
        private bool is_another_opened = false;
        private bool is_rein_opened = false;
        private bool is_ss_opened = false;
        private bool is_chapter_opened = false;
        private bool is_extra_opened = false;

        public override void Start()
        {
            // The base ButtonGroup setup runs before any item is renamed or locked.
            base.Start();

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

            // The title music plays on the FIELD_DEFAULT layer. In OnClick, LoadGame is the only
            // branch that leaves this music playing.
            SoundManager.Instance.PlayBGM(Label.BGM.REENCARNACAO__INST, SoundManager.BGM_LAYER.FIELD_DEFAULT, 1f, false, 0f, 1f);

            SwapBGImage("Default", true);

            // TransitionManager sets Time.timeScale to 0 while fading into a novel scene, so
            // normal time is restored here before the menu runs.
            Time.timeScale = 1.0f;
            is_another_opened = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.fataend", true);
            is_rein_opened = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioFD", true);
            is_ss_opened = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioFD", true);
            is_chapter_opened = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.mainprologue", true);
            is_extra_opened = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.appendEND", true);
            is_extra_opened = SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.fataend", true);

            // The layout must be applied first, because the greying calls below look items up by
            // the names it assigns.
            SetItemsForPC_MAIN();
            // Entries that this layout does not contain (AnotherTitle, ReinTitle, ShortStories and
            // Extra under PC main) are simply skipped inside SetTextColorDark.
            if (!is_another_opened) { SetTextColorDark("AnotherTitle", false); }
            if (!is_rein_opened) { SetTextColorDark("ReinTitle", false); }
            if (!is_ss_opened) { SetTextColorDark("ShortStories", false); }
            if (!is_chapter_opened) { SetTextColorDark("Chapter", false); }
            // One flag locks four entries at once.
            if (!is_extra_opened)
            {
                SetTextColorDark("Extra", false);
                SetTextColorDark("ArtGallery", false);
                SetTextColorDark("ConcertHall", false);
                SetTextColorDark("Omake", false);
            }
            
            // The label map and the group initialisation follow naming and locking, so the group
            // starts with the final names and states.
            SetButtonLabelList(message_label_list);
            Init(true);
            Activate(true);
        }

        /// <summary>
        /// Renames TitleItem0 through TitleItem8 in turn, then deactivates every TitleItem slot
        /// that kept its generic name.
        /// </summary>
        void SetItemsDefault()
        {
            // The post-increment gives the first name to TitleItem0 and the next one to
            // TitleItem1.
            int index = 0;
            SetItemName(index++, "MainTitle");
            SetItemName(index++, "AnotherTitle");
            SetItemName(index++, "ReinTitle");
            SetItemName(index++, "ShortStories");
            SetItemName(index++, "LoadGame");
            SetItemName(index++, "Chapter");
            SetItemName(index++, "Config");
            SetItemName(index++, "Extra");
            SetItemName(index++, "Password");
            RemoveUnusedItems();
        }

        /// <summary>
        /// Eight names take TitleItem0 to TitleItem7. RemoveUnusedItems then deactivates any of
        /// TitleItem8 to TitleItem14 that exist.
        /// </summary>
        void SetItemsForPC_MAIN()
        {
            int index = 0;
            SetItemName(index++, "MainTitle");
            SetItemName(index++, "LoadGame");
            SetItemName(index++, "Chapter");
            SetItemName(index++, "Config");
            SetItemName(index++, "ArtGallery");
            SetItemName(index++, "ConcertHall");
            SetItemName(index++, "Omake");
            SetItemName(index++, "Quit");
            RemoveUnusedItems();
        }

        /// <summary>
        /// Nine names take TitleItem0 to TitleItem8. RemoveUnusedItems then deactivates any of
        /// TitleItem9 to TitleItem14 that exist.
        /// </summary>
        void SetItemsForPC_Another()
        {
            int index = 0;
            SetItemName(index++, "AnotherTitle");
            SetItemName(index++, "LoadGame");
            SetItemName(index++, "ShortStories");
            SetItemName(index++, "Chapter");
            SetItemName(index++, "Config");
            SetItemName(index++, "ArtGallery");
            SetItemName(index++, "ConcertHall");
            SetItemName(index++, "Omake");
            SetItemName(index++, "Quit");
            RemoveUnusedItems();
        }

        /// <summary>
        /// Eleven names take TitleItem0 to TitleItem10, and TestEntryMenu is moved up to match this
        /// layout.
        /// </summary>
        void SetItemsForNoveCollection()
        {
            int index = 0;
            SetItemName(index++, "MainTitle");
            SetItemName(index++, "AnotherTitle");
            SetItemName(index++, "SeventhCoat");
            SetItemName(index++, "Erasmus");
            SetItemName(index++, "ShortStories");
            SetItemName(index++, "LoadGame");
            SetItemName(index++, "Chapter");
            SetItemName(index++, "Config");
            SetItemName(index++, "Extra");
            SetItemName(index++, "Password");
            SetItemName(index++, "Quit");

            // TestEntryMenuを上に70px移動
            Vector3 pos = GameObject.Find("TestEntryMenu").GetComponent<RectTransform>().localPosition;
            // localPosition returns a Vector3 copy, so the changed copy must be assigned back on
            // the next line. For example, y = -200 becomes -130.
            pos.y += 70; // 選択肢１個分
            GameObject.Find("TestEntryMenu").GetComponent<RectTransform>().localPosition = pos;
            RemoveUnusedItems();
        }

        /// <summary>
        /// Renamed slots no longer match "TitleItem"+i, so only unclaimed slots are found and
        /// deactivated. For example, after the PC main layout, TitleItem8 onward are hidden. Slot
        /// numbers of 15 or above are never checked.
        /// </summary>
        void RemoveUnusedItems()
        {
            // 各要素名の後ろに番号がついているので、見つけたらActiveを切っておく
            for (int i = 0; i < 15; ++i)
            {
                GameObject o = GameObject.Find("TitleItem" + i);
                // Unity's implicit bool conversion is false when Find returns no object, so
                // missing numbers are skipped.
                if (o)
                {
                    o.SetActive(false);
                }
            }
        }

        /// <summary>
        /// A slot with this index must exist and be active, because GameObject.Find only returns
        /// active objects and the result is used without a null check.
        /// </summary>
        void SetItemName(int index, string name)
        {
            GameObject menu_item = GameObject.Find("TitleItem" + index);
            menu_item.name = name;
        }

        /// <summary>
        /// Reverses SetTextColorDark: both text layers turn white and the button becomes selectable
        /// again.
        /// </summary>
        public void SetTextColorLight(string name)
        {
            MyButton t_button = FindSelectable(name).GetButtonObject().GetButtonObject();
            t_button.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().color = Color.white;
            t_button.transform.Find("Text2").GetComponent<TMPro.TextMeshProUGUI>().color = Color.white;
            t_button.GetComponent<MyButton>().SetUnselectableFlag(false);
        }
        /// <summary>
        /// A name that FindSelectable cannot resolve is ignored. Both text layers are set to mid
        /// grey, and the button is always marked unselectable.
        /// </summary>
        public void SetTextColorDark(string name, bool hide = false)
        {
            SelectableInterface selectableInterface = FindSelectable(name);
            if (selectableInterface == null)
            {
                return;
            }
            MyButton t_button = selectableInterface.GetButtonObject().GetButtonObject();
            // With hide set, the alpha is 0, so the text becomes invisible while the button keeps
            // its slot. Without hide, the three-argument Color is opaque grey.
            if (hide)
            {
                t_button.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().color =
                    new Color(0.5f, 0.5f, 0.5f, 0);
                t_button.transform.Find("Text2").GetComponent<TMPro.TextMeshProUGUI>().color =
                    new Color(0.5f, 0.5f, 0.5f, 0);
            }
            else
            {
                t_button.transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().color =
                    new Color(0.5f, 0.5f, 0.5f);
                t_button.transform.Find("Text2").GetComponent<TMPro.TextMeshProUGUI>().color =
                    new Color(0.5f, 0.5f, 0.5f);
            }
            
            t_button.GetComponent<MyButton>().SetUnselectableFlag(true);
        }

        /// <summary>
        /// The background child that shares the button's name is shown. If no child has that name,
        /// every background is hidden.
        /// </summary>
        public override void OnButtonSelected(SelectableInterface button)
        {
            // 表示している背景のみTweenDispをかける
            SwapBGImage(button.GetButtonObject().name);
            base.OnButtonSelected(button);
        }
        /// <summary>
        /// These are independent if checks, but the names differ, so at most one branch runs. A
        /// locked entry returns before any sound plays, so clicking it does nothing audible.
        /// </summary>
        public override void OnClick(SelectableInterface button)
        {
            GameObject obj = button.GetObject();

            // ボタンオブジェクト名でシーン遷移先を決める
            if (obj.name == "Main")
            {
                // The novel branches configure NovelUtil and then leave the fade and scene load to
                // TransitionManager, whereas the scene branches use the local fade coroutines.
                Event.NovelUtil.set_param(800.0f, 600.0f, "scenario/");
                SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("scenario");
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Another")
            {
                Event.NovelUtil.set_param(800.0f, 600.0f, "scenarioFD/");
                SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("scenarioFD");
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Rein")
            {
                Event.NovelUtil.set_param(960.0f, 544.0f, "scenario_append/");
                // Unlike the Main and Another branches, this branch passes a script path that
                // includes its folder.
                SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("scenario_append/append_00");
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "MainTitle")
            {
                StartMenuCoroutine(ToOtherScene("MainTitle"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "AnotherTitle")
            {
                if(!is_another_opened)
                {
                    return;
                }
                StartMenuCoroutine(ToOtherScene("AnotherTitle"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "ReinTitle")
            {
                if (!is_rein_opened)
                {
                    return;
                }
                StartMenuCoroutine(ToOtherScene("ReinTitle"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "ShortStories")
            {
                if (!is_ss_opened)
                {
                    return;
                }
                // Short stories use their own set_param values and folder, and request the "title"
                // script with the default save index of -1.
                Event.NovelUtil.set_param(3840.0f, 2160.0f, "scenario_ss/");
                SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("title");
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Chapter")
            {
                if(!is_chapter_opened)
                {
                    return;
                }
                // Chapter is the only target that fades through white.
                StartMenuCoroutine(ToOtherScene("ChapterMenu", true));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Extra")
            {
                if(!is_extra_opened)
                {
                    return;
                }
                StartMenuCoroutine(ToOtherScene("ExtraMenu"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "ToTitle")
            {
                StartMenuCoroutine(ToOtherScene("TitleMenuScene"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "LoadGame")
            {
                // No click sound is played and the BGM keeps running, because this branch returns
                // to this menu after the save menu closes.
                StartMenuCoroutine(LoadGameCoroutine());
            }
            if (obj.name == "Config")
            {
                StartMenuCoroutine(ToOptionsCoroutine());
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Password")
            {
                StartMenuCoroutine(ToOtherScene("QuizMenu"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "ConcertHall")
            {
                StartMenuCoroutine(ToOtherScene("ConcertHallScene"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "ArtGallery")
            {
                StartMenuCoroutine(ToOtherScene("ArtGalleryScene"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Omake")
            {
                Event.NovelUtil.set_param(800.0f, 600.0f, "scenario/");
                SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene("omake");
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "SeventhCoat")
            {
                StartMenuCoroutine(ToOtherScene("SeventhCoatTitle"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }
            if (obj.name == "Erasmus")
            {
                StartMenuCoroutine(ToOtherScene("ErasmusTitle"));
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
            }

            if (obj.name == "Quit")
            {
                // The click sound starts before the BGM stops, and the quit coroutine delays
                // Application.Quit until the one-second fade ends.
                SoundManager.Instance.PlaySE(Label.SE.CLICK, 0.0f, 1.0f, -1, false);
                SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
                StartMenuCoroutine(QuitGameCoroutine());
            }
        }

        /// <summary>
        /// Fades to black and waits, opens the SaveMenu prefab in load mode, and polls it every
        /// frame until it reports IsFinished. It then destroys the menu and fades back.
        /// </summary>
        IEnumerator LoadGameCoroutine()
        {
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.2f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }

            // A SaveMenu prefab must exist under a Resources folder; otherwise the instantiation
            // below has no prefab to copy.
            GameObject menu_prefab = Resources.Load<GameObject>("SaveMenu");
            GameObject menu_obj = GameObject.Instantiate<GameObject>(menu_prefab);
            var save_menu = menu_obj.GetComponentInChildren<SaveMenu>();
            save_menu.SetLoadMode();
            // 終了待
            while (!save_menu.IsFinished)
            {
                yield return null;
            }
            GameObject.Destroy(menu_obj);

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
            yield return null;
        }
        IEnumerator QuitGameCoroutine()
        {
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 1.0f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }

            // In the Unity editor Application.Quit has no effect, so the screen stays faded.
            Application.Quit();
            yield return null;
        }
        IEnumerator ToOptionsCoroutine()
        {
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }

            SceneManager.LoadScene("OptionMenuScene");
            yield return null;
        }
        /// <summary>
        /// The white argument only selects the fade colour. Every scene load waits until
        /// FadeManager stops changing.
        /// </summary>
        IEnumerator ToOtherScene(string scene_name, bool white = false)
        {
            if (white)
            {
                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_WHITE, 0.5f);
            }
            else
            {
                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            }
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }

            SceneManager.LoadScene(scene_name);
            yield return null;
        }

        /// <summary>
        /// Every TweenDispControl under BGImages is shown if its name matches exactly and hidden
        /// otherwise. For example, SwapBGImage("Config") shows only the child named Config. With
        /// immediate set, each image jumps straight to its end state instead of tweening.
        /// </summary>
        void SwapBGImage(string name, bool immediate = false)
        {
            GameObject partent = GameObject.Find("BGImages");
            var imgs = partent.transform.GetComponentsInChildren<TweenDispControl>();
            foreach (var b in imgs)
            {
                if (b.gameObject.name == name)
                {
                    b.disp();
                }
                else
                {
                    b.hide();
                }

                if (immediate)
                {
                    b.change_immediate();
                }
            }
        }
    }
}
