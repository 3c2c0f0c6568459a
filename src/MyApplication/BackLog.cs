/*
 * Displays the scrollable text backlog of the event script, with a voice button beside each voiced
 * line in view that can replay the line or open a menu to save it. OnLineChanged rebuilds
 * everything from the parser's log: it feeds every line, newest entries first, through InsertLine,
 * which prepends visible lines to the display text and creates, positions and fills voice buttons.
 * Update moves either the scroll position or the highlighted button and starts playback or the
 * save coroutine. voice_saving_flag blocks input until that coroutine ends; disp resets the view
 * and hide switches it off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using TMPro;
using System;
using MyApplication.Event;
using MyApplication;

namespace MyApplication
{
    public class BackLog : MonoBehaviour
    {
        /// <summary>
        /// Lines scrolled back from the newest; 0 shows the latest lines.
        /// </summary>
        private int scroll_value_ = 0;
        /// <summary>
        /// Total lines minus MAX_DISP_LINE; negative when the whole log fits in view.
        /// </summary>
        private int max_scroll_ = 0;
        private float orig_y;
        private float orig_height;
        private const int MAX_DISP_LINE = 14;
        private bool voice_saving_flag = false;
        /// <summary>
        /// Plain text of up to three lines InsertLine handled just before a voiced line; it is
        /// appended below that line's own text in its button.
        /// </summary>
        private string voice_text = string.Empty;
        private GameObject up_arrow;
        private GameObject down_arrow;
        private GameObject voice_button_orig;
        private List<VoiceInfo> voice_buttons = new List<VoiceInfo>();
        private VoiceInfo active_voice_button = null;
        /// <summary>
        /// A button whose speaker is filled in from the next line InsertLine handles.
        /// </summary>
        private VoiceInfo constructing_button = null;
        /// <summary>
        /// Net moves of the highlight: it rises after Up steps through buttons and falls after Down
        /// steps. Update checks its sign to decide whether Up or Down moves the highlight instead
        /// of scrolling.
        /// </summary>
        private int button_select_jump_num = 0;
        public Sprite voice_active_sprite;

        private class VoiceInfo
        {
            public GameObject obj;
            public string voice_text;
            public string voice_speaker;

            public VoiceInfo(GameObject in_obj)
            {
                obj = in_obj;
            }
        }

        // Use this for initialization
        void Start()
        {
            Transform mask = transform.Find("mask");

            TextMeshProUGUI log_text = mask.transform.Find("LogText").GetComponent<TextMeshProUGUI>();
            orig_y = log_text.rectTransform.localPosition.y;
            orig_height = log_text.rectTransform.sizeDelta.y;

            up_arrow = transform.Find("UpArrow").gameObject;
            down_arrow = transform.Find("DownArrow").gameObject;
            voice_button_orig = mask.Find("VoicePlayBackObj").gameObject;
            voice_button_orig.SetActive(false);

            // Captured before the forced SetCaption so later calls rebuild only when the flag
            // actually changes.
            swap_decide_button = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN);

            //PlayBackButtonプレハブはButtonCaptionコンポーネントの子に自動で追加するよ
            SetCaption(true);

            //英語の時は行間を狭くする
            if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN)) {
            	log_text.lineSpacing = 0.0f;
            }
        }
        bool swap_decide_button;
        /// <summary>
        /// Rebuilds the caption bar when forced or when the swap flag changed since the last build;
        /// Voice Save and Playback appear only while a voice button is selected, Back always.
        /// </summary>
        private void SetCaption(bool force_flag=false)
        {
            bool  update_flag = force_flag;
            if(swap_decide_button != SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN)) {
            	swap_decide_button = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN);
            	update_flag = true;
            }

            if(!update_flag) {
            	return;
            }

            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().Clear();

            if(active_voice_button != null) {
                transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.SQUARE,  "Voice Save");
                transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.DECIDE, "Playback");
            }
            GameObject ret_btn = transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");
            ret_btn.GetComponent<MyButton>().SetAutoControl();
        }

        private void Update()
        {
            if(voice_saving_flag) {
                return;
            }

            if(!GetComponent<TweenDispControl>().is_disp()) {
                return;
            }

            if(MyInput.GetButtonDownRepeat(MyInput.Label.Up) || Input.GetAxis("Mouse ScrollWheel") > 0) {
                // At the top of the scroll range, or while the highlight sits below where it
                // started, Up moves the highlight to the next button in voice_buttons instead of
                // scrolling. Across log entries that is the older, higher one.
                if(scroll_value_ >= max_scroll_ || button_select_jump_num < 0) {
                    if(active_voice_button != null) {
                        int index = voice_buttons.IndexOf(active_voice_button);
                        if(index != -1 && index < voice_buttons.Count-1) {
                             active_voice_button.obj.GetComponent<Image>().overrideSprite = null;
                            active_voice_button = voice_buttons[index + 1];
                            active_voice_button.obj.GetComponent<Image>().overrideSprite = voice_active_sprite;
                            button_select_jump_num++;
                        }
                    }
                } else {
                    scroll_value_++;
                    OnLineChanged();
                }
            } else if(MyInput.GetButtonDownRepeat(MyInput.Label.Down) || Input.GetAxis("Mouse ScrollWheel") < 0) {
                // Down mirrors Up: at the newest position, or while the highlight has moved up, it
                // steps the highlight back toward index 0.
                if(scroll_value_ == 0 || button_select_jump_num > 0) {
                    if(active_voice_button != null) {
                        int index = voice_buttons.IndexOf(active_voice_button);
                        if(index != -1 && index != 0) {
                            active_voice_button.obj.GetComponent<Image>().overrideSprite = null;
                            active_voice_button = voice_buttons[index - 1];
                            active_voice_button.obj.GetComponent<Image>().overrideSprite = voice_active_sprite;
                            button_select_jump_num--;
                        }
                    }
                } else {
                    scroll_value_--;
                    OnLineChanged();
                }
            } else if(MyInput.GetButtonDown(MyInput.Label.Submit)) {
                if(active_voice_button != null) {
                    SoundManager.Instance.StopVoice();
                    // The button's object name holds the voice tag, which must parse as an integer
                    // voice label.
                    SoundManager.Instance.PlayVoice((Label.VOICE)int.Parse(active_voice_button.obj.name));
					return;
				}
            } else if(MyInput.GetButtonDown(MyInput.Label.Square)) {
                if(active_voice_button != null) {
                    StartCoroutine(VoiceSaveCoroutine());
                    // Blocks Update and is_controllable until the coroutine clears it.
                    voice_saving_flag = true;
                }
            }
        }
        /// <summary>
        /// Fades to black and opens the save menu with the selected line's text, speaker and voice
        /// label. When the menu finishes it fades to black again, destroys the menu, fades back out
        /// a frame later and releases input.
        /// </summary>
        private IEnumerator VoiceSaveCoroutine()
        {
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }
            GameObject voice_menu_prefab = (GameObject)Resources.Load("VoiceSaveMenu");
            GameObject voice_menu_obj = Instantiate(voice_menu_prefab);
            VoiceSave voice_save_menu = voice_menu_obj.GetComponentInChildren<VoiceSave>();
            voice_save_menu.SetSaveMode(active_voice_button.voice_text, active_voice_button.voice_speaker, (Label.VOICE)int.Parse(active_voice_button.obj.name));
            voice_save_menu.disp();

            while(!voice_save_menu.IsFinished) {
                yield return null;
            }

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                yield return null;
            }

            Destroy(voice_menu_obj);

            yield return null;
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
            voice_saving_flag = false;

            yield return null;            
        }

        /// <summary>
        /// Destroys and recreates every voice button, so the selection is lost and re-chosen as the
        /// button closest to the middle line.
        /// </summary>
        private void OnLineChanged()
        {
            if(scroll_value_ == 0) {
                down_arrow.GetComponent<Image>().enabled = false;
            } else {
                down_arrow.GetComponent<Image>().enabled = true;
            }

            //disp_text構築
            foreach(VoiceInfo button in voice_buttons) {
                Destroy(button.obj);
            }

            voice_buttons.Clear();
            // Remembered so the caption bar is forced to rebuild when a selection appears or
            // disappears, since Voice Save and Playback depend on it.
            bool old_is_null = active_voice_button == null;
            active_voice_button = null;


            Transform mask = transform.Find("mask");
            TextMeshProUGUI log_text = mask.transform.Find("LogText").GetComponent<TextMeshProUGUI>();
            //ログテキスト取得
            EventScriptParser event_script = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            List<string> logs = event_script.GetLogText();
            string disp_text = string.Empty;
            int line_count = 0;
            int disp_line_count = 0;
            int min_line_dist = 1000;
            // Every log line is walked, not only visible ones, so line_count ends as the full
            // count used for max_scroll_ and the scroll bar.
            for(int i = logs.Count-1; i >= 0; --i) {
                foreach(var line in logs[i].Split('\n')) {
                    InsertLine(ref disp_text, ref line_count, ref disp_line_count, ref min_line_dist,  line, logs.Count);
                }
            }

            //色付け
            if(active_voice_button != null) {
                active_voice_button.obj.GetComponent<Image>().overrideSprite = voice_active_sprite;
            }

            if(old_is_null != (active_voice_button == null)) {
                SetCaption(true);
            } else {
                SetCaption();
            }

            max_scroll_ = line_count - MAX_DISP_LINE;

            // With 30 lines max_scroll_ is 16 and the up arrow hides once scroll_value_ reaches
            // 16; with 10 lines max_scroll_ is -4 and it is always hidden.
            if(scroll_value_ >= max_scroll_) {
                up_arrow.GetComponent<Image>().enabled = false;
            } else {
                up_arrow.GetComponent<Image>().enabled = true;
            }

            //場合によっては斜体表示をどーにかする
            log_text.text = string.Empty;
            string[] split_text = disp_text.Split('\n');
            bool open_i = false;
            // open_i ends true when the last line carrying an italic tag leaves an <I> unclosed,
            // and then a closing tag is appended after all lines.
            foreach(var line in split_text) {
                int last_disp_i  = line.LastIndexOf("<I>");
                int last_close_i = line.LastIndexOf("</I>");
                if(last_disp_i > last_close_i) {
                    open_i = true;
                } else if(last_close_i > 0) {
                    open_i = false;                
                } 
                log_text.text += line + "\n";
            }
            //短く死ぬ時対応
            if(open_i) {
                log_text.text += "</I>";
            }

            //長く死ぬ時対応
            int first_disp_i  = disp_text.IndexOf("<I>");
            int first_close_i = disp_text.IndexOf("</I>");
            bool need_top_fix = first_close_i > 0 && (first_disp_i == -1 || first_disp_i > first_close_i);
            if(need_top_fix) {
                log_text.text = "<I>" + log_text.text;
            }

            UpdateScrollBar(line_count, scroll_value_);

            // Reset so the next rebuild starts without leftover context or a pending speaker.
            voice_text = string.Empty;
            constructing_button = null;
        }
        //最初に再生対象を取る
        private void SetActiveVoiceButtonFirst()
        {
            if(active_voice_button == null) {
                return;
            }

            while(true) {
                if(active_voice_button != null) {
                    int index = voice_buttons.IndexOf(active_voice_button);
                    if(index != -1 && index != 0) {
                        active_voice_button.obj.GetComponent<Image>().overrideSprite = null;
                        active_voice_button = voice_buttons[index - 1];
                        active_voice_button.obj.GetComponent<Image>().overrideSprite = voice_active_sprite;
                        button_select_jump_num--;
                    } else {
                        break;
                    }
                } else {
                    break;
                }

            }

        }
        /// <summary>
        /// Scales the thumb to the visible share of lines and slides it by scroll progress. With 28
        /// lines at scroll 7: height 1600*14/28 = 800 and offset 7/14 = 0.5, so it sits midway
        /// between min_y and max_y; scroll 0 puts it at min_y. With 14 lines or fewer it fills 1600
        /// and sits at -56.
        /// </summary>
        private void UpdateScrollBar(int total_size, int scroll_size)
        {
            Transform scroller = transform.Find("Scroller");

            float scroll_rate = 1.0f;
            float offset_rate = 0.0f;
            if(total_size > MAX_DISP_LINE) {
                scroll_rate  = (float)MAX_DISP_LINE / total_size;
                offset_rate = (float)scroll_size / (total_size - MAX_DISP_LINE);
            }

            Vector2 size = scroller.GetComponent<RectTransform>().sizeDelta;
            float max_size = 1600.0f;//約80文字（スクロールバー長さ1600,文字数80）
            size.y = scroll_rate * max_size;
            float min_y = -56.0f - (max_size - size.y)/2.0f * scroller.GetComponent<RectTransform>().localScale.y;
            float max_y = -56.0f + (max_size - size.y)/2.0f * scroller.GetComponent<RectTransform>().localScale.y;

            scroller.GetComponent<RectTransform>().sizeDelta = size;

            Vector2 temp_pos = scroller.GetComponent<RectTransform>().anchoredPosition;
            temp_pos.Set(scroller.GetComponent<RectTransform>().anchoredPosition.x, Mathf.Lerp(min_y, max_y, offset_rate));
            scroller.GetComponent<RectTransform>().anchoredPosition = temp_pos;
        }
        /// <summary>
        /// Called once per line, newest entries first; lines are prepended to disp_text so the
        /// oldest visible line ends on top. Only lines from scroll_value_ onward, at most
        /// MAX_DISP_LINE, are shown, but every call still counts the line.
        /// </summary>
        private void InsertLine(ref string disp_text, ref int line_count, ref int disp_line_count, ref int min_line_dist, string new_line, int total_line_num)
        {
            //前の名前入りの喋りにそれを付与
            if(constructing_button != null) {
                // The line handled after a voiced line becomes its speaker, with tags stripped.
                constructing_button.voice_speaker = System.Text.RegularExpressions.Regex.Replace(new_line, "<.*?>", string.Empty);
                constructing_button = null;
            }
            // 表示範囲内にセリフが入る場合はボタンを出す
            if(line_count >= scroll_value_ && disp_line_count < MAX_DISP_LINE) {
                int voice_pos = new_line.IndexOf("<V:");
                if(voice_pos != -1) {
                    // Reads the text between '<V:' and the next '>': '<V:12>Hello' gives '12',
                    // which becomes the button's name.
                    string voice_tag = new_line.Substring(voice_pos + "<V:".Length, new_line.IndexOf('>', voice_pos) - (voice_pos + "<V:".Length));
                    voice_buttons.Add(new VoiceInfo(Instantiate(voice_button_orig)));
                    VoiceInfo button = voice_buttons[voice_buttons.Count-1];

                    button.obj.SetActive(true);
                    button.obj.transform.parent        = voice_button_orig.transform.parent;
                    button.obj.transform.localPosition = voice_button_orig.transform.localPosition;
                    button.obj.transform.localScale    = voice_button_orig.transform.localScale;
                    Vector2 pos = button.obj.GetComponent<RectTransform>().anchoredPosition;
                    // total_line_num is the log entry count. With 14 or more entries diff is 13 -
                    // disp_line_count, so the newest shown line gets y = 342 - 13*51.4 ≈ -326 and
                    // each older one sits a step higher; with 4 entries diff is 3 -
                    // disp_line_count and buttons start at about 188.
                    int diff = (MAX_DISP_LINE-disp_line_count-1) - Mathf.Max(0, MAX_DISP_LINE - total_line_num);
                    float y_offset = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN)? 52.4f: 51.4f;
                    pos.y = 342.0f - diff*y_offset; //画面下360 + 行数x1行板
                    button.obj.GetComponent<RectTransform>().anchoredPosition = pos;
                    button.obj.name = voice_tag;

                    int line_dist = Mathf.Abs(7 - disp_line_count);
                    if(min_line_dist > line_dist) {
                        min_line_dist = line_dist;
                        active_voice_button = button;
                    }
                    new_line = new_line.Replace("<V:" + voice_tag + ">", string.Empty);

                    button.voice_text = System.Text.RegularExpressions.Regex.Replace(new_line, "<.*?>", string.Empty) + "\n" + voice_text;
                    button.voice_speaker = string.Empty;

                    voice_text = string.Empty;
                    constructing_button = button;
                }
                int tag_count = System.Text.RegularExpressions.Regex.Matches(new_line, "<.*?>").Count;
                string disp_line = System.Text.RegularExpressions.Regex.Replace(new_line, "<.*?>", string.Empty);
                if(disp_line != string.Empty) {
                    string color_replace = "</color>";
                    // Appends one </color> per tag in the line, and at least one, after the line's
                    // text.
                    for(int i = 1; i < tag_count; ++i) {
                        color_replace += "</color>";
                    }
                    disp_text = new_line + color_replace + "\n" + disp_text;
                    // Caps the context at three lines: once it holds three newlines it is cleared
                    // before this line is added.
                    if(CountKeyWord(voice_text, '\n') > 2) {
                        voice_text = string.Empty;
                    }
                    voice_text = System.Text.RegularExpressions.Regex.Replace(new_line, "<.*?>", string.Empty) + "\n" + voice_text;
                } else {
                    voice_text = string.Empty;
                    disp_text = "\n" + disp_text;                    
                }
                disp_line_count++;
            }
            line_count++;
        }
        /// <summary>
        /// Counts occurrences of ch by how much the string shrinks when they are removed: 'a\nb\n'
        /// drops from 4 to 2, giving 2.
        /// </summary>
        private static int CountKeyWord(string str, char ch)
        {
            return str.Length - str.Replace(ch.ToString(), string.Empty).Length;
        }
        /// <summary>
        /// Resets scroll and selection, rebuilds the log, then moves the highlight to index 0 and
        /// makes the panel accept input.
        /// </summary>
        public void disp()
        {
            SetCaption();

            GetComponent<TweenDispControl>().disp();
            scroll_value_ = 0;
            button_select_jump_num = 0;
            OnLineChanged();

            SetActiveVoiceButtonFirst();

            GetComponent<CanvasGroup>().interactable = true;
            GetComponent<CanvasGroup>().blocksRaycasts = true;
        }
        public void hide()
        {
            GetComponent<TweenDispControl>().hide();
            GetComponent<CanvasGroup>().interactable = false;
            GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
        /// <summary>
        /// False while the voice save menu is open.
        /// </summary>
        internal bool is_controllable()
        {
            return !voice_saving_flag;
        }
    }
}
