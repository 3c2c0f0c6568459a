/*
 * Drives the message window. Main text goes through the TextPutTMPro on the child "Text", the
 * speaker name goes in the sibling "SpeakerWindow", and ruby labels are created under a descendant
 * named "Ruby". Start must run before the other methods, because it finds the text object that
 * nearly every call uses and hides the window and speaker name. Each frame, Update applies the
 * user's window opacity, and SetTexture swaps the window and name-plate sprites for the current
 * scenario.
 */
#region ファイルのインクルード

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MyApplication;
#endregion


public class CommonMesWin : TweenDispControl
{
    //
    // 定数
    //
    public static int BASE_FONT_SIZE = 50;


    //
    // 変数
    //
    private GameObject text;

    /// <summary>
    /// Holds the last opacity applied. It starts at 0, so any nonzero setting is applied on the
    /// first Update.
    /// </summary>
    private float window_opacity;
    private bool disp_speaker_reserve = false;

    /**
     * @fn
     * 初期化
     */
    public override void Start()
    {
        base.Start();

        // Assigned before hide() runs, because hide clears the text through this object.
        text = this.transform.Find("Text").gameObject;

        this.hide();

        GameObject speaker_window = this.transform.parent.Find("SpeakerWindow").gameObject;
        speaker_window.GetComponent<TweenDispControl>().hide();

        GameObject speaker_text = speaker_window.transform.
                Find("Text").gameObject;
        // The name is set to a single space, not an empty string.
        speaker_text.GetComponent<TextMeshProUGUI>().text = " ";
        text.GetComponent<TextPutTMPro>().ClearText();


    }

    //メッセージウインドウの色を変える
    private void SetColor(GameObject obj, float alpha)
    {
        obj.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, alpha);
    }

    public void Update()
    {
        base.Update();

        // The colour is set again only when the setting changes. For example, a setting of 80
        // gives alpha 0.8 on a white tint.
        if(window_opacity != UserData.Instance.WindowOpacity) { 
            window_opacity = UserData.Instance.WindowOpacity;
            float alpha = window_opacity / 100.0f;
            SetColor(GameObject.Find("MessageWindow").transform.Find("Image").gameObject, alpha);
        }

        base.Update();
    }

    void OnChangeText()
    {
    }

    /**
     * @fn
     * 表示
     * @brief
     * @param (str) 表示する文字列
     * @return なし
     */
    public void disp(string str)
    {
        // Old ruby labels are removed before new text is set; add() keeps them and appends.
        base.disp();

        DeleteRubyText();
        text.GetComponent<TextPutTMPro>().SetText(str);
    }

    //テキストが空かどうか
    public bool is_empty_text()
    {
        // An empty original message, before any tags are applied, counts as empty, whether or not
        // its characters have been revealed yet.
        return text.GetComponent<TextPutTMPro>().GetOrigMessageLength() == 0 ? true : false;
    }

    public void add(string str)
    {
        base.disp();
        text.GetComponent<TextPutTMPro>().AddText(str);
    }


    public void addColorTag(Color color)
    {
        text.GetComponent<TextPutTMPro>().SetColorInfo(color);

    }

    public void addItalicTag(bool is_on)
    {
        text.GetComponent<TextPutTMPro>().SetItalicInfo(is_on);
    }

    public void addSizeTag(int size)
    {
        text.GetComponent<TextPutTMPro>().SetSizeInfo(size);
    }

    public void set_centering(bool flag)
    {
        // True aligns the text to the top centre; false aligns it to the top left.
        if (flag == true)
        {
            text.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.Top;
        }
        else
        {
            text.GetComponent<TextMeshProUGUI>().alignment = TextAlignmentOptions.TopLeft;
        }
    }


    /**
     * @fn
     * 非表示
     * @brief
     * @param なし
     * @return なし
     */
    public override void hide()
    {
        base.hide();

        text.GetComponent<TextPutTMPro>().ClearText();
        DeleteRubyText();

        GameObject speaker_window = this.transform.parent.Find("SpeakerWindow").gameObject;
        speaker_window.GetComponent<TweenDispControl>().hide();

    }

    public void set_text_color(Color rgba)
    {
        text.GetComponent<TextMeshProUGUI>().color = rgba;

    }

    public void textput_set_end()
    {
        text.GetComponent<TextPutTMPro>().SetTimerEnd();
    }

    public string get_text()
    {
        return text.GetComponent<TextPutTMPro>().OriginalMessage;
    }


    public bool is_textput_end()
    {
        return text.GetComponent<TextPutTMPro>().IsTextPutEnd();
    }

    public void add_delay(float delay)
    {
        text.GetComponent<TextPutTMPro>().AddDelay(delay);
    }

    public void notify_adding_text()
    {
        text.GetComponent<TextPutTMPro>().NotifyAddingText();
    }

    public void set_nowait_flag(bool flag)
    {
        text.GetComponent<TextPutTMPro>().nowait_flag_ = flag;
    }

    public void clear_speaker_delay()
    {
        GameObject speaker_window = this.transform.parent.Find("SpeakerWindow").gameObject;
        if (speaker_window.GetComponent<TweenDispControl>().is_disp() == true)
        {
            // The flag lets a disp_speaker call within the next two frames cancel this delayed
            // update, because disp_speaker clears it.
            disp_speaker_reserve = true;
            StartCoroutine(disp_speaker_delay_coro(" "));
        }
    }



    //メッセージウィンドウ上部に名前を表示する
    private IEnumerator disp_speaker_delay_coro(string name)
    {
        // Waits until the end of two frames before acting. It then passes " ", which is not empty,
        // so the speaker window stays shown with a blank name.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if (disp_speaker_reserve == true)
        {
            disp_speaker(name);
        }
        yield return null;
    }

    public void disp_speaker(string name)
    {
        GameObject speaker_window = this.transform.parent.Find("SpeakerWindow").gameObject;
        //名前無しの場合は表示しない
        if (name != string.Empty)
        {
            speaker_window.GetComponent<TweenDispControl>().disp();
            GameObject speaker_text = speaker_window.transform.
                Find("Text").gameObject;
            speaker_text.GetComponent<TextMeshProUGUI>().text = name;
        }
        else
        {
            speaker_window.GetComponent<TweenDispControl>().hide();
        }

        disp_speaker_reserve = false;
    }



    public void AddRubyText(string str)
    {
        // Uses the current length of the original message as the position, so the ruby attaches
        // where the next added text will start.
        AddRubyText(str, text.GetComponent<TextPutTMPro>().GetOrigMessageLength());
    }

    /* メッセージウィンドウにルビ(小文字)を表示させる関数。
     * メッセージウィンドウ内の空オブジェクト"Ruby"の下に、ルビ用のテキストをプレハブから生成して張り付ける
     * 仕組みなので、メッセージウィンドウには同じ名前の空オブジェクト"Ruby"をもたせておく。
     */

      public void AddRubyText(string str, int index)
         {
        // The label is created from the Resources prefab under the "Ruby" object and gets the
        // unscaled local size.
        GameObject ruby = TransformExtensions.FindChildObjectRecursive(this.gameObject, "Ruby");
        GameObject ruby_text = (GameObject)Resources.Load("Prefabs/ruby_text");
        GameObject go = Instantiate(ruby_text);
        go.transform.SetParent(ruby.transform);
        go.transform.localScale = Vector3.one;

        // TextPutTMPro receives the character index and the label through this callback.
        text.GetComponent<TextPutTMPro>().AddRubyPositionCallBack(index, go.GetComponent<TextMeshProUGUI>());

        go.GetComponent<TextMeshProUGUI>().text = str;
        // The label starts fully transparent; only its colour is set here.
        go.GetComponent<TextMeshProUGUI>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        if (UserData.Instance.GetFlag(UserData.Flags.LANG_JP))
        {
            // The smaller size 22 is used only when the LANG_JP flag is set.
            go.GetComponent<TextMeshProUGUI>().fontSize = 22;
        }
        
        
        }

         
        /* メッセージウィンドウのルビを初期化する→空オブジェクト"Ruby"の子オブジェクトが全部破壊されるからルビがなくなる */
        void DeleteRubyText()
        {
                GameObject ruby = TransformExtensions.FindChildObjectRecursive(this.gameObject, "Ruby");
                // Each TextMeshProUGUI under "Ruby" is destroyed; Destroy takes effect at the end
                // of the frame, so the labels still exist until then.
                var text_list = ruby.transform.GetComponentsInChildren<TextMeshProUGUI>();
                foreach(var rubys in text_list)
                {
                Destroy(rubys.gameObject);
                }
        }

    //ウィンドウイメージをフレーム画像から取得して入れ替え
    internal void SetTexture(string frame)
    {
        // The key defaults to "HONPEN". The script root path "scenarioFD/" gives "FD",
        // "scenario_append/" gives "GENDAI", and any other path keeps the default.
        string scenario = "HONPEN";
        switch(MyApplication.Event.NovelUtil.script_root_path)
        {
            case "scenarioFD/":
                scenario = "FD";
                break;
            case "scenario_append/":
                scenario = "GENDAI";
                break;
            default:
                break;
        }

        string filename = MyApplication.MessWinDataManager.Instance.GetWindowFilename(frame, scenario);
        string name_filename = MyApplication.MessWinDataManager.Instance.GetNameFilename(frame, scenario);

        // Both sprites come from the "ui_images" asset bundle.
        Sprite sprite = MyAssetBundleManager.Instance.GetSpriteData("ui_images", filename);
        Sprite name_sprite = MyAssetBundleManager.Instance.GetSpriteData("ui_images", name_filename);
        this.transform.Find("Image").GetComponent<Image>().sprite = sprite;
        

        // The speaker window is found by name anywhere in the scene, not through this object's
        // parent as in the other methods.
        var speaker_window_obj = GameObject.Find("SpeakerWindow");
        speaker_window_obj.transform.Find("Image").GetComponent<Image>().sprite = name_sprite;
    }

    internal FaceImageControl GetFaceImageCtrl()
    {
        // Looks the control up by GameObject name on every call.
        return GameObject.Find("FaceImageControl").GetComponent<FaceImageControl>();
    }
}
