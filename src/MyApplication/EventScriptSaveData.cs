namespace MyApplication
{
    /// <summary>
    /// Save data stored through BinarySerializer; CURRENT_VERSION is the version number written
    /// when saving.
    /// </summary>
    public class EventScriptSaveData : BinarySerializer 
    {
        public static int GAMEDATA_VER_DEV_00 = 0;
        public static int GAMEDATA_VER_DEV_01 = 1;
        public static int GAMEDATA_VER_DEV_02 = 2;//ヒストリーの状態、ポーズ前のシステムスクリプトの状態の追加
		public static int GAMEDATA_VER_DEV_03 = 3;
		public static int GAMEDATA_VER_DEV_04 = 4;
		public static int GAMEDATA_VER_DEV_05 = 5;//色々圧縮して手直し
		public static int CURRENT_VERSION = GAMEDATA_VER_DEV_05;


        public EventScriptSaveData ()
        {
            
        }

		/// <summary>
		/// Slot files sit directly under the data path, e.g. slot 3 becomes
		/// "&lt;dataPath&gt;/save3".
		/// </summary>
		string GetFileName(int savedata_index){
			return UnityEngine.Application.dataPath
        		+ "/save" + savedata_index;
		}
        /// <summary>
        /// セーブデータを読み込み開始
        /// </summary>
        /// <param name="savedata_index">セーブデータのファイルインデックス番号</param>
        public void BeginLoad(int savedata_index)
        {
            BeginLoad( GetFileName(savedata_index) );
        }
        /// <summary>
        /// セーブデータを書き込み開始
        /// </summary>
        /// <param name="savedata_index">セーブデータのファイルインデックス番号</param>
        public void BeginSave(int savedata_index)
        {
            // Passes the version number to the base serializer, not a file name, so
            // savedata_index is not used when saving.
            base.BeginSave( CURRENT_VERSION );
        }
    }
}
