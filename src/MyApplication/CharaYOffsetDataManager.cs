/*
 * Loads CSV assets into parsers keyed by asset name, then groups the rows of the asset named
 * "yoffset_data" into per-character lists of y-offset entries that FindData searches by character
 * and pose. Start must run before FindData, because the lookup table is built there.
 */
using System.Collections.Generic;
using UnityEngine;

// キャラ立ち絵の原点の高さのデータにアクセスするクラス
// 規模大きくないし、簡易的なプログラムにさせてもらった。
namespace MyApplication
{
	public class CharaYOffsetDataManager : SingletonMonoBehaviour<CharaYOffsetDataManager>
	{
		//----------------------------------------------------------------------
		// enums and structs
		//----------------------------------------------------------------------
		public class YOffsetData
		{
			public int yoffset;
			public bool use_initpos_y = false;	// initposのｙを動的に変更するかどうか
			public int default_initpos_y;
			public string pose_name = string.Empty;
		};

		//----------------------------------------------------------------------
		// public variables
		//----------------------------------------------------------------------
		public TextAsset[] csv_files;

		//----------------------------------------------------------------------
		// private variables
		//----------------------------------------------------------------------
		//csvファイルが格納された辞書(CSVparserのインスタンス)
		//全てのデータを入れた辞書
		private Dictionary<string, CsvParser> csv_array = new Dictionary<string, CsvParser>();
		/// <summary>
		/// Maps each character name to its entries in CSV row order; it stays null until Start
		/// runs.
		/// </summary>
		private Dictionary<string, List<YOffsetData>> data_array;
	
		//----------------------------------------------------------------------
		// MonoBehaviour methods
		//----------------------------------------------------------------------
		// Use this for initialization
		void Start ()
		{
			//csvファイルを読み込む
			foreach (TextAsset file in csv_files)
			{
				// Dictionary.Add throws if two assets share a name, so each asset name must be
				// unique.
				csv_array.Add(file.name, new CsvParser(file));
			}

			//yオフセットデータクラスのリストを作成する
			data_array = new Dictionary<string, List<YOffsetData>>();
			// An asset named "yoffset_data" must be among csv_files, or the dictionary indexer
			// throws KeyNotFoundException.
			for (int i = 0; i < csv_array["yoffset_data"].getRowNum(); i++)
			{
				string chara_name = csv_array["yoffset_data"].getValue(i, (int)YOFFSET_DATA_ARRAY.CHARA_NAME);
				
				YOffsetData data = new YOffsetData();
	
				string pose_name = csv_array["yoffset_data"].getValue( i, (int)YOFFSET_DATA_ARRAY.BODY );
				data.yoffset = csv_array["yoffset_data"].getValueAsInt(i, (int)YOFFSET_DATA_ARRAY.OFFSET);
				// Columns 3 and 4 are read by raw index rather than through the enum.
				data.use_initpos_y = csv_array["yoffset_data"].getValueAsBool(i, 3 );
				data.default_initpos_y = csv_array["yoffset_data"].getValueAsInt(i, 4 );
				data.pose_name = pose_name;
				// Rows for the same character are appended in file order, which is the order
				// FindData scans them in.
				if ( !data_array.ContainsKey( chara_name ) )
				{
					data_array.Add( chara_name, new List<YOffsetData>() );
				}
				data_array[chara_name].Add(data);
			}
		}
	
		// Update is called once per frame
		void Update () {
		}

		//----------------------------------------------------------------------
		// public methods
		//----------------------------------------------------------------------
		/// <summary>
		/// キャラ名とポーズ名から、原点の高さとかを返す
		/// </summary>
		/// <remarks>キャラ名が一致しないと、nullが返ります。</remarks>
		/// <param name="chara_name">キャラ名</param>
		/// <param name="body">ポーズ名</param>
		/// <returns>該当するデータ</returns>
		public YOffsetData FindData( string chara_name, string body )
		{
			if ( !data_array.ContainsKey( chara_name ) )
			{
				return null;
			}
			YOffsetData ret = null;
			foreach(YOffsetData yoffset_data in data_array[chara_name])
			{
				// An entry with an empty pose name acts as a fallback. The first such entry is
				// taken only while nothing has matched yet, and any entry whose pose equals body
				// replaces it, with the last match winning. If neither kind exists the result is
				// null.
				if ( yoffset_data.pose_name == string.Empty && ret == null )
				{
					ret = yoffset_data;
				}
				else if ( yoffset_data.pose_name == body )
				{
					ret = yoffset_data;
				}
			}
			return ret;
		}
	}
}
