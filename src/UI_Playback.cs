/*
 * Runs the button bar shown during play. It slides vertically with a uTweenValue, hides the voice
 * button outside REIN scenarios and hides back-skip when it is disabled, and holds each click for
 * a one-frame read through GetClickedObject. While quick save or load runs, updates and clicks are
 * ignored.
 */
using UnityEngine;
using uTools;

/// <summary>
/// ゲーム再生中のUI
/// </summary>
public class UI_Playback : ButtonGroup {

    const float HIDE_OFFSET = -100f;
    float orig_y = 0f;			//UIの初期のy座標

    //最後にクリックされた要素
    GameObject clicked_object = null;
    bool clicked_frame = false;

    GameObject button_fast;

    // Use this for initialization
    void Start()
    {
        base.Start();
        // orig_y sits 100 above the start, so a tween value of 1 restores the start position. For
        // example, with a start y of 20, orig_y is 120: a value of 1 gives 20 and a value of 0
        // gives 120.
        orig_y = GetComponent<RectTransform>().localPosition.y - HIDE_OFFSET;

        button_fast = transform.Find("ButtonFast").gameObject;

        // REIN系列以外ならVoiceボタンを非表示にする
        GameObject button_voice = transform.Find("ButtonVoice").gameObject;
        button_voice.GetComponent<MyButton>().SetClickSEEnabled(false);
        if (MyApplication.Event.NovelUtil.get_scenario_type() != MyApplication.Event.NovelUtil.ScenarioTypeID.REIN)
        {
            button_voice.SetActive(false);
        }

        if (defs.ENABLE_BACK_SKIP == false)
        {
            GameObject skip_back_obj = transform.Find("ButtonBackSkip").gameObject;
            skip_back_obj.SetActive(false);
        }
    }


    void Update()
    {
        if (MyApplication.NovelSceneMain.is_quick_saving_or_loading)
        {
            return;
        }

        base.Update();

        GetComponent<RectTransform>().SetLocalPositionY(orig_y + HIDE_OFFSET * GetComponent<uTweenValue>().value);

        // A click becomes readable on the first Update after OnClick and is cleared on the next
        // Update, whether or not a new click arrived in between.
        if (clicked_object && clicked_frame == false)
        {
            clicked_frame = true;
        }
        else if (clicked_frame == true)
        {
            clicked_frame = false;
            clicked_object = null;
        }
    }



    internal void Open(bool is_reset_state = false)
    {
        GetComponent<TweenDispControl>().disp();
        Activate(is_reset_state);
    }

    internal void Close()
    {
        GetComponent<TweenDispControl>().hide();
        Deactivate();
    }

    /// <summary>
    /// 経過時間も含め、ボタン類の挙動を一時的に止める 復帰は TempActivate関数  
    /// 他のシーンへの遷移の時に使う
    /// </summary>
    internal void TempDeactivate()
    {
        // These act only while the bar is displayed, so a closed bar stays inactive.
        if (GetComponent<TweenDispControl>().is_disp())
        {
            Deactivate();
        }
    }

    internal void TempActivate()
    {
        if (GetComponent<TweenDispControl>().is_disp())
        {
            Activate(false);
        }
    }

    public override void OnClick(SelectableInterface button)
    {
        if (MyApplication.NovelSceneMain.is_quick_saving_or_loading)
        {
            return;
        }

        clicked_object = button.GetObject();
    }

    internal GameObject GetClickedObject()
    {
        return clicked_frame ? clicked_object : null;
    }

    internal void SetAutoMode(bool isAutoMode)
    {
    }

    internal bool IsFastButtonPressing()
    {
        // Holding the fast button counts only while the group is active.
        return button_fast.GetComponent<MyButtonLongPress>().IsPressing && IsActive();
    }

    /// <summary>
    /// ボタンのクリック情報をクリアする(物理的にもクリックされていない状態にする)
    /// </summary>
    public void ClearClicked()
    {
        this.clicked_frame = false; 
        clicked_object = null;
    }
}
