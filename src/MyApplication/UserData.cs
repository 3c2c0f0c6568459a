using System.Collections.Generic;
using UnityEngine;

namespace MyApplication
{
    public class UserData : SingletonMonoBehaviour<UserData>
    {
        //フラグ ここから
        public static int MAX_TEXT_PUT_DELAY = 60;
        public static int MAX_PAGE_DELAY = 5000;
        public static int MIN_PAGE_DELAY = 500;
        public static int PAGE_DELAY_OPT_MAX = MAX_PAGE_DELAY - MIN_PAGE_DELAY;

        public enum Flags
        {
            LANG_EN = 0,
            LANG_JP,

            LANG_DUMMY_00,
            LANG_DUMMY_01,
            LANG_DUMMY_02,
            LANG_DUMMY_03,
            LANG_DUMMY_04,
            LANG_DUMMY_05,
            LANG_DUMMY_06,
            
            TEXT_SKIP_CLICKWAIT,
            TEXT_SKIP_CLICKWAIT_ALREADY_READ,

            SKIP_DISPITE_READ_OR_NOT,
            END_SKIP_ON_SELECTION,
            ENABLE_AUTO_SAVE_SELECT,//TRUE選択肢でのオートセーブのON/OFF
            ENABLE_AUTO_SAVE_TITLE,//TRUEタイトル画面へ戻ったときのオートセーブのON/OFF

            MUTE_GISELLE,
            MUTE_MICHEL,
            MUTE_NELLIE,
            MUTE_MELL,
            MUTE_JACOPO,
            MUTE_MORGANA,
            MUTE_YUKIMASA,
            MUTE_PAULINE,
            MUTE_MARIA,
            MUTE_OTHER,

            DISABLE_DUCKING,
            SWAP_DECIDE_BUTTON_FOR_EN,

            DISABLE_VIBRATION,

            NUM,
        };
        private List<bool> flags_ = new List<bool>((int)Flags.NUM);

        private HashSet<int> read_messages = new HashSet<int>();//読んだテキスト
        //フラグ ここまで

        private int text_put_delay_ = MAX_TEXT_PUT_DELAY / 2;//MAX_TEXT_PUT_DELAY以下 /注意:小さいほど遅い
        private int window_opacity = 80;//０〜100/不透明度
        private int text_page_delay_ = PAGE_DELAY_OPT_MAX / 2; //自動送り用 最低遅延をMIN_PAGE_DELAYとする
        private float bgm_volume_ = 1.0f;
        private float se_volume_ = 1.0f;
        private int last_auto_saved_index_ = -1;
        private int last_quick_saved_index_ = -1;
        private int last_saved_index_ = -1;

        public Material switch_movie_mul_mat;
        public Material switch_movie_mat;

        //アクセサ　ここから
        public int TextPutDelay
        {
            get { return text_put_delay_; }
            set { text_put_delay_ = value; }

        }

        public int WindowOpacity
        {
            get { return window_opacity; }
            set { window_opacity = value; }
        }

        public int TextPageDelay
        {
            get { return text_page_delay_; }
            set { text_page_delay_ = value; }
        }

        public float BgmVolume
        {
            get { return bgm_volume_; }
            set { bgm_volume_ = value; }
        }

        public float SeVolume
        {
            get { return se_volume_; }
            set { se_volume_ = value; }
        }

        public int LastAutoSavedIndex
        {
            get { return last_auto_saved_index_; }
            set { last_auto_saved_index_ = value; }
        }

        public int LastQuickSavedIndex
        {
            get { return last_quick_saved_index_; }
            set { last_quick_saved_index_ = value; }
        }

        public int LastSavedIndex
        {
            get { return last_saved_index_; }
            set { last_saved_index_ = value; }
        }
        public const int MAX_VOICE_SLOT_NUM = 100;
#if UNITY_SWITCH && !UNITY_EDITOR
        private string SystemDataFileName
        {
            get
            {
                return "savedata:/" + NovelSceneMain.GetSaveDirName() + "/sys_save";
            }
        }
#else
        private string SystemDataFileName
        {
            get
            {
                return NovelSceneMain.GetSaveDirName() + "/sys_save";
            }
        }
#endif

        public int LanguageIndex
        {
            get
            {
                if( GetFlag( Flags.LANG_EN ) )
                {
                    return LANG_INDEX_EN;
                }
                else if( GetFlag( Flags.LANG_JP ) )
                {
                    return LANG_INDEX_JP;
                }
                return LANG_INDEX_JP;
            }
        }
        public const int LANG_INDEX_JP = 0;
        public const int LANG_INDEX_EN = 1;
        public const int MAX_LANG_INDEX = 1;

        protected override void Awake()
        {
            for (int i = 0; i < (int)Flags.NUM; ++i)
            {
                flags_.Add(false);
            }
            
            base.Awake();

        }

        // Use this for initialization
        void Start()
        {
            Physics.autoSimulation = false;
            Physics2D.autoSimulation = false;

            for ( int i = 0 ; i < voice_info_list.Length ; ++i )
            {
                voice_info_list[i] = new VoiceInfo();
            }

            SetToDefaultConfig();

            BinarySerializer se = new BinarySerializer();
            if (se.BeginLoad( SystemDataFileName ))
            {
                Serialize(se);
                se.EndLoad();
            }


            OnAfterLoad();
        }

        public void SetToDefaultConfig()
        {
            for (int i = 0; i < (int)Flags.NUM; ++i)
            {
                flags_[i] = false;
            }
            flags_[(int)Flags.LANG_JP] = true;

            flags_[(int)Flags.LANG_EN] = false;
            flags_[(int)Flags.SWAP_DECIDE_BUTTON_FOR_EN] = false;

            TextPutDelay = MAX_TEXT_PUT_DELAY / 2;
            WindowOpacity = 80;
            TextPageDelay = PAGE_DELAY_OPT_MAX / 2;
            BgmVolume = 1.0f;
            SeVolume = 1.0f;
        }

        public void LoadSystemData(ref byte [] systemDataBytes)
        {
            BinarySerializer se = new BinarySerializer();
            if( se.BeginLoad( ref systemDataBytes ) )
            {
                Serialize(se);
                se.EndLoad();
            }

            OnAfterLoad();
        }

        void OnAfterLoad()
        {
        }

        //シリアライズ　最後に保存したバージョンの番号を入れておく

        static int USER_DATA_VERSION_DEV_00 = 0;
        static int USER_DATA_VERSION_DEV_01 = 1;
        static int USER_DATA_VERSION_DEV_02 = 2;

        static int USER_DATA_VERSION_FOR_EN = 2;
        static int USER_DATA_VERSION_JP = 4;

        static int USER_DATA_CURRENT_VERSION = USER_DATA_VERSION_JP;

        public SaveRequestManager.RequestHandle SaveSystemData()
        {
            BinarySerializer se = new BinarySerializer();

            se.BeginSave(USER_DATA_CURRENT_VERSION);
            Serialize(se);
            byte[] systemDataBytes = null;
            se.EndSave(ref systemDataBytes);

            Debug.Log( "attempting to save " + systemDataBytes.Length + " bytes..." );
            SaveRequestManager.RequestHandle handle = SaveRequestManager.Instance.RequestSystemSave(systemDataBytes);

            return handle;
        }

        void Update()
        {
        }

        public bool GetFlag( Flags flag )
        {
            return flags_[(int)flag];
        }

        public void SetFlag( Flags flag, bool value )
        {
            flags_[(int)flag] = value;
        }

        public void AddReadTextTag( string tag )
        {
            read_messages.Add( TagId( tag ) );
        }

        static int TagId( string tag ) { int h = 0; foreach( char c in tag ) h = h * 31 + c; return h; }

        public bool IsAlreadyRead( string tag )
        {
            int id = TagId( tag );
            return read_messages.Contains( id );
        }

        void Serialize(BinarySerializer se)
        {
            int flag_num = (int)Flags.NUM;
            if (USER_DATA_VERSION_DEV_01 <= se.VersionCode)
            { 
                se.Serialize(ref flag_num);
            }
            else
            {
                flag_num = 15;
            }

            for (int i = 0; i < flag_num; ++i)
            { 
                bool flag = flags_[i];
            
                se.Serialize(ref flag);

                flags_[i] = flag;
            }

            flags_[(int)Flags.LANG_EN] = false;
            flags_[(int)Flags.LANG_JP] = true;

            se.Serialize(ref text_put_delay_);
            se.Serialize(ref window_opacity);
            se.Serialize(ref text_page_delay_);
            
            se.Serialize(ref bgm_volume_);
            se.Serialize(ref se_volume_);

            se.Serialize(ref last_auto_saved_index_);
            se.Serialize(ref last_quick_saved_index_);
            se.Serialize(ref last_saved_index_);

            if( USER_DATA_VERSION_DEV_01 <= se.VersionCode )
            {
                //NovelFlagリスト
                int n = novel_flag_list.Count;
                se.Serialize(ref n);
                if (se.IsLoad)
                {
                    novel_flag_list.Clear();
                    for (int i = 0; i < n; ++i)
                    {
                        string key = string.Empty;
                        int value = 0;
                        se.Serialize(ref key);
                        se.Serialize(ref value);

                        novel_flag_list.Add( key, value );
                    }
                }
                else
                {
                    foreach ( KeyValuePair<string, int> kvp in novel_flag_list )
                    {
                        string key =  kvp.Key;
                        int value = kvp.Value;
                        se.Serialize(ref key);
                        se.Serialize(ref value);
                    }
                }

                if( USER_DATA_VERSION_FOR_EN <= se.VersionCode )
                {
                    se.Serialize( ref read_messages );
                }
                else
                {
                    int read_num = read_messages.Count;
                    se.Serialize( ref read_num );
                    if( se.IsLoad )
                    {
                        read_messages.Clear();
                        int id = 0;
                        for( int i = 0 ; i < read_num ; ++i )
                        {
                            se.Serialize( ref id );
                            read_messages.Add( id );
                        }
                    }
                    else
                    {
                        foreach( int id in read_messages )
                        {
                            int tmp_id = id;
                            se.Serialize( ref tmp_id );
                        }
                    }
                }
            }

            if( USER_DATA_VERSION_DEV_02 <= se.VersionCode )
            {
                SoundManager.Instance.master_volume.Serialize( se );
            }

            if( USER_DATA_VERSION_JP <= se.VersionCode )
            {
                //ボイスセーブ
                for( int i = 0 ; i < voice_info_list.Length ; ++i )
                {
                    int voice_id = (int)voice_info_list[i].voice_id;
                    se.Serialize( ref voice_id );
                    voice_info_list[i].voice_id = (MyApplication.Label.VOICE)voice_id;
                    se.Serialize( ref voice_info_list[i].message );
                    se.Serialize( ref voice_info_list[i].speaker );
                }
            }

        }

        #region 小説フラグ

        /// <summary>
        /// 小説用フラグをセット
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        internal void SetNovelFlag(string key, int value)
        {
            if (novel_flag_list.ContainsKey(key) == true)
            {
                novel_flag_list[key] = value;
            }
            else
            {
                novel_flag_list.Add(key, value);
            }
        }

        /// <summary>
        /// 小説用フラグを取得
        /// </summary>
        /// <param name="key"></param>
        /// <param name="use_quiz"></param>
        /// <returns></returns>
        internal bool GetNovelFlag(string key, bool use_quiz=true)
        {
            if (novel_flag_list.ContainsKey(key) == true)
            { 
                return (novel_flag_list[key] != 0)?true:false;
            }
            return false;
        }

        /// <summary>
        /// 取得したフラグをリストとして受け取る
        /// </summary>
        /// <param name="list"></param>
        internal void CopyNovelFlag(ref Dictionary<string, int> list)
        {
            foreach (KeyValuePair<string, int> d in novel_flag_list)
            {
                if (list.ContainsKey(d.Key) == false)
                {
                    list.Add(d.Key, d.Value);
                }
            }
        }

    
        #endregion 小説フラグ

        //小説用フラグ
        Dictionary<string, int> novel_flag_list = new Dictionary<string, int>();

        public VoiceInfo[] voice_info_list = new VoiceInfo[MAX_VOICE_SLOT_NUM];
        public class VoiceInfo
        {
            public MyApplication.Label.VOICE voice_id = MyApplication.Label.VOICE.INVALID;
            public string message =  string.Empty;
            public string speaker =  string.Empty;
        }
    }
}
