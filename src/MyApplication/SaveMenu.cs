using System.Collections;
using UnityEngine;
using TMPro;
using MyApplication.Label;

namespace MyApplication
{
    /// <summary>
    /// The save and load screen of the prefab "SaveMenu". A page holds 20 slots; pages 0-5 are the
    /// player's saves, 6 the quick saves and 7 the auto saves, which only load mode shows. Save mode is
    /// the default; SetLoadMode, called before the first frame, turns it into a load screen. Each slot
    /// shows the date, title and message of its info file, or nothing when empty. L1/R1 turn the page.
    /// It reports IsFinished on Cancel or once a load is requested; the caller destroys it.
    /// Child objects, under this component's object:
    ///   MyButtons "Slot0".."Slot19", first in hierarchy order, each with TextMeshProUGUI children
    ///   "Date", "Title" and "Message";
    ///   MyButtons "LButton" and "RButton" (previous and next page; optional, no "Text" child);
    ///   TextMeshProUGUI "ModeText" (Save or Load) and "PageText" (the page's name), both optional.
    /// </summary>
    public class SaveMenu : SubMenuBase
    {
        public const int SLOT_NUM = 20;
        const int SAVE_PAGE_NUM = 6;
        const int LOAD_PAGE_NUM = 8;

        bool is_load_mode_ = false;
        bool is_finished_ = false;
        int page_ = 0;
        int page_step_ = 0;
        int chosen_slot_ = -1;
        bool[] filled_ = new bool[SLOT_NUM];

        public static int GetSaveDataIndex(int page, int slot)
        {
            return page * SLOT_NUM + slot;
        }

        public bool IsFinished { get { return is_finished_; } }

        public void SetLoadMode()
        {
            is_load_mode_ = true;
        }

        int PageNum { get { return is_load_mode_ ? LOAD_PAGE_NUM : SAVE_PAGE_NUM; } }

        public override void Start()
        {
            base.Start();
            StartCoroutine(MenuCoroutine());
        }

        /// <summary>
        /// Opens on the page of the last save, then handles page turns and chosen slots until Cancel.
        /// </summary>
        IEnumerator MenuCoroutine()
        {
            SetText(gameObject, "ModeText", SystemMessageDataManager.GetMessage(is_load_mode_ ? SystemMessage.MENU_LOAD : SystemMessage.MENU_SAVE));
            int last = SingletonMonoBehaviour<UserData>.Instance.LastSavedIndex;
            page_ = (0 <= last && last / SLOT_NUM < PageNum) ? last / SLOT_NUM : 0;
            disp();
            Deactivate();
            yield return Refresh();
            Activate(false);
            SelectFirstItem(true, true);

            while (!IsCanceled())
            {
                if (MyInput.GetButtonDown(MyInput.Label.L1)) { page_step_ = -1; }
                else if (MyInput.GetButtonDown(MyInput.Label.R1)) { page_step_ = 1; }

                if (page_step_ != 0)
                {
                    page_ = (page_ + page_step_ + PageNum) % PageNum;
                    page_step_ = 0;
                    Deactivate();
                    yield return Refresh();
                    Activate(false);
                }
                else if (0 <= chosen_slot_)
                {
                    int slot = chosen_slot_;
                    chosen_slot_ = -1;
                    Deactivate();
                    if (!is_load_mode_)
                    {
                        yield return Save(slot);
                    }
                    else if (filled_[slot])
                    {
                        yield return Load(slot);
                        yield break;
                    }
                    Activate(false);
                }
                yield return null;
            }
            Deactivate(true);
            is_finished_ = true;
        }

        /// <summary>
        /// Reads the page into memory and shows each slot's info file, as the novel scene writes it.
        /// </summary>
        IEnumerator Refresh()
        {
            SetText(gameObject, "PageText", PageName(page_));
            while (SingletonMonoBehaviour<SaveRequestManager>.Instance.IsSaving)
            {
                yield return null;
            }
            ConsoleSaveManager.LoadLiveSavePageData(page_);
            while (!ConsoleSaveManager.pageLoadComplete && !ConsoleSaveManager.loadCorrupt)
            {
                yield return null;
            }
            for (int slot = 0; slot < SLOT_NUM; slot++)
            {
                NovelSceneMain.SaveDataInfo info = null;
                BinarySerializer serializer = new BinarySerializer();
                if (!ConsoleSaveManager.loadCorrupt && serializer.BeginLoad(NovelSceneMain.GetInfoFileName(GetSaveDataIndex(page_, slot))))
                {
                    info = NovelSceneMain.SerializeInfo(serializer);
                    serializer.EndLoad();
                }
                filled_[slot] = info != null;

                SelectableInterface button = FindSelectable("Slot" + slot);
                if (button == null) { continue; }
                SetText(button.GetObject(), "Date", info != null ? info.datetime : string.Empty);
                SetText(button.GetObject(), "Title", info != null ? info.title : string.Empty);
                SetText(button.GetObject(), "Message", info != null ? info.disp_message : string.Empty);
            }
        }

        /// <summary>
        /// Asks before overwriting, saves through the novel scene and shows the page again.
        /// </summary>
        IEnumerator Save(int slot)
        {
            if (filled_[slot])
            {
                yield return CommonDialog.StartYesNoDialog(SystemMessageDataManager.GetMessage(SystemMessage.SAVELOAD_CONFIRM));
                if (!CommonDialog.GetIsYes()) { yield break; }
            }
            NovelSceneMain novel_scene = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
            novel_scene.SaveExec(page_, slot);
            while (novel_scene.IsSaving)
            {
                yield return null;
            }
            yield return Refresh();
        }

        /// <summary>
        /// Starts the novel scene from the slot, as the quick load does; the page is already in memory.
        /// </summary>
        IEnumerator Load(int slot)
        {
            SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
            SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(string.Empty, GetSaveDataIndex(page_, slot));
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }
            is_finished_ = true;
        }

        string PageName(int page)
        {
            if (page == 6) { return SystemMessageDataManager.GetMessage(SystemMessage.GUIDE_QUICKSAVE); }
            if (page == 7) { return SystemMessageDataManager.GetMessage(SystemMessage.CONFIG_AUTO_SAVE); }
            return (page + 1) + " / " + SAVE_PAGE_NUM;
        }

        static void SetText(GameObject parent, string name, string text)
        {
            GameObject target = parent.FindChildObjectRecursive(name);
            if (target && target.GetComponent<TextMeshProUGUI>())
            {
                target.GetComponent<TextMeshProUGUI>().text = text;
            }
        }

        public override void OnClick(SelectableInterface button)
        {
            base.OnClick(button);
            string name = button.GetObject().name;
            int slot;
            if (name == "LButton") { page_step_ = -1; }
            else if (name == "RButton") { page_step_ = 1; }
            else if (name.StartsWith("Slot") && int.TryParse(name.Substring(4), out slot) && slot < SLOT_NUM) { chosen_slot_ = slot; }
        }
    }
}
