using UnityEngine;

namespace MyApplication
{

    /// <summary>
    /// Holds one parsed table per CSV asset, keyed by the asset name, so lookups name a sheet
    /// rather than a file.
    /// </summary>
    public class NovelStringManager : SingletonMonoBehaviour<NovelStringManager>
    {

        public TextAsset[] csv_files;

        private System.Collections.Generic.Dictionary<string, CsvParser> csv_array = new System.Collections.Generic.Dictionary<string, CsvParser>();

		// Use this for initialization
		void Start()
        {
            foreach (TextAsset file in csv_files)
            {
                // Two assets with the same name make Add throw, and Start stops registering the
                // remaining files.
                csv_array.Add(file.name, new CsvParser(file));
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        public string GetString(string filename, int line)
        {
            int column = 0;
            // An ".xls" or ".xlsx" suffix is removed so callers may pass the spreadsheet file
            // name; an unknown sheet name throws KeyNotFoundException.
            return csv_array[System.Text.RegularExpressions.Regex.Replace(filename, @"\.xlsx?$", string.Empty)].getValue(line, column);
        }

    }

}
