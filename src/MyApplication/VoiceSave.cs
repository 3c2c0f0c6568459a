/*
 * Runs the voice slot screen over the 100 entries in UserData.voice_info_list, showing six rows at
 * a time from scroll_num. Decide plays the voice of the chosen slot. In save mode, which
 * SetSaveMode turns on, Square writes the pending voice into the selected slot. It asks first if
 * the slot is taken, then saves the whole system data, and puts the old entry back if the save
 * fails. Cancel marks the screen finished. Only in play mode does it then fade to black and load
 * the ExtraMenu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MyApplication;
using TMPro;


namespace MyApplication
{
    public class VoiceSave : UIObjectList
    {
        /// <summary>
        /// Equals the length of UserData.voice_info_list, so scroll_num + row must stay below it.
        /// </summary>
        private const int MAX_SLOT_NUM = 100;
        /// <summary>
        /// Number of visible rows. Left/Right page by one less than this (five) so one row stays on
        /// screen.
        /// </summary>
        private const int DISP_BUTTON_NUM = 6;

        /// <summary>
        /// Slot index shown in the top row, kept between 0 and MAX_SLOT_NUM - DISP_BUTTON_NUM (94).
        /// </summary>
        private int scroll_num;        // スクロール

        private int selecting_index;

        /// <summary>
        /// Read by Start for backgrounds and captions and by Update for the Square key, so
        /// SetSaveMode must be called before Start runs.
        /// </summary>
        bool is_save_mode = false;
        private MenuItemList menu_item_list;
        private bool is_finished;
        /// <summary>
        /// Voice waiting to be stored by SaveCoroutine, filled by SetSaveMode.
        /// </summary>
        UserData.VoiceInfo new_voice_info =  new UserData.VoiceInfo();

        public bool IsFinished { get { return is_finished; } }
        
        
        
        public void SetSaveMode( string message, string speaker, MyApplication.Label.VOICE voice_id )
        {
            new_voice_info.message = message;
            new_voice_info.speaker = speaker;
            new_voice_info.voice_id = voice_id;
            is_save_mode = true;
        }

        private void Start()
        {
            base.Start(); // menu_item_list取得のためにはここで呼ばないといけない

            menu_item_list = this.transform.Find("MenuItemList").GetComponent<MenuItemList>();

            menu_item_list.SetParentButtonGroup(this);
            menu_item_list.Select();
            menu_item_list.SetNoPosReset();

            // y is the on-screen row, so the slot is y + scroll_num. Empty (INVALID) slots do
            // nothing, and any playing voice is stopped first so two never overlap.
            menu_item_list.SetOnDecideCallback((int x, int y) =>
            {
                if( SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ y + scroll_num ].voice_id != MyApplication.Label.VOICE.INVALID )
                {
                    SoundManager.Instance.StopVoice();
                    SoundManager.Instance.PlayVoice( SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ y + scroll_num ].voice_id );
                }
            }
            );

            // Up/Down shift the view by one and Right/Left by five, then the result is clamped.
            // For example, scroll_num 92 plus 5 gives 97, which is clamped to 94.
            menu_item_list.SetScrollCallback((MoveDirection dir) =>
            {
                // カーソルが上に移動
                if (dir == MoveDirection.Up)
                {
                    scroll_num--;
                }

                // カーソルが下に移動
                if (dir == MoveDirection.Down)
                {
                    scroll_num++;
                }

                // カーソルが右に移動
                if (dir == MoveDirection.Right)
                {
                    // Already on the last page, so paging cannot move the view. The cursor jumps
                    // to the bottom row instead.
                    if( scroll_num == (MAX_SLOT_NUM - DISP_BUTTON_NUM) )
                    { 
                        menu_item_list.SelectItem( 0, ( DISP_BUTTON_NUM - 1 ) );
                    }
                    scroll_num += ( DISP_BUTTON_NUM - 1 );
                }

                // カーソルが左に移動
                if (dir == MoveDirection.Left)
                {
                    // Already at the top, so the cursor moves to the first row instead of the
                    // view.
                    if( scroll_num == 0 )
                    { 
                        menu_item_list.SelectItem( 0, 0 );
                    }
                    scroll_num -= ( DISP_BUTTON_NUM - 1 );
                }

               
                // Keeps scroll_num + 5 at most 99, so RefleshDisp and the decide callback index
                // inside the list.
                scroll_num = Mathf.Clamp(scroll_num, 0, MAX_SLOT_NUM - DISP_BUTTON_NUM);
                RefleshDisp();
            }
            );

            Open();

            transform.Find("BG_Save").gameObject.SetActive( is_save_mode );
            transform.Find("BG_Play").gameObject.SetActive( !is_save_mode );

            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().Clear();

            // The Square caption appears only in save mode, matching the only mode where Update
            // acts on Square.
            if( is_save_mode )
            { 
                transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.SQUARE, "Voice Save");
            }
            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.DECIDE, "Playback");
            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");

            SelectFirstItem(false, false);

            StartMenuCoroutine(InitCoroutine());
        }

        /// <summary>
        /// Waits a frame, starts the background movie, and polls each frame until it is displayed.
        /// Only then does it activate the list, fill the rows and lift any covering fade.
        /// </summary>
        IEnumerator InitCoroutine()
        {
            yield return null;

            VideoPlayerControl video_player = transform.Find("VideoPlayerSub").GetComponent<VideoPlayerControl>();
            video_player.PlayMovie("MOV_config_effect.mp4", true, 0f, 1f, true);
            while ( !video_player.IsDisp() )
            { 
                yield return null;
            }

            Activate(false);

            yield return null;

            RefleshDisp();

            // A fade still covering the screen is taken away over half a second so the menu
            // becomes visible.
            if(SingletonMonoBehaviour<FadeManager>.Instance.IsFadeInState())
            {
                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
            }
        }

        public override void Update()
        {
            base.Update();

            if (!IsActive()) { return; }

            // Square is checked only in save mode. In save mode Cancel just marks the screen
            // finished and deactivates it, with no fade or scene change here.
            if ( is_save_mode && ( MyInput.GetButtonDown( MyInput.Label.Square ) ) )
            { 
                StartMenuCoroutine(SaveCoroutine());
            }
            else if( MyInput.GetButtonDown( MyInput.Label.Cancel ) )
            {
                is_finished = true;
                Deactivate(false);
                
                if ( !is_save_mode )
                {
                    StartMenuCoroutine(ExitMenuCoroutine());
                }
            }
        }

        void RefleshDisp()
        {
            // Walks the row objects until the list has no more rows or a slot entry is null.
            for (int i = 0; ; ++i)
            {
                GameObject obj = menu_item_list.GetItemObject( 0, i );

                if (!obj)
                {
                    break;
                }

                if( SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ scroll_num + i ] == null )
                {
                    break;
                }

                Transform Text_1 = obj.transform.Find("Text_");
                Transform Text_2 = obj.transform.Find("Text2");
                Transform Text_num = obj.transform.Find("Text_num");
                Transform Text_speaker = obj.transform.Find("Text_speaker");


                // An empty slot shows NO DATA in both text fields and a blank speaker.
                if ( SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ scroll_num + i ].voice_id == MyApplication.Label.VOICE.INVALID )
                {
                    if( Text_1 )
                    { 
                        Text_1.GetComponent<TextMeshProUGUI>().text = "NO DATA";
                    }

                    if( Text_2 )
                    { 
                        Text_2.GetComponent<TextMeshProUGUI>().text = "NO DATA";
                    }

                    if( Text_speaker )
                    { 
                        Text_speaker.GetComponent<TextMeshProUGUI>().text = " ";
                    }
                }
                else
                {
                    if( Text_1 )
                    { 
                        Text_1.GetComponent<TextMeshProUGUI>().text = SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ scroll_num + i ].message;
                    }

                    if( Text_2 )
                    { 
                        Text_2.GetComponent<TextMeshProUGUI>().text = SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ scroll_num + i ].message;
                    }

                    if( Text_speaker )
                    { 
                        Text_speaker.GetComponent<TextMeshProUGUI>().text = SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ scroll_num + i ].speaker;
                    }
                }

                if( Text_num )
                { 
                    // One-based slot number with at least two digits. With scroll_num 3, row 2
                    // shows "06".
                    Text_num.GetComponent<TextMeshProUGUI>().text = (scroll_num + i + 1).ToString("00");
                }
            }

            UpdateScrollBar(MAX_SLOT_NUM, scroll_num);
        }

        // スクロールバー更新
        void UpdateScrollBar(int total_size, int scroll_size)
        {
            // Five, the same page step used by Left/Right.
            int disp_button_num = DISP_BUTTON_NUM - 1;
            Transform scroller_trans = this.transform.Find("Scroller");

            float size = 1;
            float pos = 0;
            if (total_size > disp_button_num)
            {
                // With 100 slots the bar is (5/100)*6 = 0.3 of the track, so 232.5 of 775 units
                // tall. pos is scroll_num/95; for example scroll_num 47 gives about 0.49.
                size = (disp_button_num / (float)total_size) * DISP_BUTTON_NUM;
                pos = (float)scroll_size / (float)(total_size - disp_button_num);
            }
            var s = scroller_trans.GetComponent<RectTransform>().sizeDelta;
            float max_size = 775;
            s.y = size * max_size;

            // The bar moves about a centre of -544 within half the free track, scaled. For a 232.5
            // bar at scale 1, the range is -272.75 (pos 0) to -815.25 (pos 1).
            var max_pos = (-544f) - ((max_size - s.y) / 2) * scroller_trans.GetComponent<RectTransform>().localScale.y;
            var min_pos = (-544f) + ((max_size - s.y) / 2) * scroller_trans.GetComponent<RectTransform>().localScale.y;

            scroller_trans.GetComponent<RectTransform>().sizeDelta = s;
            var p = scroller_trans.GetComponent<RectTransform>().anchoredPosition;
            // Only y changes; x keeps its current anchored value.
            p.Set(scroller_trans.GetComponent<RectTransform>().anchoredPosition.x, Mathf.Lerp(min_pos, max_pos, pos));
            scroller_trans.GetComponent<RectTransform>().anchoredPosition = p;
        }

        /*--------*/
        /* コルーチン */
        /*--------*/
        /// <summary>
        /// 終了コルーチン
        /// </summary>
        /// <returns></returns>
        IEnumerator ExitMenuCoroutine()
        {
            // Fades to black over 0.5 s and waits for the fade to end before the scene change.
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn( FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);

            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }
            
            is_finished = true;

            VideoPlayerControl video_player = FindObjectOfType<VideoPlayerControl>();
            if( video_player != null)
            {
            }

            // Realtime wait, so it is not affected by Time.timeScale.
            yield return new WaitForSecondsRealtime(0.2f);

            UnityEngine.SceneManagement.SceneManager.LoadScene("ExtraMenu");

            yield return null;
        }

        IEnumerator SaveCoroutine()
        {
            bool need_save = true;

            //既にボイスがある場合は確認
            if ( SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].voice_id != MyApplication.Label.VOICE.INVALID )
            {
                // The overwrite question appears only when the selected slot already holds a
                // voice. Answering no skips the save.
                yield return CommonDialog.StartYesNoDialog( SystemMessageDataManager.GetMessage( MyApplication.Label.SystemMessage.MENU_VOICESAVE_OVERWRITE ) );
                if ( !CommonDialog.GetIsYes() )
                {
                    need_save = false;
                }
            }

            if( need_save )
            {
                // The previous entry is copied field by field so it can be put back if the save
                // fails.
                UserData.VoiceInfo old_voice_info = new UserData.VoiceInfo();

                old_voice_info.message  = SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].message;
                old_voice_info.voice_id = SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].voice_id;
                old_voice_info.speaker  = SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].speaker;

                SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].message  = new_voice_info.message;
                SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].voice_id = new_voice_info.voice_id;
                SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].speaker  = new_voice_info.speaker;

                // SaveSystemData serializes all of UserData, the voice slots included, and queues
                // the write. The new entry must be in place before this call.
                SaveRequestManager.RequestHandle save_request_handle = SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();

                CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();

                // && binds tighter than ||, so this waits until the common dialog has finished and
                // the request has either failed or finished.
                while (!common_dialog.IsFinished || !save_request_handle.is_failed && !save_request_handle.is_finished)
                {
                    yield return null;
                }

                if( save_request_handle.is_failed )
                {
                    //セーブ失敗なら元に戻す
                    SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].message  = old_voice_info.message;
                    SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].voice_id = old_voice_info.voice_id;
                    SingletonMonoBehaviour<UserData>.Instance.voice_info_list[ menu_item_list.GetSelectY() + scroll_num ].speaker  = old_voice_info.speaker;
                }

                // Redraws the rows so the new entry, or the restored one, is shown.
                RefleshDisp();
            }

            yield return null;
        }

        /*----------*/
        /* 機能関数 */
        /*----------*/
        internal void Open()
        {
            // Shows the panel with its tween and activates input handling.
            GetComponent<TweenDispControl>().disp();
            Activate(false);
        }

        internal void Close()
        {
            GetComponent<TweenDispControl>().hide();
            Deactivate(false);
        }

        /// <summary>
        /// Button presses are handled through the menu_item_list callbacks set in Start instead.
        /// </summary>
        public override void OnClick( SelectableInterface button )
        {
        }

        /// <summary>
        /// Unlike Open and Close, these only play the show or hide tween and leave the active state
        /// alone.
        /// </summary>
        public void disp()
        {
            GetComponent<TweenDispControl>().disp();
        }

        public void hide()
        {
            GetComponent<TweenDispControl>().hide();
        }
    }
}
