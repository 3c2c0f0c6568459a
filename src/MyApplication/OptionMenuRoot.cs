using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

namespace MyApplication {
    // ボタングループ継承
    public class OptionMenuRoot : ButtonGroup {
        public bool IsFinished { get { return is_finished; } }

        List<GameObject> tab_obj_list = new List<GameObject>();

        Animator animator_ = null;
        int selecting_tab_index_ = 0;

        public bool additive_menu_mode_ = false;
        bool is_finished = false;

        public void Awake() {
            // 言語切り替えボタンにイベントをセットする
            MenuItemSelect language_item = GameObject.Find("LanguageSelect").GetComponent<MenuItemSelect>();
            language_item.SetOnChangedCallback((index) => {
                if (index == 0) {
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_JP, true);
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_EN, false);
                }
                else {
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_JP, false);
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_EN, true);
                }
                OnLanguageChanged();
            });
            language_item.AddLabel("日本語");
            language_item.AddLabel("English");
            if (additive_menu_mode_) {
                language_item.interactable = false;
            }

            MenuItemSelect decide_button_swap = GameObject.Find("DecideButtonSwap").GetComponent<MenuItemSelect>();
            decide_button_swap.AddLabel(SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_BUTTON_LAYOUT_JPN));
            decide_button_swap.AddLabel(SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_BUTTON_LAYOUT_EN));
            decide_button_swap.SetOnChangedCallback((index) => {
                if (index == 0) {
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN, false);
                }
                else {
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN, true);
                }
                GameObject eventSystem = GameObject.Find("EventSystem");
                if (eventSystem) {
                    if (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN)) {
                        eventSystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().submitButton = "Cancel";
                        eventSystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().cancelButton = "Submit";
                    }
                    else {
                        eventSystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().submitButton = "Submit";
                        eventSystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().cancelButton = "Cancel";
                    }
                }
                transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().Clear();
                transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.TRIANGLE, SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_SET_DEFAULT));
                transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");
            });

            animator_ = GetComponent<Animator>();
        }

        public override void Start() {
            base.Start();

            Activate(true);

            GameObject.Find("Footer").GetComponent<TweenDispControl>().disp();
            TextMeshProUGUI footer = GameObject.Find("FooterText").GetComponent<TextMeshProUGUI>();
            footer.text = "";

            MenuItemSelect language_item = GameObject.Find("LanguageSelect").GetComponent<MenuItemSelect>();
            if (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_JP)) {
                language_item.SetLabelIndex(0);
            }
            if (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN)) {
                language_item.SetLabelIndex(1);
            }
            MenuItemSelect decide_button_swap = GameObject.Find("DecideButtonSwap").GetComponent<MenuItemSelect>();
            decide_button_swap.SetLabelIndex(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN) ? 1 : 0);

            language_item.gameObject.SetActive(false);

            language_item.gameObject.SetActive(false);

            var optionMenu = transform.Find("Menu");
            var grouping = optionMenu.transform.Find("MenuGroups");
            tab_obj_list.Add(grouping.transform.Find("SoundOptionGroup").gameObject);
            tab_obj_list.Add(grouping.transform.Find("VoiceOptionGroup").gameObject);
            tab_obj_list.Add(grouping.transform.Find("TextOptionGroup").gameObject);
            tab_obj_list.Add(grouping.transform.Find("SystemOptionGroup").gameObject);
            tab_obj_list.Add(grouping.transform.Find("GuideOptionGroup").gameObject);

            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.TRIANGLE, SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_SET_DEFAULT));
            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");
            
            if (!additive_menu_mode_) {
                SoundManager.Instance.PlayBGM(Label.BGM.女中のテーマ, SoundManager.BGM_LAYER.FIELD_DEFAULT);
            }

            MenuItemTab main_tab = GameObject.Find("MainTab").GetComponent<MenuItemTab>();
            main_tab.SetFirstSelectFlag();
            if (!SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioFD", true)) { //チュートリアル到達済みではない場合
                main_tab.SetDeactiveIndex(1, false);
            }

            SetItemPlatformSetting();

            RefreshDisp();

            ChangeTab(0);
            SelectFirstItem(true);

            StartCoroutine(InitCoroutine());
        }

        void OnLanguageChanged() {
            if (!GameObject.Find("DecideButtonSwap")) {
                return;
            }

            MenuItemSelect decide_button_swap = GameObject.Find("DecideButtonSwap").GetComponent<MenuItemSelect>();
            decide_button_swap.ClearLabel();
            decide_button_swap.AddLabel(SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_BUTTON_LAYOUT_JPN));
            decide_button_swap.AddLabel(SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_BUTTON_LAYOUT_EN));
            decide_button_swap.SetLabelText();

            GameObject option_menu = GameObject.Find("OptionMenuRoot");
            if (!option_menu) {
                option_menu = GameObject.Find("OptionMenuRoot(Clone)");
            }
            List<SystemMessageSetter> messages = option_menu.FindComponentsRecursive<SystemMessageSetter>();
            foreach (var message in messages) {
                message.Replace();
            }
        }

        IEnumerator InitCoroutine() {
            yield return null;
            VideoPlayerControl video_player = transform.Find("VideoPlayerSub").GetComponent<VideoPlayerControl>();
#if !UNITY_EDITOR
            video_player.PlayMovie("MOV_config_effect.mp4", loop_flag:true);
            while (!video_player.IsDisp()) {
                yield return null;
            }
#endif
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut();
            yield return null;
        }

        public override void Update() {
            base.Update();
            if (!IsActive()) {
                return;
            }

            if (MyInput.GetButtonDown(MyInput.Label.Cancel)) {
                StartMenuCoroutine(ToTitleCoroutine());
            }
            else if( MyInput.GetButtonDown(MyInput.Label.Triangle) ) {
                StartMenuCoroutine(SetDefaultCoroutine());
            }
            else if( MyInput.GetButtonDown(MyInput.Label.L1) || MyInput.GetButtonDown(MyInput.Label.R1) ) {//L1,R1
                int add = -1;
                if (MyInput.GetButtonDown(MyInput.Label.R1)) {
                    add = 1; //R1は右に
                }

                int index = selecting_tab_index_ + add;
                MenuItemTab main_tab = GameObject.Find("MainTab").GetComponent<MenuItemTab>();
                for( int i=0;i<10;i++ ) {//未到達トグルは抜けて指定
                    if(main_tab.IsDeactiveIndex(index) ) {
                        index += add;
                    }
                }
                if (index < 0) {
                    index = tab_obj_list.Count-1;
                }
                else if(tab_obj_list.Count <= index) {
                    index = 0;
                }

                main_tab.SetSelectIndex(index);
                main_tab.SetSelectSEEnabled(false);
                main_tab.Select();
                SoundManager.Instance.PlaySE(Label.SE.BUTTON);
                main_tab.SetSelectSEEnabled(true);
                StartMenuCoroutine(ChangeTabCoroutine(index));
            }
        }

        void SetItemPlatformSetting() {
            MenuItemTab main_tab = GameObject.Find("MainTab").GetComponent<MenuItemTab>();

            //チュートリアル未到達時は非表示
            main_tab.SetDeactiveIndex(1, false);

            //タブ中央寄せ対応
            int pos_index = 0;
            for (int i=0;i< 5; i++) {
                GameObject obj = main_tab.GetItem(i);
                if (i == 1) {//ディスプレイカット
                    if (obj) {
                        obj.transform.localPosition = new Vector3(500000, 0);
                    }
                }
                else {
                    if (obj) {
                        obj.transform.localPosition = new Vector3((-1000) + (pos_index * 340), 0);
                    }
                    pos_index++;
                }
            }

            //プラットフォームで設定不可能な項目を非表示
            GameObject.Find("BGMAutoControll").SetActive(false);

            //サウンドタブの開始位置調整
            GameObject sound_option_group = GameObject.Find("SoundOptionGroup");
            if (sound_option_group) {
                Vector3 pos = sound_option_group.GetComponent<RectTransform>().localPosition;
                pos.y = -140;
                sound_option_group.GetComponent<RectTransform>().localPosition = pos;
            }
        }

        public override void OnClick(SelectableInterface button) {
            base.OnClick(button);

            GameObject go = button.GetObject();
            if(go.name == "Japanese") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_JP, true);
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_EN, false);
            }
            else if(go.name == "English" ) {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_JP, false);
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_EN, true);
            }
            else if(go.name == "Title" ) {
                StartMenuCoroutine(ToTitleCoroutine());
            }
        }

        public override void OnButtonSelected(SelectableInterface selectable) {
            TextMeshProUGUI footer = GameObject.Find("FooterText").GetComponent<TextMeshProUGUI>();
            switch( selectable.GetObject().name ) {
                case "BGMVolume":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_BGM_VOL);
                    break;
                case "VoiceVolume":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_VOICE_VOL);
                    break;
                case "SEVolume":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_SE_VOL);
                    break;
                case "SystemVolume":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_SYS_VOL);
                    break;
                case "BGMAutoControll":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_AUTO_BGM);
                    break;
                case "GiselleButton":
                case "MichelButton":
                case "NellieButton":
                case "MellButton":
                case "JacopoButton":
                case "MorganaButton":
                case "YukimasaButton":
                case "PaulineButton":
                case "MariaButton":
                case "OtherButton":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_MUTE_CHARA);
                    break;
                case "TextDispSpeed":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_TEXT_SPEED);
                    break;
                case "WindowAlpha":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_WIN_TRANSPA);
                    break;
                case "TextAutoSpeed":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_AUTO_TEXT_SPEED);
                    break;
                case "SkipMode":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_SKIP_MODE);
                    break;
                case "StopSkipOnSelect":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_SKIP_AUTO_STOP);
                    break;
                case "LanguageSelect":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_LANG_SEL);
                    break;
                case "DecideButtonSwap":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_BUTTON_LAYOUT);
                    break;
                case "AutoSave":
                    footer.text = SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_CAP_AUTO_SAVE);
                    break;
                default:
                    footer.text = "";
                    break;
            }
        }

        public override void OnValueChanged(SelectableInterface selectable) {
            GameObject go = selectable.GetObject();
            
            if(go.name =="MainTab") {
                StartMenuCoroutine(ChangeTabCoroutine(Mathf.RoundToInt(selectable.GetValue())));
            }
            else if( go.name == "TextDispSpeed" ) {
                SingletonMonoBehaviour<UserData>.Instance.TextPutDelay = Mathf.RoundToInt((1.0f - selectable.GetValue()) * UserData.MAX_TEXT_PUT_DELAY);
            }
            else if(go.name == "WindowAlpha" ) {
                SingletonMonoBehaviour<UserData>.Instance.WindowOpacity = Mathf.RoundToInt(selectable.GetValue() * 100);
            }
            else if( go.name == "TextAutoSpeed" ) {
                SingletonMonoBehaviour<UserData>.Instance.TextPageDelay = Mathf.RoundToInt((1.0f - selectable.GetValue()) * UserData.PAGE_DELAY_OPT_MAX);
            }
            else if(go.name == "SkipMode" ) {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag( 
                    UserData.Flags.SKIP_DISPITE_READ_OR_NOT, 
                    (selectable.GetValue() < 0.5f ) 
                );
            }
            else if(go.name == "StopSkipOnSelect" ) {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag( 
                    UserData.Flags.END_SKIP_ON_SELECTION, 
                    (selectable.GetValue() > 0.5f ) 
                );
            }
            else if( go.name == "BGMAutoControll" ) {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(
                    UserData.Flags.DISABLE_DUCKING, 
                    ( selectable.GetValue() < 0.5f ) 
                );
            }
            else if( go.name == "LanguageSelect" ) {
                int index = Mathf.RoundToInt(selectable.GetValue());
                if( index == 0 ) {
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_JP, true);
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_EN, false);
                }
                else if(index == 1 ) {
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_JP, false);
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.LANG_EN, true);
                }
            }
            else if( go.name == "SEVolume" ) {
                SoundManager.Instance.master_volume.SE = selectable.GetValue();
                SingletonMonoBehaviour<UserData>.Instance.SeVolume = selectable.GetValue();
            }
            else if( go.name == "BGMVolume" ) {
                SoundManager.Instance.master_volume.BGM = selectable.GetValue();
                SingletonMonoBehaviour<UserData>.Instance.BgmVolume = selectable.GetValue();
            }
            else if( go.name == "VoiceVolume" ) {
                SoundManager.Instance.master_volume.Voice = selectable.GetValue();
            }
            else if( go.name == "AutoSave" ) {
                if( selectable.GetValue() == 0 ) {
                    bool current_setting = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.ENABLE_AUTO_SAVE_SELECT);
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.ENABLE_AUTO_SAVE_SELECT, !current_setting );
                }
                else if( selectable.GetValue() == 1 ) {
                    bool current_setting = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.ENABLE_AUTO_SAVE_TITLE);
                    SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.ENABLE_AUTO_SAVE_TITLE, !current_setting);
                }
            }
            else if (go.name == "GiselleButton" ) {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_GISELLE, selectable.GetValue() == 1.0f );
            }
            else if (go.name == "MichelButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_MICHEL, selectable.GetValue() == 1.0f );
            }
            else if (go.name == "NellieButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_NELLIE, selectable.GetValue() == 1.0f);
            }
            else if (go.name == "MellButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_MELL, selectable.GetValue() == 1.0f);
            }
            else if (go.name == "JacopoButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_JACOPO, selectable.GetValue() == 1.0f);
            }
            else if (go.name == "MorganaButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_MORGANA, selectable.GetValue() == 1.0f);
            }
            else if (go.name == "YukimasaButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_YUKIMASA, selectable.GetValue() == 1.0f);
            }
            else if (go.name == "PaulineButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_PAULINE, selectable.GetValue() == 1.0f);
            }
            else if (go.name == "MariaButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_MARIA, selectable.GetValue() == 1.0f );
            }
            else if (go.name == "OtherButton") {
                SingletonMonoBehaviour<UserData>.Instance.SetFlag(UserData.Flags.MUTE_OTHER, selectable.GetValue() == 1.0f);
            }
            RefreshDisp();
        }

        void RefreshDisp() {
            GameObject text_disp_speed = GameObject.Find("TextDispSpeed");
            if(text_disp_speed) {
                MenuItemSlider slider = text_disp_speed.GetComponent<MenuItemSlider>();
                GameObject value_text = slider.transform.Find("Value_Text").gameObject;
                value_text.GetComponent<TextMeshProUGUI>().text = SingletonMonoBehaviour<UserData>.Instance.TextPutDelay + "ms";
                value_text.GetComponent<TextMeshProUGUI>().text = "";
            }

            GameObject text_auto_speed = GameObject.Find("TextAutoSpeed");
            if( text_auto_speed ) {
                MenuItemSlider slider = text_auto_speed.GetComponent<MenuItemSlider>();
                GameObject value_text = slider.transform.Find("Value_Text").gameObject;
                value_text.GetComponent<TextMeshProUGUI>().text = SingletonMonoBehaviour<UserData>.Instance.TextPageDelay + "ms";
                value_text.GetComponent<TextMeshProUGUI>().text = "";
            }

            GameObject win_alpha = GameObject.Find("WindowAlpha");
            if( win_alpha ) {
                MenuItemSlider slider = win_alpha.GetComponent<MenuItemSlider>();
                GameObject value_text = slider.transform.Find("Value_Text").gameObject;
                value_text.GetComponent<TextMeshProUGUI>().text = SingletonMonoBehaviour<UserData>.Instance.WindowOpacity + "%";
                value_text.GetComponent<TextMeshProUGUI>().text = "";
            }

            GameObject auto_save = GameObject.Find("AutoSave");
            if( auto_save ) {
                Transform item0 = auto_save.transform.Find("Item0");
                bool current_setting_select = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.ENABLE_AUTO_SAVE_SELECT);
                Transform toggle_text0 = item0.transform.Find("Text_toggle");
                toggle_text0.GetComponent<TextMeshProUGUI>().enabled = current_setting_select;

                Transform item1 = auto_save.transform.Find("Item1");
                bool current_setting_title = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.ENABLE_AUTO_SAVE_TITLE);
                Transform toggle_text1 = item1.transform.Find("Text_toggle");
                toggle_text1.GetComponent<TextMeshProUGUI>().enabled = current_setting_title;
            }

            GameObject text_disp_speed2 = GameObject.Find("TextDispSpeed");
            if(text_disp_speed2) {
                text_disp_speed2.GetComponent<MenuItemSlider>().SetValue(
                    1.0f - (float)SingletonMonoBehaviour<UserData>.Instance.TextPutDelay/(float)UserData.MAX_TEXT_PUT_DELAY
                );
                text_disp_speed2.GetComponent<MenuItemSlider>().SetFirstSelectFlag();
            }
            GameObject win_alpha2 = GameObject.Find("WindowAlpha");
            if(win_alpha2) {
                win_alpha2.GetComponent<MenuItemSlider>().SetValue(
                    SingletonMonoBehaviour<UserData>.Instance.WindowOpacity/100.0f
                );
            }
            GameObject text_auto_speed2 = GameObject.Find("TextAutoSpeed");
            if(text_auto_speed2) {
                text_auto_speed2.GetComponent<MenuItemSlider>().SetValue(
                    1.0f - (float)SingletonMonoBehaviour<UserData>.Instance.TextPageDelay/(float)UserData.PAGE_DELAY_OPT_MAX
                );
            }
            GameObject skip_mode = GameObject.Find("SkipMode");
            if(skip_mode) {
                skip_mode.GetComponent<MenuItemTab>().SetSelectIndex(
                    SingletonMonoBehaviour<UserData>.Instance.GetFlag( UserData.Flags.SKIP_DISPITE_READ_OR_NOT ) ? 0 : 1 
                );
            }
            GameObject stop_skip_on_sel = GameObject.Find("StopSkipOnSelect");
            if(stop_skip_on_sel) {
                stop_skip_on_sel.GetComponent<MenuItemTab>().SetSelectIndex(
                    SingletonMonoBehaviour<UserData>.Instance.GetFlag( UserData.Flags.END_SKIP_ON_SELECTION ) ? 1 : 0 
                );
            }
            GameObject bgm_auto_controll = GameObject.Find("BGMAutoControll");
            if(bgm_auto_controll) {
                bgm_auto_controll.GetComponent<MenuItemTab>().SetSelectIndex(
                    SingletonMonoBehaviour<UserData>.Instance.GetFlag( UserData.Flags.DISABLE_DUCKING ) ? 0 : 1 
                );
            }
            GameObject bgm_volume = GameObject.Find("BGMVolume");
            if(bgm_volume ) {
                bgm_volume.GetComponent<MenuItemSlider>().SetValue( 
                    SoundManager.Instance.master_volume.BGM
                );
            }
            GameObject voice_volume = GameObject.Find("VoiceVolume");
            if(voice_volume ) {
                voice_volume.GetComponent<MenuItemSlider>().SetValue( 
                    SoundManager.Instance.master_volume.Voice
                );
            }
            GameObject se_volume = GameObject.Find("SEVolume");
            if(se_volume ) {
                se_volume.GetComponent<MenuItemSlider>().SetValue( 
                    SoundManager.Instance.master_volume.SE
                );
            }
            GameObject gisellebtn = GameObject.Find("GiselleButton");
            if (gisellebtn) {
                gisellebtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_GISELLE));
            }
            GameObject michelbtn = GameObject.Find("MichelButton");
            if (michelbtn) {
                michelbtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MICHEL));
            }
            GameObject nelliebtn = GameObject.Find("NellieButton");
            if (nelliebtn) {
                nelliebtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_NELLIE));
            }
            GameObject mellbtn = GameObject.Find("MellButton");
            if (mellbtn) {
                mellbtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MELL));
            }
            GameObject jacopobtn = GameObject.Find("JacopoButton");
            if (jacopobtn) {
                jacopobtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_JACOPO));
            }
            GameObject morganabtn = GameObject.Find("MorganaButton");
            if (morganabtn) {
                morganabtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MORGANA));
            }
            GameObject yukimasabtn = GameObject.Find("YukimasaButton");
            if (yukimasabtn) {
                yukimasabtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_YUKIMASA));
            }
            GameObject paulinebtn = GameObject.Find("PaulineButton");
            if (paulinebtn) {
                paulinebtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_PAULINE));
            }
            GameObject mariabtn = GameObject.Find("MariaButton");
            if (mariabtn) {
                mariabtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MARIA));
            }
            GameObject otherbtn = GameObject.Find("OtherButton");
            if (otherbtn) {
                otherbtn.GetComponent<MenuItemToggle>().SetValueAsBool(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_OTHER));
            }

            GameObject decide_button_swap = GameObject.Find("DecideButtonSwap");
            if (decide_button_swap) {
                MenuItemSelect item = decide_button_swap.GetComponent<MenuItemSelect>();
                item.SetLabelIndex(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN) ? 1 : 0);
            }
            
            GameObject guide_group = GameObject.Find("GuideOptionGroup");
            Transform button_pc = null;
            if(guide_group) {
                Transform bg = guide_group.transform.Find("BG");
                Transform bg_pc = guide_group.transform.Find("BG_PC");
                if(bg) {
                    bg.gameObject.SetActive(false);
                }
                if(bg_pc) {
                    bg_pc.gameObject.SetActive(true);
                }
                button_pc = bg_pc;
                Transform button_for_jp = button_pc.Find("Button_for_JP");
                if (button_for_jp) {
                    button_for_jp.gameObject.SetActive(!SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN));
                }

                Transform button_for_ww = button_pc.Find("Button_for_WW");
                if (button_for_ww) {
                    button_for_ww.gameObject.SetActive(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN));
                }
            }

            OnLanguageChanged();
        }

        private IEnumerator ChangeTabCoroutine(int index) { 
            if(selecting_tab_index_ == index ) {
                yield break;
            }

            bool guide_in = false;
            bool guide_out = false;
            if( tab_obj_list[index].name == "GuideOptionGroup" ) {
                GameObject.Find("Footer").GetComponent<TweenDispControl>().hide();
                guide_in = true;
            }
            else {
                GameObject.Find("Footer").GetComponent<TweenDispControl>().disp();
            }

            if( tab_obj_list[selecting_tab_index_].name == "GuideOptionGroup" ) {
                guide_out = true;
            }
            animator_.Play( guide_out == false ?  "OptionMenuOutLeft" : "OptionMenuOut" );
            yield return new WaitForSecondsRealtime(0.2f);
            yield return new WaitForEndOfFrame();
            while( animator_.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f ) {
                yield return null;
            }
            ChangeTab(index);
            animator_.Play( guide_in == false ? "OptionMenuInRight" : "OptionMenuIn");
            yield return new WaitForEndOfFrame();
            yield return null;
        }

        void ChangeTab(int index) {
            selecting_tab_index_ = index;
            for( int i=0; i<tab_obj_list.Count; i++ ) {
                if(i == index ) {
                    tab_obj_list[i].SetActive(true);
                }
                else {
                    tab_obj_list[i].SetActive(false);
                }
            }
            RefreshDisp();
        }
    
        IEnumerator ToTitleCoroutine() {
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();

            while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging() ) {
                yield return null;
            }

            yield return new WaitForSecondsRealtime(0.2f);
            if(!additive_menu_mode_ ) {
                SceneManager.LoadScene("TitleMenuScene");
            }
            else {//アドティブモードの場合はタイトルに戻らない
                is_finished = true;
            }
            yield return null;
        }

        IEnumerator SetDefaultCoroutine() {
            yield return CommonDialog.StartYesNoDialog( SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_SET_DEFAULT_COMFIRM));
            if(!CommonDialog.GetIsYes() ) {//いいいえなし
                yield break;
            }
            SingletonMonoBehaviour<UserData>.Instance.SetToDefaultConfig();
            SoundManager.Instance.master_volume.Init();
            RefreshDisp();

            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().Clear();
            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.TRIANGLE, SystemMessageDataManager.GetMessage(Label.SystemMessage.CONFIG_SET_DEFAULT));
            transform.Find("ButtonCaption").GetComponent<ButtonCaptionUI>().AddCaption(ButtonCaptionUI.ButtonType.CANCEL, "Back");
            
            yield return null;
        }

        public void SetAdditiveModeFlag() {
            additive_menu_mode_ = true;

            //言語は変更不可能
            MenuItemSelect language_item = GameObject.Find("LanguageSelect").GetComponent<MenuItemSelect>();
            language_item.interactable = false;
        }
    }
}
