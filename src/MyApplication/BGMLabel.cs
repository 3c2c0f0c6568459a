/*
 * Maps each Label.BGM value to a fixed string in both directions through one static dictionary.
 * The dictionary is filled once, when the class is first used, and nothing here changes it
 * afterwards. GetFileName goes from label to string with a hashed lookup. GetLabel goes back from
 * string to label by scanning the entries and falls back to Label.BGM.INVALID. INVALID has no
 * entry of its own, so the two calls are not symmetric: a label that came from GetLabel must be
 * checked for INVALID before it is passed to GetFileName.
 */
using System.Collections.Generic;

namespace MyApplication
{ 
	/*
	*
	* Label.Bgm.INVALID が返ってくる場合は
	* Label.Bgm の値と filenameArray の Key が存在しないもの
	*
	*/

	public static class BGMLabel
	{
	    /// <summary>
	    /// Keys must be distinct, because the collection initializer calls Add for each pair. A
	    /// repeated key would throw ArgumentException during type initialization, and every later
	    /// use of BGMLabel would then fail with TypeInitializationException. Every value in this
	    /// table is also distinct, so each string maps back to exactly one key. Strings do not
	    /// follow the enum names mechanically: Label.BGM.雨_めろ_ maps to "雨（めろ）" with full-width
	    /// parentheses, and Label.BGM.M1 maps to lowercase "m1". A string must therefore be copied
	    /// from this table, not built from a label.
	    /// </summary>
	    private static readonly Dictionary<Label.BGM, string> filenameArray = new Dictionary<Label.BGM, string>()
	    {
	    	{Label.BGM._09_THEYARECRYING__CHEAPBUTITGLOWSMIX_     , "09-TheyAreCrying (CheapButItGlowsMix)"},
	    	{Label.BGM._1_14_AWAI_AME                             , "1-14 awai ame"},
	    	{Label.BGM._15_MICHELBOLLINGERINTRO                   , "15-MichelBollingerintro"},
	    	{Label.BGM._18_HECALLEDHEX_WITHYOUTHCHOIR_            , "18-HeCalledHex(withyouthchoir)"},
	    	{Label.BGM._186_MOZART_REQUIEM_LACRIMOSA              , "186-Mozart-Requiem-Lacrimosa"},
	    	{Label.BGM._2章アイキャッチ                           , "2章アイキャッチ"},
	    	{Label.BGM._3章マリーア                               , "3章マリーア"},
	    	{Label.BGM._3章全てがつながる瞬間                    , "3章全てがつながる瞬間"},
	    	{Label.BGM._3章裏切り                                 , "3章裏切り"},
	    	{Label.BGM._4_MORETHETIME                             , "4-MoretheTime"},
	    	{Label.BGM._6_DON_TSAYME_ADIEU_                       , "6-Don'tSayMe_Adieu_"},
	    	{Label.BGM._7_THEDYINGHERVOICE                        , "7-TheDyingHerVoice"},
	    	{Label.BGM.BADEND                                     , "BadEnd"},
	    	{Label.BGM.BATTLE_OF_KINGS                            , "Battle_of_Kings"},
	    	{Label.BGM.BGM1_刻む風景                              , "BGM1-刻む風景"},
	    	{Label.BGM.BGM10聖なる刻                              , "BGM10聖なる刻"},
	    	{Label.BGM.BGM2_ジェレンのおしゃべり                  , "BGM2-ジェレンのおしゃべり"},
	    	{Label.BGM.BGM3_未来ある若者たち                      , "BGM3-未来ある若者たち"},
	    	{Label.BGM.BGM4_謡う朝焼け                            , "BGM4-謡う朝焼け"},
	    	{Label.BGM.BGM5_思い出すのは_いつも                   , "BGM5-思い出すのは、いつも"},
	    	{Label.BGM.BGM6_蠢く熱_夜の闇へ                      , "BGM6-蠢く熱、夜の闇へ"},
	    	{Label.BGM.BGM7_残された者たち                        , "BGM7-残された者たち"},
	    	{Label.BGM.BGM8淡い雨                                 , "BGM8淡い雨"},
	    	{Label.BGM.BGM9王者の憂鬱                             , "BGM9王者の憂鬱"},
	    	{Label.BGM.CLOSE_MY_WORLD                             , "Close my world"},
	    	{Label.BGM.CROWD_AND_RIVER                            , "Crowd and river"},
	    	{Label.BGM.DAMMI_UNA_SIGARETTA                        , "Dammi una sigaretta"},
	    	{Label.BGM.DELPHINAS                                  , "Delphinas"},
	    	{Label.BGM.DESOLATE                                   , "Desolate"},
	    	{Label.BGM.DISTANT_SHORES_24BIT                       , "Distant_Shores_24bit"},
	    	{Label.BGM.DON_T_SAY_ME_ADIEU                         , "Don't Say Me Adieu"},
	    	{Label.BGM.FABULA_ESCRITA                             , "Fabula Escrita"},
	    	{Label.BGM.FD_0530                                    , "FD_0530"},
	    	{Label.BGM.FD_2_0805                                  , "FD_2_0805"},
	    	{Label.BGM.FD_2_0805テンポアップ                      , "FD_2_0805テンポアップ"},
	    	{Label.BGM.FD_3_0805                                  , "FD_3_0805"},
	    	{Label.BGM.FD_4_0804                                  , "FD_4_0804"},
	    	{Label.BGM.FD_5_0804                                  , "FD_5_0804"},
	    	{Label.BGM.FD_ARRANGE_0713                            , "FD_arrange_0713"},
	    	{Label.BGM.FD_ARRANGE_0808                            , "FD_arrange_0808"},
	    	{Label.BGM.GISELLE                                    , "Giselle"},
	    	{Label.BGM.GISELLE_INST                               , "Giselle_inst"},
	    	{Label.BGM.GUTTER_NEAR_BY_KITCHEN                     , "Gutter near by kitchen"},
	    	{Label.BGM.HUAINA                                     , "Huaina"},
	    	{Label.BGM.HUSKED_GIRLHOOD                            , "Husked Girlhood"},
	    	{Label.BGM.LA_MEGLIO_GIVENTU                          , "La meglio giventu"},
	    	{Label.BGM.LAST_CHANCE_24BIT                          , "Last_Chance_24bit"},
	    	{Label.BGM.M_1                                        , "M-1"},
	    	{Label.BGM.M_2                                        , "M-2"},
	    	{Label.BGM.M_3                                        , "M-3"},
	    	{Label.BGM.M_4                                        , "M-4"},
	    	{Label.BGM.M_5                                        , "M-5"},
	    	{Label.BGM.M_6                                        , "M-6"},
	    	{Label.BGM.M_7                                        , "M-7"},
	    	{Label.BGM.M_8                                        , "M-8"},
	    	{Label.BGM.M_9                                        , "M-9"},
	    	{Label.BGM.M1                                         , "m1"},
	    	{Label.BGM.M2                                         , "m2"},
	    	{Label.BGM.M3                                         , "m3"},
	    	{Label.BGM.M4                                         , "m4"},
	    	{Label.BGM.M5                                         , "m5"},
	    	{Label.BGM.M6                                         , "m6"},
	    	{Label.BGM.M7                                         , "m7"},
	    	{Label.BGM.MASK_LIKE_LADY_FACE                        , "Mask-Like Lady Face"},
	    	{Label.BGM.MEPHITIS                                   , "Mephitis"},
	    	{Label.BGM.MONKS_CHANTING_LAUDES                      , "MONKS CHANTING LAUDES"},
	    	{Label.BGM.MOV_INTROFD                                , "MOV_introFD"},
	    	{Label.BGM.NECTO_NEDIO                                , "Necto Nedio"},
	    	{Label.BGM.NEVER_HOLD_ME                              , "Never hold me"},
	    	{Label.BGM.ONLYMEITH___TOWARD_ISOLATION               , "onlymeith_-_Toward_Isolation"},
	    	{Label.BGM.REENCARNACAO__INST                         , "Reencarnacao_ inst"},
	    	{Label.BGM.SANCTUS                                    , "Sanctus"},
	    	{Label.BGM.SECTOR_17_SKYLINE_24BIT                    , "SECTOR-17_Skyline_24bit"},
	    	{Label.BGM.SERIE_DE_FRAGMENTO                         , "serie de fragmento"},
	    	{Label.BGM.SERIE_DE_FRAGMENTO_SHORT                   , "serie de fragmento_short"},
	    	{Label.BGM.SKIAOURA                                   , "Skiaoura"},
	    	{Label.BGM.SMILINGCYNIC___BETWEEN_WORLDS              , "smilingcynic_-_between_worlds"},
	    	{Label.BGM.SPACE_ATMOSPHERIC_10                       , "Space_Atmospheric_10"},
	    	{Label.BGM.STAY_HERE__HEADACHER                       , "Stay here, headacher"},
	    	{Label.BGM.THE_PAST_TIME_ハープVER                    , "The past time ハープver"},
	    	{Label.BGM.THE_AMBUSH_24BIT                           , "The_Ambush_24bit"},
	    	{Label.BGM.TOWARDS_THE_GATES_OF__HELL_24BIT           , "Towards_the_Gates_of _Hell_24bit"},
	    	{Label.BGM.URBAN_EVASION_24BIT                        , "Urban_Evasion_24bit"},
	    	{Label.BGM.VULPE                                      , "Vulpe"},
	    	{Label.BGM.WHYYOU                                     , "Whyyou"},
	    	{Label.BGM.ZEOS___PHOTO_THEME_WINDOW_LIKE             , "zeos_-_Photo_theme_Window_like"},
	    	{Label.BGM.もぐら                                     , "もぐら"},
	    	{Label.BGM.アセント_デリ                              , "アセント・デリ"},
	    	{Label.BGM.アルケロンティア                           , "アルケロンティア"},
	    	{Label.BGM.エフェメラ                                 , "エフェメラ"},
	    	{Label.BGM.エフェメラ歌なし                           , "エフェメラ歌なし"},
	    	{Label.BGM.オドナータ                                 , "オドナータ"},
	    	{Label.BGM.オドナータ2                                , "オドナータ2"},
	    	{Label.BGM.オーリョス_ナ_サーラ_エスクーロ             , "オーリョス・ナ・サーラ・エスクーロ"},
	    	{Label.BGM.コミカル                                   , "コミカル"},
	    	{Label.BGM.シシオ_VOICE_                              , "シシオ(voice)"},
	    	{Label.BGM.シダーヂ                                   , "シダーヂ"},
	    	{Label.BGM.タランチュラ                               , "タランチュラ"},
	    	{Label.BGM.チェトニーナエ                             , "チェトニーナエ"},
	    	{Label.BGM.パタロウダ                                 , "パタロウダ"},
	    	{Label.BGM.ファタモルガーナの館歌入り                 , "ファタモルガーナの館歌入り"},
	    	{Label.BGM.フェシャ_メ                                , "フェシャ・メ"},
	    	{Label.BGM.プラナドール                               , "プラナドール"},
	    	{Label.BGM.マニータ                                   , "マニータ"},
	    	{Label.BGM.ムスコモルファ                             , "ムスコモルファ"},
	    	{Label.BGM.ラビリンティア                             , "ラビリンティア"},
	    	{Label.BGM.ルチオレ                                   , "ルチオレ"},
	    	{Label.BGM.回想シーン2                                , "回想シーン2"},
	    	{Label.BGM.回想シーン3                                , "回想シーン3"},
	    	{Label.BGM.女中のテーマ                               , "女中のテーマ"},
	    	{Label.BGM.女中のテーマピアノソロ                     , "女中のテーマピアノソロ"},
	    	{Label.BGM.明るいジャズ曲                             , "明るいジャズ曲"},
	    	{Label.BGM.煮え立つ砂埃                               , "煮え立つ砂埃"},
	    	{Label.BGM.雨_めろ_                                   , "雨（めろ）"},
	    	{Label.BGM.雷雨                                       , "雷雨"},
	    	{Label.BGM.風の音                                     , "風の音"},
	    };

	    private static void CollisionCheck()
	    {
	    }

	    /// <summary>
	    /// Returns the string for a label by indexing the dictionary directly. A label without an
	    /// entry, including Label.BGM.INVALID, throws KeyNotFoundException rather than returning
	    /// null.
	    /// </summary>
	    public static string GetFileName( Label.BGM filelabel )
	    {
	        // Indexing hashes the enum key, so the cost of this lookup does not grow with the size
	        // of the table, unlike GetLabel.
	        return filenameArray[filelabel];
	    }

	    /// <summary>
	    /// Reverse lookup from a string to its label. The comparison uses string ==, which is
	    /// ordinal and case-sensitive. For example, "M-1" returns Label.BGM.M_1 and "m1" returns
	    /// Label.BGM.M1, while "monks chanting laudes" or a string with a trailing space returns
	    /// INVALID. A null argument never equals any stored value, so it also yields INVALID.
	    /// </summary>
	    public static Label.BGM GetLabel( string str )
	    {
			// The dictionary is keyed by label and has no index by value, so each call walks the
			// entries one by one; its cost is proportional to the number of entries.
			foreach( var item in filenameArray ) {
				if( item.Value == str ) {
					// Returns at the first equal value; because all values are distinct, at most
					// one entry can match.
					return item.Key;
				}
			}
			// Reached only when no entry matches; INVALID works purely as a sentinel here.
			return Label.BGM.INVALID;
	    }
	}
}
