/*
 * Loads each CSV text asset into a CsvParser keyed by the asset's name, then answers lookups from
 * the "mess_win_data" and "yoffset_data" tables. Start must run before any lookup. Both names must
 * be among the assets, or the dictionary lookup throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyApplication
{
    public class MessWinDataManager : SingletonMonoBehaviour<MessWinDataManager>
    {
        Dictionary<string, CsvParser> csv_array = new Dictionary<string, CsvParser>();
        public TextAsset[] csv_files;

        void Start ()
        {
            foreach(var elem in csv_files){
                // Two assets with the same name make Add throw.
                csv_array.Add(elem.name, new CsvParser(elem));
            }
        }
        void Update () 
        {
            
        }
        /// <summary>
        /// Rows are scanned in order, and the first row with this scenario whose name is orig_name
        /// or "*" wins. A "*" row placed above a named row therefore hides it. With no match, the
        /// original name is returned.
        /// </summary>
        public string GetWindowFilename(string orig_name, string scenario){
            
            for (int i = 0; i < csv_array["mess_win_data"].getRowNum(); i++)
            {
                if (csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.SCENARIO) == scenario)
                {
                    if (csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.CHARA_NAME) == orig_name ||
                        csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.CHARA_NAME) == "*")
                    {
                        return csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.FILENAME);
                    }
                }
            }
            return orig_name;
        }

        public string GetNameFilename(string orig_name, string scenario){
            for (int i = 0; i < csv_array["mess_win_data"].getRowNum(); i++)
            {
                if (csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.SCENARIO) == scenario)
                {
                    if (csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.CHARA_NAME) == orig_name ||
                        csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.CHARA_NAME) == "*")
                    {
                        return csv_array["mess_win_data"].getValue(i, (int)MESS_WIN_ARRAY.NAMETAG_FILENAME);
                    }
                }
            }
            // Unlike GetWindowFilename, no match gives an empty string rather than the input name.
            return string.Empty;
        }

        /// <summary>
        /// A row with this character and a blank body is used only if nothing was found yet, while
        /// a row matching the body always overwrites. Example: rows (A, "", 10) then (A, "run", 5)
        /// with body "run" give 10 and then 5, so 5 is returned. With body "walk", only 10 is
        /// found, and with no matching row the result is 0.
        /// </summary>
        public float GetOffset(string chara_name, string body)
        {
            int offset = 0;
            bool is_ok = false;
            for (int i = 0; i < csv_array["yoffset_data"].getRowNum(); i++){
                if (is_ok == false &&
                    csv_array["yoffset_data"].getValue(i, (int)YOFFSET_DATA_ARRAY.CHARA_NAME) == chara_name &&
                    csv_array["yoffset_data"].getValue(i, (int)YOFFSET_DATA_ARRAY.BODY) == string.Empty)
                {
                    offset = csv_array["yoffset_data"].getValueAsInt(i, (int)YOFFSET_DATA_ARRAY.OFFSET);
                    is_ok = true;
                }
                else if (csv_array["yoffset_data"].getValue(i, (int)YOFFSET_DATA_ARRAY.CHARA_NAME) == chara_name &&
                    csv_array["yoffset_data"].getValue(i, (int)YOFFSET_DATA_ARRAY.BODY) == body)
                {
                    offset = csv_array["yoffset_data"].getValueAsInt(i, (int)YOFFSET_DATA_ARRAY.OFFSET);
                    is_ok = true;
                }
            }

            return offset;
        }
    }
}
