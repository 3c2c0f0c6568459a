/*
 * Holds global switches and starting scenario names. The const fields are fixed at compile time,
 * while the static fields can be changed at runtime.
 */
using UnityEngine;


public class defs
{
    /// <summary>
    /// When true, VideoPlayerControl.PlayMovie returns at once and IsDisp reports true.
    /// </summary>
    public static bool DISABLE_VIDEO;
    //--------------------------------------------------------
    public const bool DISABLE_LANG_CHANGE = true;
    public const bool DISABLE_DEBUG_DISP = true;
    public const bool DEFAULT_LANG_JP = true;
    //--------------------------------------------------------
    public const bool VERSION_JPN = true;
    public const bool VERSION_PC_MAIN_ONLY = true;
    public const bool VERSION_PC_FD_ONLY = false;
    public static bool ENABLE_BACK_SKIP = true;
    /// <summary>
    /// Each starting scenario name is paired with the START_TAG field that follows it.
    /// </summary>
    public static string START_SCENARIO_MAIN = "scenario";
    public static string START_TAG_MAIN = string.Empty;
    public static string START_SCENARIO_FD = "scenarioFD";
    public static string START_TAG_FD = string.Empty;
    public static string START_SCENARIO_APPEND = "append_00";
    public static string START_TAG_APPEND = string.Empty;

//--------------------------------------------------------
    // 逆転生演出の無効化
    public const bool DISABLE_REINCARNATION = true;
    //--------------------------------------------------------
    /// <summary>
    /// ユーザーデータ初期化
    /// </summary>
    public const bool ALL_UNLOCK = false;
}
