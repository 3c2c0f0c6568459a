/*
 * Groups the selectable menu items found under this object so they can be turned on and off and
 * given a keyboard or controller selection together. Init collects every MyButton, MenuItemSlider,
 * MenuItemToggle, MenuItemSelect, MenuItemTab and MenuItemList child into button_list_ and
 * registers itself as their parent. Activate and Deactivate switch raycasts and Selectable
 * components and keep active_button_ so the same item is selected again later. Update brings the
 * selection back when a move is pressed and nothing usable is selected. The coroutine helpers
 * deactivate the group while a coroutine runs and reactivate it afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using MyApplication.Label;

public class ButtonGroup : MonoBehaviour
{
    /// <summary>
    /// The item to restore as the selection when the group is activated again; Deactivate sets it
    /// from the EventSystem and Activate(true) clears it.
    /// </summary>
    private SelectableInterface active_button_;

    /// <summary>
    /// Set only by Activate and cleared by Deactivate and Init; Update reacts to input only while
    /// it is true.
    /// </summary>
    private bool is_active_ = false;

    /// <summary>
    /// グループを構成するボタンのリスト
    /// </summary>
    protected List<SelectableInterface> button_list_ = new List<SelectableInterface>();

    // Use this for initialization
    public virtual void Start()
    {
        Init();
    }

    /// <summary>
    /// 言語が切り替わった時の再初期化
    /// </summary>
    /// 言語を中途で切り替えると古いボタンの情報が残るため
    /// 再初期化時にリストの中を舐め切る
    public void OnItemChanged()
    {
        EventSystem event_sys = GameObject.Find("EventSystem").GetComponent<EventSystem>();

        // UIが言語切り替え中に変更･再生成され、ボタンが参照できなくなることがあるため
        // 選択対象のGameObjectが存在する場合に参照を更新する
        if (event_sys.currentSelectedGameObject != null && event_sys.currentSelectedGameObject.GetComponent<SelectableInterface>() != null)
        {
            // Find returns the matching entry of the old list, or null if the selected object's
            // SelectableInterface is not in this group.
            active_button_ = button_list_.Find(elem => elem == event_sys.currentSelectedGameObject.GetComponent<SelectableInterface>());
        }

        // Init returns at once while the list holds anything, so the list must be emptied first to
        // make it collect the regenerated children.
        button_list_.Clear();
        // Init always resets is_active_ to false, so the flag is saved here to decide whether to
        // activate again.
        bool active = is_active_;
        Init(false);
        if (active)
        {
            // Passing false keeps the active_button_ found above, so the same item is selected
            // again after the rebuild.
            Activate(false);
        }
    }

    /// <summary>
    /// ボタングループを作る
    /// </summary>
    /// <param name="change_state">
    /// 状態を初期化するか
    /// 言語が切り替わった時に再初期化する場合、状態を初期化すると
    /// 画面が途切れ途切れに見えたり、音声が途中で途切れるようになるので
    /// 状態を変化させないようする
    /// </param>
    public virtual void Init(bool change_state = true)
    {
        // Makes Init run only once per filled list; a second call, such as Start after an earlier
        // manual Init, changes nothing.
        if (button_list_.Count != 0)
        {
            return;
        }

        // Passing true also collects children that are inactive now. The order of the six type
        // scans fixes each item's position in button_list_, which SelectItem indexes and
        // SelectFirstItem's fallback uses.
        MyButton[] button_list = gameObject.GetComponentsInChildren<MyButton>(true);
        foreach (MyButton child_button in button_list)
        {
            if (change_state)
            {
                child_button.SetNormalstate();
            }
            child_button.SetParentButtonGroup(this);
            button_list_.Add(child_button);
        }

        MenuItemSlider[] slider_list = gameObject.GetComponentsInChildren<MenuItemSlider>(true);
        foreach (MenuItemSlider slider in slider_list)
        {
            if (change_state)
            {
                slider.SetNormalstate();
            }
            slider.SetParentButtonGroup(this);
            button_list_.Add(slider);
        }

        MenuItemToggle[] toggle_list = gameObject.GetComponentsInChildren<MenuItemToggle>(true);
        foreach (MenuItemToggle toggle in toggle_list)
        {
            if (change_state)
            {
                toggle.SetNormalstate();
            }
            toggle.SetParentButtonGroup(this);
            button_list_.Add(toggle);
        }

        MenuItemSelect[] select_list = gameObject.GetComponentsInChildren<MenuItemSelect>(true);
        foreach (MenuItemSelect select in select_list)
        {
            if (change_state)
            {
                select.SetNormalstate();
            }
            select.SetParentButtonGroup(this);
            button_list_.Add(select);
        }

        MenuItemTab[] tab_list = gameObject.GetComponentsInChildren<MenuItemTab>(true);
        foreach (MenuItemTab tab in tab_list)
        {
            if (change_state)
            {
                tab.SetNormalstate();
            }
            tab.SetParentButtonGroup(this);
            button_list_.Add(tab);
        }

        MenuItemList[] item_list = gameObject.GetComponentsInChildren<MenuItemList>(true);
        foreach (MenuItemList item in item_list)
        {
            if (change_state)
            {
                item.SetNormalstate();
            }
            item.SetParentButtonGroup(this);
            button_list_.Add(item);
        }

        // A freshly built group always starts inactive, whatever state it had before.
        is_active_ = false;

        CheckButtonStateAll();
    }

    /// <summary>
    /// 1つ目の選択できるアイテムを選ぶ
    /// </summary>
    public void SelectFirstItem(bool mute_se = false, bool force_exec = false)
    {
        // 暫定処理
        if (!force_exec)
        {
            // Returns without doing anything unless force_exec is true; the Update path passes
            // true.
            return;
        }

        // 選択変更時のSEを一旦ミュートする
        float temp_vol = MyApplication.SoundManager.Instance.master_volume.SE;
        if (mute_se)
        {
            MyApplication.SoundManager.Instance.master_volume.SE = 0.0f;
        }

        active_button_ = null;
        foreach (SelectableInterface button in button_list_)
        {
            // There is no break, so if several visible items carry the first-select flag, the last
            // one in list order wins.
            if (CheckButtonState(button))
            {
                // 初期選択ボタンとして設定されている場合優先して選択する
                if (button.GetFirstSelectFlag())
                {
                    active_button_ = button;
                }
            }
        }
        // With no flagged visible item, the first visible item in list order is chosen; if none is
        // visible, nothing is selected.
        if (active_button_ == null)
        {
            foreach (SelectableInterface button in button_list_)
            {
                if (CheckButtonState(button))
                {
                    active_button_ = button;
                    break;
                }
            }
        }
        foreach (SelectableInterface button in button_list_)
        {
            if (active_button_ == button)
            {
                active_button_.Select();
            }
            // Every item gets SetAutoControl, selected or not.
            button.SetAutoControl();
        }

        // SEのミュートを解除
        MyApplication.SoundManager.Instance.master_volume.SE = temp_vol;
    }

    internal void OnMouseClick(SelectableInterface menuItemTab)
    {
        Debug.Log("OnMouseClick");
        EventSystem event_sys = GameObject.Find("EventSystem").GetComponent<EventSystem>();

        event_sys.SetSelectedGameObject(null);
        active_button_ = null;
    }

    /// <summary>
    /// 対象のアイテムを選ぶ
    /// </summary>
    /// <param name="select_index">選択対象のアイテム</param>
    public void SelectItem(int select_index, bool play_se = true)
    {
        // This value is read but never written back, so the SE volume stays as it is.
        float temp_vol = MyApplication.SoundManager.Instance.master_volume.SE;

        active_button_ = null;
        if (active_button_ == null)
        {
            // i counts every entry in button_list_, hidden ones too, so select_index is a list
            // position. For example, with items [A hidden, B, C], index 1 picks B and index 0
            // picks nothing.
            int i = 0;
            foreach (SelectableInterface button in button_list_)
            {
                if (CheckButtonState(button))
                {
                    if (i == select_index)
                    {
                        active_button_ = button;
                        break;
                    }
                }
                ++i;
            }
        }
        foreach (SelectableInterface button in button_list_)
        {
            if (active_button_ == button)
            {
                if (!play_se)
                {
                    // Turning off the select SE only around Select() silences this one selection
                    // and leaves the item's sound on for later.
                    active_button_.SetSelectSEEnabled(false);
                }

                active_button_.Select();

                if (!play_se)
                {
                    active_button_.SetSelectSEEnabled(true);
                }
            }
            button.SetAutoControl();
        }
    }

    /// <summary>
    /// Raw axes return the stick or key value without smoothing. On the frame a Horizontal or
    /// Vertical button goes down, any nonzero value is pushed out to ±1, so a slight tilt counts as
    /// a full step.
    /// </summary>
    Vector2 GetRawMoveVector()
    {
        Vector2 move;
        move.x = Input.GetAxisRaw("Horizontal");
        move.y = Input.GetAxisRaw("Vertical");

        if (Input.GetButtonDown("Horizontal"))
        {
            if (move.x < -0.0f) move.x = -1.0f;
            if (move.x > 0.0f) move.x = 1.0f;
        }

        if (Input.GetButtonDown("Vertical"))
        {
            if (move.y < -0.0f) move.y = -1.0f;
            if (move.y > 0.0f) move.y = 1.0f;
        }

        return move;
    }

    /// <summary>
    /// 毎フレーム更新処理
    /// </summary>
    public virtual void Update()
    {
        if (is_active_)
        {
            // A threshold of 0.9 needs about one full axis: (1, 0) gives 1.0, a diagonal (0.7,
            // 0.7) gives 0.98, and (0.5, 0.5) gives 0.5, which is ignored.
            if (GetRawMoveVector().sqrMagnitude > 0.9f)
            {
                EventSystem event_sys = GameObject.Find("EventSystem").GetComponent<EventSystem>();

                // A move restores selection only when nothing is selected, or when the selected
                // item is disabled (another group was deactivated with it selected) and takes no
                // move. Resetting the axes keeps the same press from also moving the new selection.
                if (!event_sys.currentSelectedGameObject || !event_sys.currentSelectedGameObject.GetComponent<Selectable>().IsActive())
                {
                    SelectFirstItem(false, true);

                    Input.ResetInputAxes();
                }
            }
        }
    }

    /// <summary>
    /// 有効 / 無効状態を取得
    /// </summary>
    public bool IsActive()
    {
        return is_active_;
    }

    /// <summary>
    /// 有効化
    /// </summary>
    /// <param name="clear_state">Normal状態に戻すか</param>
    public void Activate(bool clear_state)
    {
        // Calling Activate twice does nothing the second time, so a stored selection is not
        // selected again.
        if (is_active_)
        {
            return;
        }
        is_active_ = true;

        if (clear_state)
        {
            active_button_ = null;
        }

        
        // Raycasts and Selectables are switched on for every item first. CheckButtonStateAll below
        // then switches them off again for items that are not active in the hierarchy.
        foreach (SelectableInterface button in button_list_)
        {
            MyButton buttonObject = button.GetButtonObject();
            // ボタンの場合、ボタンの「Image」に対してRaycast有効
            if (buttonObject && buttonObject.image)
            {
                buttonObject.image.raycastTarget = true;
            }
            
            // Selectableを有効にする
            button.GetObject().GetComponent<Selectable>().enabled = true;

            // ボタンの Image が非表示になっているボタンだった場合は Select 対象にしない
            if (buttonObject && !CheckButtonState(buttonObject))
            {
                // A hidden MyButton cannot stay as the restore target, so the selection is dropped
                // and that item gets no SetAutoControl.
                if (active_button_ == button)
                {
                    active_button_ = null;
                }
                continue;
            }
            
            button.SetAutoControl();
        }

        CheckButtonStateAll();

        // In the scene named SplashScene the group is marked active, but no selection is restored.
        if (SceneManager.GetActiveScene().name == "SplashScene")
        {
            return;
        }
        EventSystem event_sys = GameObject.Find("EventSystem").GetComponent<EventSystem>();

        {
            if (active_button_ != null)
            {
                // The select SE is switched off only for this Select(), so restoring the selection
                // makes no sound.
                active_button_.SetSelectSEEnabled(false);

                active_button_.Select();

                active_button_.SetSelectSEEnabled(true);
            }
        }
    }

    /// <summary>
    /// 無効化
    /// </summary>
    /// <param name="clear_state">選択状態を解除するか</param>
    public void Deactivate(bool clear_state = false)
    {
        if (!is_active_)
        {
            return;
        }
        is_active_ = false;

        // In SplashScene only the flag is cleared; items keep their raycasts, Selectables and
        // visual state.
        if (SceneManager.GetActiveScene().name == "SplashScene")
        {
            return;
        }
        EventSystem event_sys = GameObject.Find("EventSystem").GetComponent<EventSystem>();

        foreach (SelectableInterface button in button_list_)
        {
            // Select中のボタンがハイライト表示になっていない場合にHighLight状態にする
            if (button.GetObject() == event_sys.currentSelectedGameObject)
            {
                active_button_ = button;
                if (clear_state)
                {
                    button.SetNormalstate();
                }
                else
                {
                    button.SetHighlighted();
                }
            }
            else
            {
                button.SetNormalstate();
            }
            MyButton buttonObject = button.GetButtonObject();
            if (buttonObject && buttonObject.image)
            {
                buttonObject.image.raycastTarget = false;
            }

            // 無効状態にする
            // ただしSelectbleのGameObjectと紐付いているのでこの処理すると
            // 「現在、どのボタンがSelectedになっているか」が取れなくなる
            button.GetObject().GetComponent<Selectable>().enabled = false;
        }
    }

    /// <summary>
    /// ボタンが押下された時に呼ばれる
    /// </summary>
    /// <param name="button">引数から押下されたボタンを呼び出し元から取得</param>
    public virtual void OnClick(SelectableInterface button)
    {
        // Remembers the clicked item so a later Activate selects it again.
        active_button_ = button;
    }

    /// <summary>
    /// ボタンの値チェンジ時に呼ばれる
    /// </summary>
    public virtual void OnValueChanged(SelectableInterface button)
    {
    }

    /// <summary>
    /// ボタン選択時に処理を追加するための処理
    /// </summary>
    /// <param name="button">引数から選択したボタンを呼び出し元から取得</param>
    public virtual void OnButtonSelected(SelectableInterface button)
    {

    }

    /// <summary>
    /// 表示
    /// </summary>
    /// <returns>true:表示されている false:非表示</returns>
    protected virtual bool CheckButtonState(SelectableInterface button)
    {

        // The bool test on the GameObject also fails for a destroyed object, so items removed
        // during a UI rebuild count as hidden.
        if (button != null && button.GetObject())
        {
            return button.GetObject().activeInHierarchy;
        }

        return false;
    }

    /// <summary>
    /// ボタングループ内の各ボタンの状態をチェック
    /// </summary>
    /// Activate時などに呼ぶ
    void CheckButtonStateAll()
    {
        foreach (SelectableInterface button in button_list_)
        {
            // Items that are not active in the hierarchy have their raycast, main image,
            // Selectable and child Images turned off; visible items get all of these turned back
            // on.
            if (!CheckButtonState(button))
            {
                var buttonObject = button.GetButtonObject();
                if (buttonObject && buttonObject.image)
                {
                    buttonObject.image.raycastTarget = false;
                    buttonObject.image.enabled = false;
                }
               
                button.GetObject().GetComponent<Selectable>().enabled = false;
                Image[] images = button.GetObject().GetComponentsInChildren<Image>();
                foreach (Image image in images)
                {
                    image.enabled = false;
                }
            }
            else
            {
                var buttonObject = button.GetButtonObject();
                if (buttonObject && buttonObject.image)
                {
                    buttonObject.image.raycastTarget = true;
                    buttonObject.image.enabled = true;
                }

                button.GetObject().GetComponent<Selectable>().enabled = true;
                Image[] images = button.GetObject().GetComponentsInChildren<Image>();
                foreach (Image image in images)
                {
                    image.enabled = true;
                }
            }
        }
    }

    //
    // 以下コルーチン制御
    //

    /// <summary>
    /// コルーチン実行する
    /// </summary>
    /// <param name="coroutine">コルーチンの処理</param>
    /// コルーチン実行時にボタングループを無効状態にし
    /// 実行終了後にボタングループを有効状態へ戻す
    public void StartMenuCoroutine(IEnumerator coroutine)
    {
        // The group is inactive while the coroutine runs; MenuCoroutine activates it again when
        // the coroutine ends.
        Deactivate();
        StartCoroutine(MenuCoroutine(coroutine));
    }

    public IEnumerator StartMenuCoroutineAndWait(IEnumerator coroutine)
    {
        Deactivate();

        StartCoroutine(MenuCoroutine(coroutine));

        // Waits by polling IsActive each frame. The wait also ends early if anything else
        // activates the group before the coroutine finishes.
        while (true)
        {
            if (IsActive())
            {
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// コルーチンの処理
    /// </summary>
    /// <param name="coroutine">コルーチンの処理</param>
    /// <returns></returns>
    private IEnumerator MenuCoroutine(IEnumerator coroutine)
    {
        // Yielding the started coroutine waits until it completes before Activate(false) runs,
        // which restores the remembered selection.
        yield return StartCoroutine(coroutine);

        Activate(false);

        yield return null;
    }
    
    protected virtual void SetButtonLabelList(Dictionary<string, MyApplication.Label.SystemMessage> message_label_list)
    {
        foreach (SelectableInterface button in button_list_)
        {
            // Keys are GameObject names; items whose name is not in the dictionary keep their
            // text.
            if (message_label_list.ContainsKey(button.GetObject().name))
            {
                SystemMessage message = message_label_list[button.GetObject().name];
                TMPro.TextMeshProUGUI[] text_list = button.GetObject().GetComponentsInChildren<TMPro.TextMeshProUGUI>();
                foreach (TMPro.TextMeshProUGUI text in text_list)
                {
                    // Every TextMeshProUGUI under the matching item gets the same message in the
                    // language given by UserData.LanguageIndex.
                    text.text = MyApplication.SystemMessageDataManager.Instance.GetMessage(
                        message,
                        MyApplication.UserData.Instance.LanguageIndex
                        );
                }
            }
        }
    }

    protected virtual SelectableInterface FindSelectable(string name)
    {
        foreach (SelectableInterface button in button_list_)
        {
            // Returns the first item whose GameObject name matches exactly, or null if none does.
            if (name == button.GetObject().name)
            {
                return button;
            }
        }

        return null;
    }
}
