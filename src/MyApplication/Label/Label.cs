/*
 * Declares two integer-backed enums that name entries by key. SystemMessage gives every member an
 * explicit, non-sequential value, grouped by name prefix for title, config, guide, menu, quiz,
 * save and load, splash and common entries. VOICE leaves its values implicit after INVALID. Both
 * enums reserve -1 for INVALID, which sits outside the values of every other member.
 */
using UnityEngine;


namespace MyApplication.Label
{
    /// <summary>
    /// Values are fixed numbers rather than positions, so reordering members leaves existing values
    /// unchanged. Because the values are sparse, they cannot serve as array indices. Casting an int
    /// that matches no member gives an unnamed value, for which Enum.IsDefined returns false.
    /// </summary>
    public enum SystemMessage
    {
        /// <summary>
        /// INVALID is the only negative value here; the smallest positive one is
        /// SAVELOAD_RESTORE_PAGE at 8069.
        /// </summary>
        INVALID = -1,
        TITLE_HONPEN = 7039104,
        TITLE_REQUIEM = 7016368,
        TITLE_REIN = 7013376,
        TITLE_SHORT_STO = 7014988,
        TITLE_LOAD = 7038208,
        TITLE_CHAPTER = 7030144,
        TITLE_CONFIG = 7032224,
        TITLE_EXTRA = 7037248,
        TITLE_PASSWORD = 7015328,
        TITLE_ARTGALLERY = 7037266,
        TITLE_CONCERTHALL = 7030864,
        TITLE_OMAKE = 7044032,
        TITLE_QUIT = 7021824,
        CONFIG_TAB_GUIDE = 7914914,
        CONFIG_BGM_VOL = 7924240,
        CONFIG_VOICE_VOL = 7916804,
        CONFIG_SE_VOL = 7913504,
        CONFIG_SYS_VOL = 7919888,
        CONFIG_AUTO_BGM = 7927308,
        CONFIG_TEXT_SPEED = 7916938,

        CONFIG_WIN_TRANSPA = 3788710,
        CONFIG_AUTO_TEXT_SPEED = 1988575,
        CONFIG_SKIP_MODE = 7914834,
        CONFIG_SKIP_MODE_ALL = 836877,
        CONFIG_SKIP_MODE_READ = 1082637,
        CONFIG_SKIP_AUTO_STOP = 1574217,

        CONFIG_ON = 7914496,
        CONFIG_OFF = 7925504,
        CONFIG_AUTO_SAVE = 7927754,
        CONFIG_AUTO_SAVE_SEL = 1734549,
        CONFIG_AUTO_SAVE_CHAPTER = 235413,
        CONFIG_LANG_SEL = 7927304,

        CONFIG_BUTTON_LAYOUT = 554003,
        CONFIG_BUTTON_LAYOUT_EN = 373779,
        CONFIG_BUTTON_LAYOUT_JPN = 298003,
        CONFIG_VIB = 7917568,
        CONFIG_VIB_ON = 7916224,
        CONFIG_VIB_OFF = 7915632,
        CONFIG_SET_DEFAULT = 2934210,
        CONFIG_SET_DEFAULT_COMFIRM = 1919170,
        CONFIG_OR = 7919616,
        CONFIG_CURSOR_RIGHT = 1766757,
        CONFIG_CURSOR_UP = 7927052,
        GUIDE_SUBMIT = 7369280,
        GUIDE_CANCEL = 7344448,
        GUIDE_MENU = 7352960,
        GUIDE_BACKLOG = 7346704,
        GUIDE_SELECT = 7363264,
        GUIDE_CONTROL_MENU = 2426024,
        GUIDE_TEXT_NEXT = 7363008,
        GUIDE_SKIP = 7361280,
        GUIDE_AUTO = 7353728,
        GUIDE_QUICKSAVE = 7369108,
        GUIDE_QUICKLOAD = 7369256,

        CONFIG_CAP_BGM_VOL = 3465991,
        CONFIG_CAP_VOICE_VOL = 1728865,
        CONFIG_CAP_SE_VOL = 7922050,
        CONFIG_CAP_SYS_VOL = 3465271,
        CONFIG_CAP_AUTO_BGM = 1663696,
        CONFIG_CAP_MUTE_CHARA = 836473,
        CONFIG_CAP_TEXT_SPEED = 1286509,
        CONFIG_CAP_WIN_TRANSPA = 274758,
        CONFIG_CAP_AUTO_TEXT_SPEED = 616646,
        CONFIG_CAP_SKIP_MODE = 303595,
        CONFIG_CAP_SKIP_AUTO_STOP = 1691111,
        CONFIG_CAP_LANG_SEL = 1827537,
        CONFIG_CAP_BUTTON_LAYOUT = 1936112,
        CONFIG_CAP_AUTO_SAVE = 238273,
        CONFIG_CAP_VIB = 7921792,

        /// <summary>
        /// Order by value does not follow declaration order: these FATA_ members at about 8194000
        /// come before REQ_ members near 6918000.
        /// </summary>
        FATA_TITLE_START = 8194440,
        FATA_TITLE_ENDING_LIST = 1665759,
        FATA_TITLE_PROLOGUE = 690673,
        FATA_TITLE_PROLOGUE_HIDDEN = 1256945,
        FATA_TITLE_TITLE = 8194122,

        REQ_TITLE_REQUIEM = 6918395,
        REQ_TITLE_ASSENT = 6919720,
        REQ_TITLE_HAPPY = 6919748,
        REQ_TITLE_FRAGMENT = 4036248,
        REQ_TITLE_FRAGMENT_HIDDEN = 974488,
        REQ_TITLE_TITLE = 6918292,

        REIN_TITLE_START = 7186824,
        REIN_TITLE_TITLE = 7186506,

        MENU_SAVE = 7349504,
        MENU_LOAD = 7391744,
        MENU_CONFIG = 7379776,
        MENU_BACKLOG = 7386144,
        VIEW_LYRIC = 7280768,
        MENU_VOICE_COLLECTION = 1750857,
        MENU_TITLE = 7344768,
        MENU_CLOSE = 7378816,

        MENU_VOICESAVE_OVERWRITE = 299420,
        MENU_QUICKSAVE_COMP = 1401501,
        MENU_QUICKLOAD_OK = 7366137,
        MENU_QUICKLOAD_NOT_FOUND = 1422847,
        MENU_QUICKLOAD_CORRUPT = 1140197,
        MENU_QUICKSAVE_SAVING = 1671859,
        MENU_SAVE_ERROR_NOSPACE = 831328,

        QUIZ_START = 6570496,
        QUIZ_SUCCESS = 6571296,
        QUIZ_ERROR = 6607360,
        QUIZ__1 = 6638592,
        QUIZ__1_RED = 6656896,
        QUIZ__1_WHITE = 6659472,
        QUIZ__2 = 6635520,
        QUIZ__2_THREE = 6657648,
        QUIZ__2_FOUR = 6652032,
        QUIZ__3 = 6636544,
        QUIZ__3_SAINT = 6657856,
        QUIZ__3_WITCH = 6656096,

        /// <summary>
        /// Ascending suffixes do not mean ascending values: SS_04 (6815744) is lower than SS_01
        /// (6836224). Sorting by value therefore gives a different order than sorting by name.
        /// </summary>
        SS_01 = 6836224,
        SS_02 = 6840320,
        SS_03 = 6844416,
        SS_04 = 6815744,
        SS_05 = 6819840,
        SS_06 = 6823936,
        SS_07 = 6828032,
        SS_08 = 6864896,
        SS_09 = 6868992,
        SS_10_ = 6985728,
        SS_11_ = 6981632,
        SS_12_ = 6993920,
        SS_13_ = 6989824,
        SS_14_ = 7002112,
        SS_15_ = 6998016,
        SS_16_ = 7010304,
        SS_17_ = 7006208,
        SS_18_ = 6952960,

        /// <summary>
        /// ENDING_04 (8245248) holds the lowest value of this group and ENDING_08 (8248320) the
        /// highest.
        /// </summary>
        ENDING_01 = 8246528,
        ENDING_02 = 8246784,
        ENDING_03 = 8247040,
        ENDING_04 = 8245248,
        ENDING_05 = 8245504,
        ENDING_06 = 8245760,
        ENDING_07 = 8246016,
        ENDING_08 = 8248320,

        SAVELOAD_SAVING = 6946812,
        SAVELOAD_CONFIRM = 6944634,
        SAVELOAD_ERROR = 6943008,
        SAVELOAD_LOADING = 6943070,
        SAVELOAD_CORRUPT_PAGE_01 = 303423,
        SAVELOAD_CORRUPT_PAGE_02 = 306495,
        SAVELOAD_CORRUPT_PAGE_03 = 305471,
        SAVELOAD_CORRUPT_PAGE_04 = 308543,
        SAVELOAD_RESTORE_PAGE = 8069,

        SPLASH_NEW_DATA = 6735476,
        SPLASH_NEW_DATA_RETRY = 1468056,
        SPLASH_SYS_ERROR = 6742984,

        /// <summary>
        /// A member added after COMMON_CONFIRM without its own value would take 7957993, the
        /// previous value plus one. New members therefore need explicit values to avoid an
        /// unintended number.
        /// </summary>
        COMMON_YES = 7946880,
        COMMON_NO = 7950080,
        COMMON_CONFIRM = 7957992,
    }

    /// <summary>
    /// Voice keys; VOICELabel maps each to its file name. INVALID is -1.
    /// </summary>
    public enum VOICE
    {
        /// <summary>
        /// Because INVALID is set to -1, A001_0001 implicitly becomes 0 and A002_0001 becomes 1.
        /// Inserting a member before either of them shifts its value.
        /// </summary>
        INVALID = -1,
        A001_0001,
        A002_0001,
    }
}
