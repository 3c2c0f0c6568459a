/*
 * Loads the concert hall track list from the ConcertHallData_honpen CSV asset on Awake and keeps
 * the rows in file order for GetDataArray. Each row gives a BGM file, a lyric file and display
 * text in two languages.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyApplication
{
    public class ConcertHallDataManager : SingletonMonoBehaviour<ConcertHallDataManager>
    {
        public class ConcertHallData
        {
            public string lyric_filename;
            public string disp_text;
            public string disp_text_en;
            public string bgm_file_name;
        }

        public TextAsset[] csv_files;

        private Dictionary<string, CsvParser> csv_array = new Dictionary<string, CsvParser>();

        private List<ConcertHallData> data_array = new List<ConcertHallData>();

        public ConcertHallDataManager()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            foreach (TextAsset csv_file in csv_files)
            {
                // Assets are keyed by name, and a duplicate name makes Add throw.
                csv_array.Add (csv_file.name, new CsvParser (csv_file));
            }

            string file_name = "ConcertHallData";
            file_name = "ConcertHallData_honpen";
            // Row 0 is not read, and each later row becomes one entry, appended in file order.
            for( int i=1; i<csv_array[file_name].getRowNum(); ++i ) {
                ConcertHallData data   = new ConcertHallData();
                data.lyric_filename    = csv_array[file_name].getValue(i, 1);
                data.disp_text         = csv_array[file_name].getValue(i, 2);
                data.disp_text_en      = csv_array[file_name].getValue(i, 3);
                // The BGM name comes from column 0, ahead of the lyric and text columns 1 to 3.
                data.bgm_file_name     = csv_array[file_name].getValue(i, 0);
                data_array.Add( data );
            }
        }

        void Update()
        {
        }

        public List<ConcertHallData> GetDataArray()
        {
            // The stored list is returned rather than a copy.
            return data_array;
        }
    }
}
