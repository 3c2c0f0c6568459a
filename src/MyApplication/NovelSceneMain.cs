/*
 * Drives a Unity novel scene from startup to exit. Start picks where to resume: a save file, an
 * entry on the back-jump stack kept by TransitionManager, or a named script with an optional jump
 * tag. It then begins async loading of the main script and two macro scripts, and routes two page
 * cameras into render textures shown through raw images. A state machine runs Enter_Init, which
 * hands the scripts to EventScriptParser and restores parser state from the same source Start
 * read. RUNNING then polls input each frame and switches to pause, backlog, quick load, chapter
 * skip or back skip. One BinarySerializer is shared by loading, RequestSerialize snapshots, file
 * saves and back-jump copies, and every pause-like state brackets its work with OnEnterPause and
 * OnExitPause.
 */
using MyApplication.Event;
using MyApplication;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MyApplication.Scripts.Event;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace MyApplication
{

    public class NovelSceneMain : MonoBehaviour
    {
        /// <summary>
        /// Cap on back_target_stack_ entries kept by RequestBackSave; once the stack holds this
        /// many, the oldest entry at index 0 is dropped before a new one is appended.
        /// </summary>
        private const int MAX_BACKJUMP_STACK_NUM = 30;

        /// <summary>
        /// Shared by both directions: Start opens it for loading when resuming from a save slot and
        /// Enter_Init finishes that load, while RequestSerialize reuses it to write snapshots that
        /// GetSaveDataBytes and RequestBackSave read back out.
        /// </summary>
        private BinarySerializer binary_serializer = new BinarySerializer();
        /// <summary>
        /// Header shown for a save slot, written and read in this field order by SerializeInfo.
        /// </summary>
        public class SaveDataInfo
        {
            public string datetime = string.Empty;
            public string title = string.Empty;
            public string disp_message = string.Empty;
        }


        /// <summary>
        /// Targets of Page00Camera and Page01Camera; GetForePageTexture returns whichever one
        /// NovelPageManager reports as the front page, and SaveCoroutine captures it for the
        /// thumbnail.
        /// </summary>
        private RenderTexture page00texture;
        private RenderTexture page01texture;

        private TextAsset main_script;
        private TextAsset macro_script;
        private TextAsset macro_script2;

        private string playing_script_name;
        private string macro_script_name;
        private string macro_script_name2;
        /// <summary>
        /// Tag the parser starts from; set in Start from saved data or the init data and passed to
        /// StartEvent in Enter_Init. It stays empty when there is nothing to jump to.
        /// </summary>
        private string init_jump_target = string.Empty;

        /// <summary>
        /// Async requests started in Start; Enter_Init polls all three and only proceeds once every
        /// one reports isDone.
        /// </summary>
        private ResourceRequest script_resource;
        private ResourceRequest macro_script_resource;
        private ResourceRequest macro_script_resource2;

        /// <summary>
        /// When true, ProcessPlayBackUIInput treats it like holding the fast button, so
        /// already-read text, or any text if the skip-regardless flag is set, plays in skip mode.
        /// R1, two simultaneous touch releases, or Cancel can toggle or clear it, and the
        /// loop-video branch of Update_Running forces it off.
        /// </summary>
        private bool force_skip_flag = false;
        public bool ForceSkipFlag
        {
            get
            {
                return force_skip_flag;
            }
            set
            {
                force_skip_flag = value;
            }

        }

        /// <summary>
        /// Records that Cancel hid the message layer while auto mode was on and turned auto off;
        /// the next press that re-shows the layer in Update_Running turns auto back on.
        /// </summary>
        private bool reserve_auto_for_meswin_hide = false;

        private int last_saved_command_index = 0;

        /// <summary>
        /// Set in Start for the "title" script under the "scenario_ss/" root. While true,
        /// Update_Running only forwards advance input and ignores every menu, skip and save
        /// control.
        /// </summary>
        private bool disable_input = false;

        /// <summary>
        /// Only RUNNING is registered with a per-frame update; the other states do all their work
        /// in enter coroutines, and each of these ends by setting another state or loading a new
        /// scene.
        /// </summary>
        enum State
        {
            INIT,
            LOADING,
            TITLE,
            RUNNING,
            PAUSE,
            SKIP,
            BACKSKIP,
            BACKLOG,
        }

        /// <summary>
        /// Keeps the playback bar open from the keyboard or pad after Up is pressed. Update_Running
        /// closes the bar only once this is false and the mouse is not near the top edge.
        /// </summary>
        private bool playback_ui_open;

        internal void OnGUI()
        {
        }

        GameObject pause_button_;

        private StateMachine<State> state_machine_;

        // Use this for initialization
        void Start()
        {
            // Created first because every Add and SetNextState call below uses it.
            state_machine_ = new StateMachine<State>(this);

            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            pause_button_ = GameObject.Find("PauseButton");
            // The on-screen pause button injects a Square press, so a click goes through the same
            // Square branch of Update_Running as the pad button, including its skip-mode check.
            pause_button_.GetComponent<Button>().onClick.AddListener(delegate ()
            {
                MyInput.SetButtonDown(MyInput.Label.Square);
            });

            // Resume source is chosen in priority order: a save slot index of 0 or above, then a
            // back-jump reload, then the default script when no name is given, then the named
            // script. Every branch that reads stored data reads in the same order as
            // RequestSerialize writes: script name, jump tag, global fields.
            if (SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.savedata_index >= 0)
            {
                // Only the header is read here; the parser state that follows stays in
                // binary_serializer until Enter_Init reads it and calls EndLoad, so IsLoad stays
                // true until then.
                binary_serializer.BeginLoad(GetFileName(SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.savedata_index));
                binary_serializer.Serialize(ref playing_script_name);
                binary_serializer.Serialize(ref init_jump_target);
                NovelUtil.SerializeGlobalField(binary_serializer);
            }
            else if (SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.is_back_load)
            {
                // With the saved flag set and at least two entries, the second-from-top entry is
                // read; otherwise the top one is. Enter_Init repeats this exact choice and keeps
                // reading parser state from the chosen entry, so both conditions must stay in
                // step. With three entries A, B, C and the flag set, both methods use B.
                if (SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ && SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count >= 2)
                {
                    TransitionManager.BinarySerializerStack stack = SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_[SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 2];
                    // The stack entry holds bytes in memory, so reading starts from them rather
                    // than from a file.
                    stack.BeginLoadFromMemory();
                    stack.Serialize(ref playing_script_name);
                    stack.Serialize(ref init_jump_target);
                    NovelUtil.SerializeGlobalField(stack);
                }
                else
                {
                    TransitionManager.BinarySerializerStack stack = SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_[SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1];
                    stack.BeginLoadFromMemory();
                    stack.Serialize(ref playing_script_name);
                    stack.Serialize(ref init_jump_target);
                    NovelUtil.SerializeGlobalField(stack);
                }
            }
            else if (SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name == string.Empty || SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name == null)
            {
                playing_script_name = "scenario8";
            }
            else
            {
                playing_script_name = SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name;
                // An empty jump target leaves init_jump_target at its empty default, so the script
                // starts from its beginning.
                if (SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.jump_target != string.Empty)
                {
                    init_jump_target = SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.jump_target;
                }
            }

            if (NovelUtil.script_root_path == "scenario_ss/" && playing_script_name == "title")
            {
                disable_input = true;
            }
            else
            {
                disable_input = false;
            }

            // Both fields are still null here, and concatenating null with a string in C# yields
            // just the literal, so the names become exactly "macro" and "macros_sprites".
            macro_script_name = macro_script_name + "macro";
            macro_script_name2 = macro_script_name2 + "macros_sprites";

            Debug.Log(playing_script_name);
            Debug.Log(macro_script_name);
            Debug.Log("start_tag:" + init_jump_target);

            // The main script comes from the current script root, while both macro scripts always
            // come from the "scenario/" root. With root "scenario_ss/" and script "title", the
            // main path is "data/scenario_ss/" plus the language path plus "title".
            String resouce_path = "data/" + NovelUtil.script_root_path + NovelUtil.get_language_path();
            String resouce_path_default = "data/scenario/" + NovelUtil.get_language_path();
            script_resource = Resources.LoadAsync<TextAsset>(resouce_path + playing_script_name);
            macro_script_resource = Resources.LoadAsync<TextAsset>(resouce_path_default + macro_script_name);
            macro_script_resource2 = Resources.LoadAsync<TextAsset>(resouce_path_default + macro_script_name2);

            // Each state gets an enter routine, and RUNNING also gets a per-frame update. INIT is
            // requested last so it runs only after every state is registered.
            state_machine_.Add(State.INIT, Enter_Init);
            state_machine_.Add(State.RUNNING, Enter_Running, Update_Running);
            state_machine_.Add(State.LOADING, Enter_Loading);
            state_machine_.Add(State.TITLE, Enter_Title);
            state_machine_.Add(State.PAUSE, Enter_Pause);
            state_machine_.Add(State.SKIP, Enter_Skip);
            state_machine_.Add(State.BACKSKIP, Enter_BackSkip);
            state_machine_.Add(State.BACKLOG, Enter_Backlog);

            state_machine_.SetNextState(State.INIT);

            // The render textures match the configured resolution exactly, so tex_width equals
            // width and both canvas scale factors below work out to 1.0.
            int width = NovelUtil.resolution_x;
            int height = NovelUtil.resolution_y;
            int tex_width = width;
            int tex_height = height;
            // 16-bit depth buffer and ARGB32 color for each page. SaveCoroutine later reads these
            // back with ReadPixels.
            page00texture = new RenderTexture(tex_width, tex_height, 16, RenderTextureFormat.ARGB32);
            page01texture = new RenderTexture(tex_width, tex_height, 16, RenderTextureFormat.ARGB32);

            GameObject page00camera = GameObject.Find("Page00Camera");
            Camera camera00 = page00camera.GetComponent<Camera>();
            camera00.targetTexture = page00texture;

            GameObject page01camera = GameObject.Find("Page01Camera");
            Camera camera01 = page01camera.GetComponent<Camera>();
            camera01.targetTexture = page01texture;

            GameObject raw_image_obj00 = GameObject.Find("RawImage00");
            RectTransform rect_transform00 = raw_image_obj00.GetComponent<RectTransform>();



            GameObject raw_image_obj01 = GameObject.Find("RawImage01");
            RectTransform rect_transform01 = raw_image_obj01.GetComponent<RectTransform>();

            // Each raw image is sized to the full resolution so the page texture is displayed at
            // 1:1.
            rect_transform00.sizeDelta = new Vector2(width, height);
            rect_transform01.sizeDelta = new Vector2(width, height);


            GameObject page00canvas_obj = GameObject.Find("Page00Canvas");
            CanvasScaler canvas_scaler1 = page00canvas_obj.GetComponent<CanvasScaler>();
            canvas_scaler1.scaleFactor = ((float)tex_width / (float)width);

            GameObject page01canvas_obj = GameObject.Find("Page01Canvas");
            CanvasScaler canvas_scaler2 = page01canvas_obj.GetComponent<CanvasScaler>();
            canvas_scaler2.scaleFactor = ((float)tex_width / (float)width);

            rect_transform00.anchorMin.Set(0.0f, 0.0f);
            rect_transform00.anchorMax.Set(0.0f, 0.0f);

            rect_transform01.anchorMin.Set(0.0f, 0.0f);
            rect_transform01.anchorMax.Set(0.0f, 0.0f);

            RawImage raw_image00 = raw_image_obj00.GetComponent<RawImage>();
            raw_image00.texture = page00texture;

            RawImage raw_image01 = raw_image_obj01.GetComponent<RawImage>();
            raw_image01.texture = page01texture;

            GameObject main_renderer_obj = GameObject.Find("MainRenderCanvas");
            CanvasScaler canvas_scaler = main_renderer_obj.GetComponent<CanvasScaler>();
            // The main canvas scales against the same resolution as the page textures.
            canvas_scaler.referenceResolution = new Vector2(width, height);

            // The "scenario_append/" root uses a fixed offset of -540; every other root uses half
            // the height. At a height of 1080 both give -540, and at 720 the default gives -360.
            float pos_y = NovelUtil.script_root_path == "scenario_append/" ? -540f : -height / 2f;
            rect_transform00.anchoredPosition = new Vector3(0.0f, pos_y, 0.0f);
            rect_transform01.anchoredPosition = new Vector3(0.0f, pos_y, 0.0f);

            GameObject auto_play_ui_obj = GameObject.Find("AutoPlayUI");
            // AutoPlayUI gets the same parser instance that the rest of this class looks up by
            // name each frame.
            auto_play_ui_obj.GetComponent<AutoPlayUI>().SetEventScriptParser( event_parser );
        }

        /// <summary>
        /// Pushes a copy of the serializer's current bytes onto the back-jump stack. The copy is
        /// cloned so later writes to binary_serializer cannot change the stored entry. An empty
        /// buffer pushes nothing. When the stack already holds MAX_BACKJUMP_STACK_NUM (30) entries,
        /// entry 0 is dropped first, so a 31st push still leaves 30. The reserved flag decides
        /// whether Enter_Init pops this entry after reloading it.
        /// </summary>
        internal void RequestBackSave( bool reserved )
        {
            TransitionManager.BinarySerializerStack stack = new TransitionManager.BinarySerializerStack();
            stack.reserved_flag = reserved;
            byte[] bytes = (byte[])binary_serializer.GetBytes().Clone();
            if(bytes.Length == 0)
            {
                return;
            }
            stack.SetBytes( bytes );
            if( SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count == MAX_BACKJUMP_STACK_NUM )
            {
                SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.RemoveAt( 0 );
            }
            SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Add( stack );
        }

        // Update is called once per frame
        void Update()
        {
            // Enter input is cleared at the start of every frame before the state update runs, so
            // a SetEnterInput(true) from input handling counts for that frame only.
            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            event_parser.SetEnterInput(false);
            state_machine_.Update();
        }

        /// <summary>
        /// The page manager lives on this same GameObject. Whichever page it reports as in front
        /// decides which render texture is returned.
        /// </summary>
        public RenderTexture GetForePageTexture()
        {
            NovelPageManager page_manager = GetComponent<NovelPageManager>();
            if (page_manager.Is00ForePage())
            {
                return page00texture;
            }
            else
            {
                return page01texture;
            }
        }

        /// <summary>
        /// Works in both directions on the serializer. When saving, it first fills the info from
        /// the current local time, the parser's Title and the message window text. It then reads or
        /// writes the three strings in the order datetime, title, message when VersionCode is 0 or
        /// higher. On load, the returned object holds what was read; when the version check fails
        /// it keeps its empty defaults.
        /// </summary>
        public static NovelSceneMain.SaveDataInfo SerializeInfo( BinarySerializer binary_serializer )
        {
            NovelSceneMain.SaveDataInfo save_data_info = new NovelSceneMain.SaveDataInfo();
            if( binary_serializer.IsLoad == false )
            {
                DateTime datetime = System.DateTime.Now;
                // Four-digit year, month and day, then 24-hour time, each separated by spaced
                // slashes or colons.
                save_data_info.datetime = datetime.ToString("yyyy / MM / dd    HH : mm : ss");
                EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
                save_data_info.title = event_parser.Title;
                save_data_info.disp_message = GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().get_text();
            }
            if( binary_serializer.VersionCode >= 0 )
            {
                binary_serializer.Serialize( ref save_data_info.datetime );
                binary_serializer.Serialize( ref save_data_info.title );
                binary_serializer.Serialize( ref save_data_info.disp_message );
            }
            return save_data_info;
        }

        /// <summary>
        /// Starts a fresh snapshot in binary_serializer in the order script name, tag, global
        /// fields, parser state; Start and Enter_Init read it back in the same order. It returns
        /// false without touching anything while a load is still open, because BeginSave would
        /// discard the unread parser state. The snapshot stays open until GetSaveDataBytes calls
        /// EndSave on it.
        /// </summary>
        public bool RequestSerialize(string tag_name)
        {
            if (binary_serializer.IsLoad)
            {
                return false;
            }
            binary_serializer.BeginSave(EventScriptSaveData.CURRENT_VERSION);
            // The script name written here is the running script's: StartEvent, and a jump to
            // another file, store it in the init data.
            playing_script_name = SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name;
            binary_serializer.Serialize(ref playing_script_name);
            binary_serializer.Serialize(ref tag_name);
            NovelUtil.SerializeGlobalField( binary_serializer );
            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            event_parser.Serialize(binary_serializer);
            return true;
        }


        /// <summary>
        /// Set by SaveExec before the coroutine starts and cleared when it finishes, whether the
        /// save succeeded or failed. The save/load branch of Enter_Pause waits on it before opening
        /// the save menu.
        /// </summary>
        private bool is_saving_ = false;
        public bool IsSaving
        {
            get { return is_saving_; }
        }

        /// <summary>
        /// page_index and slot_index are combined by SaveMenu.GetSaveDataIndex into the single
        /// index used for all three file names.
        /// </summary>
        public void SaveExec( int page_index, int slot_index )
        {
            is_saving_ = true;
            StartCoroutine( SaveCoroutine( page_index, slot_index ) );
        }

        /// <summary>
        /// Nearest-pixel downscale using one integer step for both axes, taken from the width
        /// alone. For a 1920-wide source and a target width of 320, step is 6, so 180 rows sample
        /// source rows 0 to 1074. Here py walks rows and px walks columns.
        /// </summary>
        Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
        {
            // Pixel reads use GetPixel, so the source texture must be readable on the CPU.
            // ReadPixels in SaveCoroutine produces such a texture.
            Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
            Color[] rpixels = new Color[targetWidth * targetHeight];
            int step = source.width / targetWidth;
            for (int py = 0; py < targetHeight; py++)
            {
                int row_start = py * targetWidth;
                for (int px = 0; px < targetWidth; px++)
                {
                    // Both axes use the same step, so when the source aspect ratio differs from
                    // the target's, the rows sampled do not span the full source height.
                    rpixels[row_start + px] = source.GetPixel(px * step, py * step);
                }
            }

            // Apply uploads the CPU-side pixels; without it the texture would stay unchanged on
            // the GPU.
            result.SetPixels(rpixels, 0);
            result.Apply();

            return result;
        }


        IEnumerator SaveCoroutine( int page_index, int slot_index )
        {
            // Waiting for end of frame lets the render texture hold the fully rendered current
            // frame before it is read.
            yield return new WaitForEndOfFrame();
            var event_parser = GameObject.Find( "EventScriptParser" ).GetComponent<EventScriptParser>();
            var render_texture = GetForePageTexture();

            // Height is derived from the width through NovelUtil.aspect_16_9, so the capture is a
            // width-based 16:9 region read from the texture's origin.
            Texture2D tex = new Texture2D( render_texture.width, (int)( render_texture.width / NovelUtil.aspect_16_9 ), TextureFormat.RGB24, false );
            // ReadPixels reads from the active render texture, so this assignment must come before
            // it.
            RenderTexture.active = render_texture;
            tex.ReadPixels( new Rect( 0, 0, render_texture.width, (int)( render_texture.width / NovelUtil.aspect_16_9 ) ), 0, 0 );
            tex.Apply();
            

            // The thumbnail is saved as a 320x180 PNG. The full-size capture and the thumbnail
            // are destroyed right after encoding.
            Texture2D thumb = ScaleTexture(tex, 320, 180);
            byte[] bytes = thumb.EncodeToPNG();
            Destroy(tex);
            Destroy(thumb);
            
            ///以前はコメント表示していたのだが、カンペ修正の都合で、クリア時に別のシーンでセーブをすることになったので、シーン跨ぎになる。MessageWindowはポーズ中だと更新が止まり、
            ///セーブ前にコメント表示を求めててもセーブ時にはコメントがリセットされているので期待通りの動きをしない。
            ///NovelSceneMainで入出力するようもできるが、NovelSceneMainにはもう多すぎるかなーという実感もあり、マージが面倒そうなファイルということで
            ///InfoセーブをNovelSceneMainで作ろうかと思ったけど、ここで作ることにした。
            ///
            BinarySerializer info_file = new BinarySerializer();
            // The info block is a separate serializer with version 0, so SerializeInfo's
            // VersionCode check passes and all three strings are written.
            info_file.BeginSave(0);
            SerializeInfo(info_file);
            byte[] infoBytes = null;
            info_file.EndSave(ref infoBytes);

            // One request carries three payloads under the same save index: the PNG thumbnail, the
            // main snapshot from GetSaveDataBytes, which ends the save RequestSerialize began, and
            // the info block. page_index is also passed through.
            var req_handle = SingletonMonoBehaviour<SaveRequestManager>.Instance.RequestGameSave(GetImageFileName(SaveMenu.GetSaveDataIndex(page_index, slot_index)), bytes, GetFileName(SaveMenu.GetSaveDataIndex(page_index, slot_index)), GetSaveDataBytes(), GetInfoFileName(SaveMenu.GetSaveDataIndex(page_index, slot_index)), infoBytes, page_index);
            // Page 6 is the page Enter_Loading later loads from and whose slot it erases on
            // corruption; pages 6 and 7 each set one extra flag on the request handle.
            if( page_index == 6 )
            {
                req_handle.is_quicksave = true;
            }
            else if( page_index == 7 )
            {
                req_handle.is_async_save = true;
            }

            // Polls once per frame until the request manager reports it finished.
            while( !req_handle.is_finished )
            {
                yield return null;
            }
            // LastSavedIndex and the system data are updated only on success, so a failed save
            // leaves the previous value recorded.
            if( !req_handle.is_failed )
            {
                SingletonMonoBehaviour<UserData>.Instance.LastSavedIndex = SaveMenu.GetSaveDataIndex( page_index, slot_index );
                SingletonMonoBehaviour<UserData>.Instance.SaveSystemData(); 
            }
            is_saving_ = false;
            yield return null;
        }

        /// <summary>
        /// Ends the save that RequestSerialize began on binary_serializer and returns its bytes.
        /// out_buff starts null and is filled by EndSave.
        /// </summary>
        public byte[] GetSaveDataBytes()
        {
            byte[] out_buff = null;
            binary_serializer.EndSave(ref out_buff);
            return out_buff;
        }

        /// <summary>
        /// Polls every frame until all three async loads finish, then starts the parser and
        /// restores state in the way matching Start's choice. A back-jump reload reads the rest of
        /// the stack entry. A file load reads the rest of the save and closes it, then clears the
        /// back-jump stack. A fresh start just clears the stack. It then requests RUNNING, shows
        /// the message layer and fades back in.
        /// </summary>
        IEnumerator Enter_Init()
        {
            while (true)
            {
                if (script_resource.isDone && macro_script_resource.isDone && macro_script_resource2.isDone)
                {
                    main_script = (TextAsset)script_resource.asset;
                    macro_script = (TextAsset)macro_script_resource.asset;
                    macro_script2 = (TextAsset)macro_script_resource2.asset;

                    // スクリプトのパース開始.
                    EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
                    // StartEvent runs before any Serialize call, so restored parser state is
                    // applied on top of the freshly started script.
                    event_parser.StartEvent(main_script, macro_script, macro_script2, init_jump_target);
                    if (SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.is_back_load)
                    {
                        if (SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ && SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count >= 2)
                        {
                            // Same entry Start read the header from. After restoring from it, the
                            // top entry is popped, so the entry just restored becomes the top.
                            TransitionManager.BinarySerializerStack stack = SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_[SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 2];
                            event_parser.Serialize(stack);
                            SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.RemoveAt(SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1);
                            // The restored entry, now on top, is also popped unless it was pushed
                            // as reserved. A reserved entry stays, and back_jump_saved_flag_ is
                            // set so the next back-jump restores from it again via the
                            // second-from-top rule. With A, B, C and B not reserved, only A is
                            // left and the flag is cleared.
                            if (!SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_[SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1].reserved_flag)
                            {
                                SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.RemoveAt(SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1);
                                SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = false;
                            }
                            else
                            {
                                SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = true;
                            }
                        }
                        else
                        {
                            TransitionManager.BinarySerializerStack stack = SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_[SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1];
                            event_parser.Serialize(stack);
                            // With only the top entry used, it is popped unless reserved. A
                            // reserved entry stays and sets the flag, so the next back-jump reads
                            // the entry below it if there is one.
                            if (!SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_[SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1].reserved_flag)
                            {
                                SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.RemoveAt(SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count - 1);
                                SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = false;
                            }
                            else
                            {
                                SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = true;
                            }
                        }
                    }
                    else if (binary_serializer.IsLoad)
                    {
                        // Loading a save file starts a new back-jump history, so entries from the
                        // previous session cannot be jumped back into.
                        SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Clear();
                        event_parser.Serialize(binary_serializer);
                        // Closing the load here clears IsLoad, which is what lets RequestSerialize
                        // take new snapshots.
                        binary_serializer.EndLoad();
                    }
                    else
                    {
                        SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Clear();
                    }

                    state_machine_.SetNextState(State.RUNNING);
                    // break leaves the polling loop. The lines after it run once, after INIT has
                    // asked for RUNNING.
                    break;
                }
                yield return null;
            }
            TweenDispControl msg_layer_tween = GameObject.Find("MessageLayerCanvas").GetComponent<TweenDispControl>();
            msg_layer_tween.disp();

            // Fades in from the black screen left by the scene transition.
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);

            yield return null;
        }

        /// <summary>
        /// All save, info and image files go under a fixed subfolder of the user's Personal folder.
        /// </summary>
        public static string GetSaveDirName()
        {
            return System.Environment.GetFolderPath( Environment.SpecialFolder.Personal ) + "/SavedGames/Fatamorgana4K";
        }

        /// <summary>
        /// Index 3 gives ".../save3"; the info and image helpers below give ".../saveInfo3" and
        /// ".../saveImage3" for the same slot.
        /// </summary>
        public static string GetFileName(int savedata_index)
        {
            return GetSaveDirName() + "/save" + savedata_index;
        }
        public static string GetInfoFileName(int savedata_index)
        {
            return GetSaveDirName() + "/saveInfo" + savedata_index;
        }
        public static string GetImageFileName(int savedata_index)
        {
            return GetSaveDirName() + "/saveImage" + savedata_index;
        }

        /// <summary>
        /// Static, so the value is shared by every instance and survives a scene reload. It is set
        /// when a quick save starts and cleared by QuickSaveComplete. While it is true,
        /// Update_Running ignores all input.
        /// </summary>
        public static bool is_quick_saving_or_loading = false;

        /// <summary>
        /// Quick load. Declining the prompt resumes play. Otherwise the screen fades to black, any
        /// save still in flight finishes, and page 6 is loaded. Missing data returns to play with a
        /// message. Corrupt data shows a message, erases slot 6 and falls through to the title
        /// scene. Valid data reloads the novel scene from the last quick-save slot.
        /// </summary>
        IEnumerator Enter_Loading()
        {
            OnEnterPause();
            // OnEnterPause has set Time.timeScale to 0, so every wait in this routine uses real
            // time or frame polling; scaled waits would never end.
            yield return CommonDialog.StartYesNoDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.MENU_QUICKLOAD_OK));
            if (!CommonDialog.GetIsYes()) {
                OnExitPause();
                UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
                playback_ui.TempActivate();
                state_machine_.SetNextState(State.RUNNING);
                yield return null;
                yield break;
            }

            yield return new WaitForSecondsRealtime(0.5f);

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }

            bool didLoadSave = false;

            // Wait for quicksave to finish
            while (SingletonMonoBehaviour<SaveRequestManager>.Instance.IsSaving)
            {
                yield return null;
            }

            ConsoleSaveManager.LoadLiveSavePageData(6, false);
            // Ends either when the page finished loading or when it was flagged corrupt, whichever
            // comes first.
            while (!ConsoleSaveManager.pageLoadComplete && !ConsoleSaveManager.loadCorrupt)
            {
                yield return null;
            }

            // Missing data is checked before corruption, so a page that is both missing and
            // corrupt takes this path and the slot is not erased.
            if (!ConsoleSaveManager.loadWasDataFound)
            {
                OnExitPause();
                UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
                playback_ui.TempActivate();
                // RUNNING is requested before the fade and dialog, so play resumes behind the
                // message once it closes.
                state_machine_.SetNextState(State.RUNNING);

                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
                {
                    yield return null;
                }

                yield return CommonDialog.StartConfirmDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.MENU_QUICKLOAD_NOT_FOUND), string.Empty);

                yield break;
            }
            else if (ConsoleSaveManager.loadCorrupt)
            {
                SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                yield return StartCoroutine(CommonDialog.StartConfirmDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.MENU_QUICKLOAD_CORRUPT), string.Empty));

                // The corrupt quick-save slot is erased. didLoadSave stays false, so after
                // deletion completes the routine goes to the title scene instead of resuming.
                ConsoleSaveManager.EraseSaveSlot(6);

                while (!ConsoleSaveManager.fileDeletionComplete)
                {
                    yield return null;
                }
            }
            else // No corrupt dialog, do load
            {
                didLoadSave = true;
            }



            SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
            SoundManager.Instance.StopSE(0.0f);
            SoundManager.Instance.PlaySE(Label.SE.金貨の音);
            if (didLoadSave) {
                // An empty script name, the page-6 slot index and a false back-load flag make the
                // next Start take its save-slot branch and read that file.
                SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene(string.Empty, SaveMenu.GetSaveDataIndex(6, SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex), string.Empty, false);
                while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging()) {
                    yield return null;
                }
            }
            else { 
                // Unused assets are released and system data is saved before the title scene
                // replaces this one.
                Resources.UnloadUnusedAssets();
                SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
                SceneManager.LoadScene( "TitleMenuScene" );
            }

            yield return null;
        }



        /// <summary>
        /// Stops all audio, fades to black, saves system data and loads the title scene. Unloading
        /// starts before the fade wait, so the two overlap.
        /// </summary>
        IEnumerator Enter_Title()
        {
            SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
            SoundManager.Instance.StopSE(0.0f);
            SoundManager.Instance.StopVoice();
            SoundManager.Instance.PlaySE(Label.SE.LOCKED_DOWN_02);
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            Resources.UnloadUnusedAssets();
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }
            SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
            SceneManager.LoadScene( "TitleMenuScene" );

            yield return null;
        }

        /// <summary>
        /// RUNNING has no enter work; all its behaviour is in Update_Running.
        /// </summary>
        IEnumerator Enter_Running()
        {
            yield return null;
        }

        /// <summary>
        /// Handles input once per frame in strict priority order, and each earlier branch returns
        /// before later ones run. First comes a pending quick save or load, then a hidden message
        /// layer, then disabled input, then playback-bar clicks, then a looping video, then the
        /// open playback bar. Last comes the button chain, where only the first matching button
        /// acts in a given frame.
        /// </summary>
        void Update_Running()
        {
            if (is_quick_saving_or_loading)
            {
                return;
            }

            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            TweenDispControl msg_layer_tween = GameObject.Find("MessageLayerCanvas").GetComponent<TweenDispControl>();
            // While the message layer is hidden, a cancel, submit or left click only re-shows it
            // and is not passed on as an advance.
            if (msg_layer_tween.is_disp() == false)
            {
                if (MyInput.GetButtonDown(MyInput.Label.Cancel)
                    || MyInput.GetButtonDown(MyInput.Label.Submit)
                    || Input.GetMouseButtonDown(0))
                {
                    msg_layer_tween.disp();
                    if( reserve_auto_for_meswin_hide )
                    {
                        SwitchAutoMode();
                    }
                }
                return;
            }


            // Either the scene flag or the parser can disable input. Only advance presses get
            // through, and the pause button stays hidden.
            if (disable_input || event_parser.IsInputDisabled)
            {
                if (MyInput.GetButtonDown(MyInput.Label.Submit)
                    || MyInput.GetButtonDown(MyInput.Label.Right)
                    || Input.GetMouseButtonDown(0))
                {
                    event_parser.SetEnterInput(true);
                }
                pause_button_.GetComponent<TweenDispControl>().hide();
                return;
            }

            UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
            // Also sets skip mode and Time.timeScale every frame, even when nothing was clicked. A
            // true result means a bar button was handled this frame, so the rest of the input is
            // skipped.
            if (ProcessPlayBackUIInput(playback_ui))
            {
                return;
            }
            // A non-empty PlayingLoopVideo name means a looping video is up. Only advance, auto
            // toggle and touch input are taken, the playback bar is closed, and force skip is
            // turned off.
            if (event_parser.PlayingLoopVideo != string.Empty)
            {
                if (MyInput.GetButtonDown(MyInput.Label.Submit)
                    || MyInput.GetButtonDown(MyInput.Label.Right)
                    || Input.GetMouseButtonDown(0))
                {
                    event_parser.SetEnterInput(true);
                }
                if (playback_ui.IsActive())
                {
                    playback_ui.Close();
                    playback_ui_open = false;
                }

                if (MyInput.GetButtonDown(MyInput.Label.L1))
                {
                    SwitchAutoMode();
                }


                ProcessTouchInput(event_parser);

                force_skip_flag = false;
                pause_button_.GetComponent<TweenDispControl>().hide();
                return;
            }

            if (playback_ui.IsActive())
            {
                // Right mouse button (1), Cancel or Down releases the pad-opened state; the bar
                // then closes only once the mouse is also away from the top edge.
                if (MyInput.GetButtonDown(MyInput.Label.Cancel)
                    || MyInput.GetButtonDown(MyInput.Label.Down)
                    || Input.GetMouseButtonDown(1))
                {
                    playback_ui_open = false;
                }
                if (playback_ui_open == false && MouseOverChecker.IsMouseNearTop() == false)
                {
                    playback_ui.Close();
                }
                return;
            }
            else
            {
                // The bar is not opened while the parser is showing a selection, so choices keep
                // the screen.
                if (event_parser.Selecting == false)
                {
                    if (MyInput.GetButtonDown(MyInput.Label.Up))
                    {
                        playback_ui_open = true;
                    }
                    if (playback_ui_open)
                    {
                        // Open is called with false when opened from Up and with true when opened
                        // by hovering near the top.
                        playback_ui.Open(false);
                        return;
                    }
                    else if (MouseOverChecker.IsMouseNearTop())
                    {
                        playback_ui.Open(true);
                        return;
                    }
                }
            }

            if (pause_button_)
            {
                // The pause button appears only while the mouse is near the right edge and no fade
                // is running.
                if (MouseOverChecker.IsMouseNearRight() && !SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
                {
                    pause_button_.GetComponent<TweenDispControl>().disp();
                }
                else
                {
                    pause_button_.GetComponent<TweenDispControl>().hide();
                }
            }


            if (MyInput.GetButtonDown(MyInput.Label.R1))
            {
                force_skip_flag = !force_skip_flag;
            }
            else if (MyInput.GetButtonDown(MyInput.Label.Start))
            {
                // The flag is raised before the coroutine starts so input is blocked at once;
                // QuickSaveComplete clears it again.
                is_quick_saving_or_loading = true;
                StartCoroutine(NovelUtil.RequestQuickSaveAsync());
            }
            else if (MyInput.GetButtonDown(MyInput.Label.Select))
            {
                // Quick load is offered only when a quick save has been recorded; a negative index
                // means none exists.
                if (SingletonMonoBehaviour<UserData>.Instance.LastQuickSavedIndex >= 0)
                {
                    state_machine_.SetNextState(State.LOADING);
                }
            }
            else if( MyInput.GetButtonDown(MyInput.Label.Square) && !event_parser.IsSkipMode && !force_skip_flag )
            {
                SoundManager.Instance.PlaySE(Label.SE.BELL);
                event_parser.PauseFlag = true;
                Time.timeScale = 0;
                state_machine_.SetNextState( State.PAUSE );
                pause_button_.GetComponent<TweenDispControl>().hide();
            }
            else if( MyInput.GetButtonDown(MyInput.Label.Triangle) && !event_parser.IsSkipMode && !force_skip_flag )
            {
                SoundManager.Instance.PlaySE(Label.SE.CLICK);
                event_parser.PauseFlag = true;
                Time.timeScale = 0;
                state_machine_.SetNextState(State.BACKLOG);
            }
            else if (MyInput.GetButtonDown(MyInput.Label.L1))
            {
                SwitchAutoMode();
            }
            else if( MyInput.GetButtonDown( MyInput.Label.Cancel ) )
            {
                // Cancel first clears an active force skip. Only when force skip is off does it
                // hide the message layer, turning auto mode off first and remembering to restore
                // it when the layer is shown again.
                if(force_skip_flag)
                {
                    force_skip_flag = !force_skip_flag;
                }
                else
                {
                    if( msg_layer_tween.is_disp() )
                    {
                        if( event_parser.IsAutoMode )
                        {
                            SwitchAutoMode();
                            reserve_auto_for_meswin_hide = true;
                        }
                        else
                        {
                            reserve_auto_for_meswin_hide = false;
                        }
                        msg_layer_tween.hide();
                    }
                }
            }
            else if (MyInput.GetButtonDown(MyInput.Label.Submit) || MyInput.GetButtonDown(MyInput.Label.Right))
            {
                event_parser.SetEnterInput(true);
            }
            else if (Input.GetMouseButtonDown(0))
            {
                // A left click advances when nothing is focused, or when neither the focused
                // object nor its parent is the pause button. This stops a click on the pause
                // button from also advancing text.
                var ps4_input = GameObject.Find("EventSystem").GetComponent<PS4InputModule>();
                var current_focus = ps4_input.CurrentFocusd();
                if ((!!current_focus && current_focus.name != "PauseButton" && !!current_focus.transform.parent && current_focus.transform.parent.name != "PauseButton") || current_focus == null)
                {
                    event_parser.SetEnterInput(true);
                }
            }
            else
            {
                ProcessTouchInput(event_parser);
            }
        }

        /// <summary>
        /// Counts touches that ended or were cancelled this frame. One such touch sends enter
        /// input. Two or more also flip force skip once: with two releases, the first sets
        /// enter_input and the second sees it already set. Three releases still toggle only once.
        /// </summary>
        void ProcessTouchInput( EventScriptParser event_parser )
        {
            bool enter_input = false;
            bool force_skip_input = false;
            for( int i = 0; i < Input.touchCount; i++ )
            {
                Touch touch = Input.GetTouch( i );
                if( touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended )
                {
                    if( enter_input )
                    {
                        force_skip_input = true;
                    }
                    enter_input = true;
                }
            }

            if( enter_input )
            {
                event_parser.SetEnterInput( true );
            }
            if( force_skip_input )
            {
                force_skip_flag = !force_skip_flag;
            }
        }

        /// <summary>
        /// Toggles the parser's auto mode and mirrors the new value into the playback bar so its
        /// indicator stays in sync.
        /// </summary>
        void SwitchAutoMode()
        {
            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            SoundManager.Instance.PlaySE(Label.SE.CLICK);
            event_parser.IsAutoMode = !event_parser.IsAutoMode;
            UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
            playback_ui.SetAutoMode( event_parser.IsAutoMode );
        }

        bool ProcessPlayBackUIInput(UI_Playback playback_ui)
        {
            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            // Skip mode needs three things: the fast button held or force skip on, the parser
            // reporting CanSkip, and the current tag already read or the skip-regardless flag set.
            // Otherwise time runs at the parser's own time_scale.
            if (playback_ui.IsFastButtonPressing() || force_skip_flag)
            {
                if (event_parser.CanSkip)
                {
                    if (SingletonMonoBehaviour<UserData>.Instance.IsAlreadyRead(event_parser.CurrentTag) || SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.SKIP_DISPITE_READ_OR_NOT))
                    {
                        event_parser.IsSkipMode = true;
                        // Skip speed is at least 10x. A parser time_scale of 1 gives 10, and a
                        // time_scale of 12 keeps 12.
                        Time.timeScale = Mathf.Max(event_parser.time_scale, 10);
                    }
                    else
                    {
                        event_parser.IsSkipMode = false;
                        Time.timeScale = event_parser.time_scale;
                    }
                }
                else
                {
                    event_parser.IsSkipMode = false;
                    Time.timeScale = event_parser.time_scale;
                }
            }
            else
            {
                event_parser.IsSkipMode = false;
                Time.timeScale = event_parser.time_scale;
            }

            GameObject clickedObj = playback_ui.GetClickedObject();
            // No clicked object means nothing was pressed on the bar, so Update_Running continues
            // with its other input.
            if (!clickedObj)
            {
                return false;
            }
            switch (clickedObj.name)
            {
                case "ButtonBackSkip":
                    // Back skip needs at least one back-jump entry, because the reload in Start
                    // reads from the top of the stack.
                    if (SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count > 0)
                    {
                        state_machine_.SetNextState( State.BACKSKIP );
                    }
                    break;
                case "ButtonAutoPlay":
                    SwitchAutoMode();
                    break;
                // The fast button acts only while held, through IsFastButtonPressing above, so a
                // click on it does nothing more here.
                case "ButtonFast":
                    break;
                case "ButtonSkip":
                    state_machine_.SetNextState(State.SKIP);
                    break;
                case "ButtonQuickSave":
                    // The bar is deactivated and its click cleared before the save starts.
                    // QuickSaveComplete reactivates it if it is still displayed.
                    playback_ui.TempDeactivate();
                    playback_ui.ClearClicked();
                    is_quick_saving_or_loading = true;
                    StartCoroutine(NovelUtil.RequestQuickSaveAsync());
                    break;
                case "ButtonQuickLoad":
                    playback_ui.TempDeactivate();
                    state_machine_.SetNextState(State.LOADING);
                    break;
                case "ButtonVoice":
                    event_parser.ReplayLastVoice();
                    break;
            }
            // Any clicked object returns true, including the fast button and names not listed, so
            // the rest of Update_Running is skipped that frame.
            return true;
        }

        /// <summary>
        /// Shows the pause menu and waits in a loop for a choice. Save, load, options and voice
        /// save each fade to black, run a prefab menu until it finishes, destroy it, fade back and
        /// reactivate the pause menu. Backlog runs inline. Title requests the TITLE state. Close, P
        /// or cancel return to RUNNING. OnExitPause runs only after the loop breaks.
        /// </summary>
        IEnumerator Enter_Pause()
        {
            OnEnterPause();

            SubMenuBase pause_menu = GameObject.Find( "PauseMenu" ).GetComponent<SubMenuBase>();
            Animator  animator = pause_menu.GetComponent<Animator>();
            animator.Play("DispIn", 0);

            SingletonMonoBehaviour<UserData>.Instance.GetNovelFlag("sf.scenarioFD", true);
            bool is_open_reincarnation = false;

            if( is_open_reincarnation )
            {
                pause_menu.disp( 7 );
                pause_menu.settext( 0, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_SAVE ) );
                pause_menu.settext( 1, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_LOAD ) );
                pause_menu.settext( 2, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_CONFIG ) );
                pause_menu.settext( 4, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_BACKLOG ) );
                pause_menu.settext( 5, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_TITLE ) );
                pause_menu.settext( 6, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_CLOSE ) );
            }
            else
            {
                // The six-entry layout puts backlog at 3, title at 4 and close at 5; the index
                // remap below must match it.
                pause_menu.disp( 6 );
                pause_menu.settext( 0, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_SAVE ) );
                pause_menu.settext( 1, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_LOAD ) );
                pause_menu.settext( 2, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_CONFIG ) );
                pause_menu.settext( 3, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_BACKLOG) );
                pause_menu.settext( 4, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_TITLE  ) );
                pause_menu.settext( 5, SystemMessageDataManager.GetMessage( Label.SystemMessage.MENU_CLOSE  ) );
            }

            // Real-time wait because OnEnterPause set Time.timeScale to 0. Input is not polled
            // during this half second.
            yield return new WaitForSecondsRealtime(0.5f);

            while (true)
            {
                bool canceled = false;
                if (Input.GetKeyDown(KeyCode.P) || pause_menu.IsCanceled())
                {
                    canceled = true;
                }
                else if (pause_menu.IsDecided())
                {
                    int voice_save_index = 3;
                    int backlog_index = 4;
                    int title_index = 5;
                    int close_index = 6;
                    // These indices must follow the entry order passed to settext above, or a
                    // choice would run the wrong action.
                    if (is_open_reincarnation == false)
                    {
                        voice_save_index = -1;
                        backlog_index = 3;
                        title_index = 4;
                        close_index = 5;
                    }

                    // Save and load share one path; only SetLoadMode differs, and it is chosen by
                    // the same LastSelected value.
                    if (pause_menu.LastSelected == 0 || pause_menu.LastSelected == 1)
                    {   // セーブメニューを開く.
                        SoundManager.Instance.StopVoice();
                        pause_menu.Deactivate( false );

                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
                        // Besides the fade, this waits for an in-flight SaveExec, so the save menu
                        // never opens while a write is still running.
                        while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging() || is_saving_ )
                        {
                            yield return null;
                        }

                        GameObject menu_prefab = Resources.Load<GameObject>("SaveMenu");
                        GameObject menu_obj = Instantiate(menu_prefab);
                        SaveMenu save_menu = menu_obj.GetComponentInChildren<SaveMenu>();
                        if (pause_menu.LastSelected == 1)
                        {
                            save_menu.SetLoadMode();
                        }
                        while (!save_menu.IsFinished)
                        {
                            yield return null;
                        }
                        Destroy(menu_obj);

                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                        pause_menu.Activate( false );
                        // Input state is cleared so the press that closed the submenu is not read
                        // as a new pause-menu choice.
                        pause_menu.ClearInputState();
                    }
                    else if (pause_menu.LastSelected == 2)
                    { // オプションメニューを開く.
                        SoundManager.Instance.StopVoice();
                        pause_menu.Deactivate( false );

                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
                        while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
                        {
                            yield return null;
                        }
                        GameObject option_menu_prefab = Resources.Load<GameObject>("OptionMenuRoot");
                        GameObject option_menu_obj = Instantiate(option_menu_prefab);
                        OptionMenuRoot option_menu = option_menu_obj.GetComponentInChildren<OptionMenuRoot>();
                        option_menu.SetAdditiveModeFlag();
                        while (!option_menu.IsFinished)
                        {
                            yield return null;
                        }
                        Destroy(option_menu_obj);

                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                        pause_menu.Activate( false );
                        pause_menu.ClearInputState();
                    }
                    else if (pause_menu.LastSelected == voice_save_index)
                    { // ボイスセーブメニューを開く.
                        pause_menu.Deactivate( false );

                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
                        while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
                        {
                            yield return null;
                        }
                        GameObject menu_prefab = Resources.Load<GameObject>("VoiceSaveMenu");
                        GameObject menu_obj = Instantiate(menu_prefab);
                        VoiceSave voice_save_menu = menu_obj.GetComponentInChildren<VoiceSave>();
                        voice_save_menu.disp();
                        while (!voice_save_menu.IsFinished)
                        {
                            yield return null;
                        }
                        // A second fade to black runs before the voice save menu is destroyed, so
                        // its removal happens behind a black screen.
                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
                        while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
                        {
                            yield return null;
                        }

                        Destroy(menu_obj);

                        SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
                        pause_menu.Activate( false );
                        pause_menu.ClearInputState();
                    }
                    else if (pause_menu.LastSelected == backlog_index)
                    {   // バックログを開く.
                        // The backlog opened from the pause menu only closes on B or cancel.
                        Time.timeScale = 0;
                        pause_menu.Deactivate( false );
                        yield return new WaitForSecondsRealtime(0.2f);

                        BackLog backlog_menu = GameObject.Find("BackLog").GetComponent<BackLog>();
                        backlog_menu.disp();
                        TweenDispControl msg_layer_tween = GameObject.Find("MessageLayerCanvas").GetComponent<TweenDispControl>();
                        bool disp_mess_layer = false;
                        if (msg_layer_tween.is_disp())
                        {
                            disp_mess_layer = true;
                            msg_layer_tween.hide();
                        }

                        yield return new WaitForSecondsRealtime(0.5f);

                        while (true)
                        {
                            bool log_canceled = false;
                            // Closing needs B or Cancel while the backlog reports itself
                            // controllable; presses made while it is not controllable are ignored.
                            if ((Input.GetKeyDown(KeyCode.B) || MyInput.GetButtonDown(MyInput.Label.Cancel)) && backlog_menu.is_controllable())
                            {
                                log_canceled = true;
                            }
                            if (log_canceled)
                            {
                                SoundManager.Instance.PlaySE(Label.SE.CLICK);
                                backlog_menu.hide();
                                break;
                            }
                            yield return null;
                        }
                        // The message layer is shown again only if it was visible before the
                        // backlog opened.
                        if (disp_mess_layer)
                        {
                            msg_layer_tween.disp();
                        }
                        // The pause menu comes back only after the backlog's hide tween has
                        // finished.
                        while (backlog_menu.GetComponent<TweenDispControl>().is_moving())
                        {
                            yield return null;
                        }
                        pause_menu.Activate( false );
                        pause_menu.ClearInputState();
                    }
                    else if (pause_menu.LastSelected == title_index)
                    {   // Open Title.
                        state_machine_.SetNextState(State.TITLE);
                    }
                    else if (pause_menu.LastSelected == close_index)
                    {   // メニューを閉じる.
                        canceled = true;
                    }
                }

                // The state change, the exit animation and the hide are issued together, and the
                // loop breaks so OnExitPause runs after it.
                if (canceled)
                {
                    state_machine_.SetNextState(State.RUNNING);
                    animator.Play("DispOut", 0);
                    pause_menu.hide();
                    break;
                }

                yield return null;
            }
            OnExitPause();

            // Half a real second passes after unpausing before the routine ends.
            yield return new WaitForSecondsRealtime(0.5f);

            yield return null;
        }

        /// <summary>
        /// Chapter skip behind a black screen: fades out, hides the playback bar, asks the parser
        /// to skip unless a selection is showing, waits for chapter_skip_flag_ to clear, then fades
        /// back in and returns to RUNNING.
        /// </summary>
        IEnumerator Enter_Skip()
        {
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
            playback_ui.TempDeactivate();

            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }
            playback_ui.Close();

            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            // While a selection is showing, no skip is requested, and the routine just fades back.
            if (event_parser.Selecting == false)
            {
                event_parser.RequestChapterSkip();
                while (event_parser.chapter_skip_flag_)
                {
                    yield return null;
                }
            }

            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }
            playback_ui.TempActivate();
            state_machine_.SetNextState(State.RUNNING);

            yield return null;
        }

        /// <summary>
        /// Fades to black, then reloads the novel scene with index -1 and the back-load flag. The
        /// new Start fails the slot check and takes its back-jump branch, reading from
        /// back_target_stack_.
        /// </summary>
        IEnumerator Enter_BackSkip()
        {
            UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
            playback_ui.TempDeactivate();
            SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
            while (SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
            {
                yield return null;
            }
            SoundManager.Instance.StopSE(0.0f);
            playback_ui.TempActivate();
            SingletonMonoBehaviour<TransitionManager>.Instance.RequestNovelScene( string.Empty, -1, string.Empty, true);

            yield return null;
        }

        /// <summary>
        /// Opens the backlog from RUNNING. It pauses, hides the message layer if visible, waits for
        /// a close while the backlog is controllable, restores the layer, waits for the hide tween,
        /// then unpauses and returns to RUNNING.
        /// </summary>
        IEnumerator Enter_Backlog()
        {
            OnEnterPause();

            BackLog backlog_menu = GameObject.Find("BackLog").GetComponent<BackLog>();
            TweenDispControl msg_layer_tween = GameObject.Find("MessageLayerCanvas").GetComponent<TweenDispControl>();
            bool disp_mess_layer = false;
            if (msg_layer_tween.is_disp())
            {
                disp_mess_layer = true;
                msg_layer_tween.hide();
            }
            // Real-time waits are needed here because OnEnterPause set Time.timeScale to 0.
            yield return new WaitForSecondsRealtime(0.2f);
            backlog_menu.disp();

            yield return new WaitForSecondsRealtime(0.5f);

            while (true)
            {
                bool canceled = false;
                if (Input.GetKeyDown(KeyCode.B) || MyInput.GetButtonDown(MyInput.Label.Cancel))
                {
                    if (backlog_menu.is_controllable())
                    {
                        canceled = true;
                    }
                }
                if (canceled)
                {
                    SoundManager.Instance.PlaySE(Label.SE.CLICK);
                    backlog_menu.hide();
                    break;
                }
                yield return null;
            }
            if (disp_mess_layer)
            {
                msg_layer_tween.disp();
            }
            yield return null;

            yield return new WaitForSecondsRealtime(0.5f);
            // The backlog's hide tween must finish before play resumes.
            while (backlog_menu.GetComponent<TweenDispControl>().is_moving())
            {
                yield return null;
            }
            OnExitPause();
            state_machine_.SetNextState(State.RUNNING);

            yield return null;
        }

        /// <summary>
        /// Written by OnEnterPause and read by OnExitPause, so the two must be called as a pair.
        /// Only a selection menu that was active on entry is reactivated on exit.
        /// </summary>
        private bool is_selection_active = false;

        /// <summary>
        /// Freezes the scene: pauses the video, deactivates an active selection menu, hides the
        /// pause button, stops time and sets the parser's PauseFlag.
        /// </summary>
        private void OnEnterPause()
        {
            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            VideoPlayerControl video_player_control = GameObject.Find("Video Player").GetComponent<VideoPlayerControl>();
            video_player_control.PauseMovie();
            GameObject select_menu = GameObject.Find("SelectionMenu");
            SubMenuBase select_menu_script = select_menu.GetComponent<SubMenuBase>();
            is_selection_active = select_menu_script.IsActive();
            if( is_selection_active )
            {
                select_menu_script.Deactivate( false );
            }
            pause_button_.GetComponent<TweenDispControl>().hide();
            Time.timeScale = 0;
            event_parser.PauseFlag = true;
        }

        /// <summary>
        /// Reverses OnEnterPause. It sets Time.timeScale to 1 rather than restoring the value it
        /// had before the pause, and reactivates the selection menu only if it was active then.
        /// </summary>
        private void OnExitPause()
        {
            EventScriptParser event_parser = GameObject.Find("EventScriptParser").GetComponent<EventScriptParser>();
            VideoPlayerControl video_player_control = GameObject.Find("Video Player").GetComponent<VideoPlayerControl>();
            video_player_control.ResumeMovie();
            GameObject select_menu = GameObject.Find("SelectionMenu");
            SubMenuBase select_menu_script = select_menu.GetComponent<SubMenuBase>();
            if( is_selection_active )
            {
                select_menu_script.Activate(false);
            }
            Time.timeScale = 1;
            event_parser.PauseFlag = false;
        }

        /// <summary>
        /// Called when a quick save finishes. The flag is cleared first so Update_Running accepts
        /// input again even if the save failed; only success shows the message and sound.
        /// </summary>
        public void QuickSaveComplete(bool quickSaveSuccess)
        {
            is_quick_saving_or_loading = false;

            if (quickSaveSuccess)
            {
                CommonDialog.DispMessageDialog(SystemMessageDataManager.GetMessage(Label.SystemMessage.MENU_QUICKSAVE_COMP), 0.75f);
                SoundManager.Instance.PlaySE(Label.SE.施錠);
            }

            UI_Playback playback_ui = FindObjectOfType<UI_Playback>();
            // The bar was deactivated when the quick save started, so it is reactivated here if it
            // is still displayed.
            if (playback_ui != null && playback_ui.GetComponent<TweenDispControl>().is_disp())
            {
                playback_ui.Activate(false);
            }
        }
    }
}
