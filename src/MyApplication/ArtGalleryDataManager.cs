/*
 * Loads the art gallery catalogue from the CSV asset named ArtGalleryData when the component wakes
 * and sorts its rows into one list per tab group. Callers read those lists through GetDataArray.
 * Each entry holds its group, a thumbnail name and eight image names, and maps its group to the
 * folders for full images and thumbnails.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyApplication
{
    public class ArtGalleryDataManager : SingletonMonoBehaviour<ArtGalleryDataManager>
    {
        public enum TabGroupID
        {
            HONPEN = 0,		// Fata Morgana
            ANOTHER,		// Requiem for Innocence
            REIN,           // Reincarnation
            ILLUSTRATIONS,  // Illustrations
            NUM,
        }

        public class ArtGalleryData
        {
            public TabGroupID tab_group_id;
            public string thumb_name;
            /// <summary>
            /// Awake fills every slot from CSV columns 2 through 9 of the entry's row.
            /// </summary>
            public string[] image_file_name = new string[8];

            public string GetDirName()
            {
                switch( tab_group_id ) {
                case TabGroupID.HONPEN:   return "data/art_gallery/Fata_Morgana/jpg";
                case TabGroupID.ANOTHER:  return "data/art_gallery/Requiem_for_Innocence/jpg";
                // Reincarnation full images come from the background image folder, unlike its
                // thumbnails in GetThumbDirName.
                case TabGroupID.REIN:     return "data/bgimage";
                case TabGroupID.ILLUSTRATIONS:  return "data/art_gallery/Illustrations/jpg";
                }
                // Any value outside the four groups, NUM included, yields an empty directory name.
                return string.Empty;
            }

            public string GetThumbDirName()
            {
                switch( tab_group_id ) {
                case TabGroupID.HONPEN:   return "data/art_gallery/Fata_Morgana/thumb";
                case TabGroupID.ANOTHER:  return "data/art_gallery/Requiem_for_Innocence/thumb";
                case TabGroupID.REIN:     return "data/art_gallery/Reincarnation/thumb";
                case TabGroupID.ILLUSTRATIONS:  return "data/art_gallery/Illustrations/thumb";
                }
                return string.Empty;
            }
        }

        public TextAsset[] csv_files;

        private Dictionary<string, CsvParser> csv_array = new Dictionary<string, CsvParser>();

        // グループ毎の配列
        private List<ArtGalleryData>[] data_arrays = new List<ArtGalleryData>[(int)TabGroupID.NUM];

        public ArtGalleryDataManager()
        {
        }

        protected override void Awake()
        {
            // Every group list exists after Awake, even when no row names that group, so
            // GetDataArray does not return null for a real group.
            for( int i=0; i<data_arrays.Length; ++i ) {
                data_arrays[i] = new List<ArtGalleryData>();
            }

            base.Awake();

            foreach (TextAsset csv_file in csv_files)
            {
                // Keys are asset names, and Dictionary.Add throws if two assets share a name.
                csv_array.Add (csv_file.name, new CsvParser (csv_file));
            }

            string file_name_honpen = "ArtGalleryData";

            // 本編
            for( int i=1; i<csv_array[file_name_honpen].getRowNum(); ++i ) {
                // The loop starts at row 1, so row 0 is never read as data.
                ArtGalleryData data = new ArtGalleryData();

                // int.Parse throws on non-numeric text, and a number outside 0 to 3 makes the list
                // indexing in the Add below throw.
                data.tab_group_id = (TabGroupID)int.Parse(csv_array[file_name_honpen].getValue(i, 0));
                data.thumb_name = csv_array[file_name_honpen].getValue(i, 1);

                for( int j=0; j<data.image_file_name.Length; ++j ) data.image_file_name[j] = csv_array[file_name_honpen].getValue(i, 2+j);

                // For example, a row starting with 3 lands in the ILLUSTRATIONS list, after any
                // earlier rows of that group.
                data_arrays[(int)data.tab_group_id].Add( data );
            }
        }

        void Update()
        {
        }

        public List<ArtGalleryData> GetDataArray(TabGroupID tab_group)
        {
            // Returns the stored list itself, so any change a caller makes is seen by every other
            // caller.
            return data_arrays[(int)tab_group];
        }
    }
}
