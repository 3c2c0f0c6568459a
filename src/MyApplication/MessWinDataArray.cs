namespace MyApplication
{
    /// <summary>
    /// Columns of the "mess_win_data" table: scenario, speaker name ("*" for any), window image,
    /// name plate image.
    /// </summary>
    public enum MESS_WIN_ARRAY
    {
        SCENARIO,
        CHARA_NAME,
        FILENAME,
        NAMETAG_FILENAME,
    }

    /// <summary>
    /// Columns of the "yoffset_data" table, as CharaYOffsetDataManager reads them.
    /// </summary>
    public enum YOFFSET_DATA_ARRAY
    {
        CHARA_NAME,
        BODY,
        OFFSET,
    }
}
