/*
 * Reads chapter menu rows from CSV text assets in Awake and serves them by page index. Awake wraps
 * each assigned TextAsset in a CsvParser keyed by the asset's name. It then walks the table named
 * "ChapterMenuData" from row 1, so row 0 is skipped. Each row becomes a flag, a scenario root,
 * file and tag, then lang_num titles and lang_num messages. The getters index the resulting list,
 * so page N is CSV row N+1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using MyApplication.Label;

namespace MyApplication
{
	public class ChapterMenuDataManager : SingletonMonoBehaviour<ChapterMenuDataManager>
	{
		/// <summary>
		/// Fixes the column layout: titles fill columns 5 to 4+lang_num and messages the next
		/// lang_num columns. With 2 languages, titles sit in columns 5 and 6 and messages in 7 and
		/// 8.
		/// </summary>
		private const int lang_num = 2;

		public TextAsset[] csv_files;

		public class ChapterMenuData
		{
			public string flag;
			public string scenario_root;
			public string scenario_file;
			public string scenario_tag;
			public string[] title_name_array = new string[lang_num];
			public string[] message_array = new string[lang_num];
		}
		private Dictionary<string, CsvParser> csv_array = new Dictionary<string, CsvParser>();
		private List<ChapterMenuData> data_array = new List<ChapterMenuData>();
		protected override void Awake()
		{
			base.Awake();

			foreach (TextAsset csv_file in csv_files) {
				// Dictionary.Add throws if two assigned assets share a name.
				csv_array.Add(csv_file.name, new CsvParser(csv_file));
			}

			// If no asset is named "ChapterMenuData", the lookup throws KeyNotFoundException.
			for (int i = 1; i < csv_array["ChapterMenuData"].getRowNum(); i++) {
				ChapterMenuData data = new ChapterMenuData();

				data.flag = csv_array["ChapterMenuData"].getValue(i, 1);
				data.scenario_root = csv_array["ChapterMenuData"].getValue(i, 2);
				data.scenario_file = csv_array["ChapterMenuData"].getValue(i, 3);
				data.scenario_tag = csv_array["ChapterMenuData"].getValue(i, 4);

				for (int j = 0; j < data.title_name_array.Length; ++j) {
					data.title_name_array[j] = csv_array["ChapterMenuData"].getValue(i, j + 5);
					// "[comma]" stands for a comma inside a cell, and a literal backslash-n
					// becomes a real line break.
					data.title_name_array[j] = data.title_name_array[j].Replace("[comma]", ",");
					data.title_name_array[j] = data.title_name_array[j].Replace("\\n", "\n");
				}
				for (int j = 0; j < data.message_array.Length; ++j) {
					data.message_array[j] = csv_array["ChapterMenuData"].getValue(i, (j + 5) + lang_num);
					data.message_array[j] = data.message_array[j].Replace("[comma]", ",");
					data.message_array[j] = data.message_array[j].Replace("\\n", "\n");
				}
				data_array.Add(data);
			}
		}

		void Update()
		{
		}

		public string GetMessage(int page, int lang_index)
		{
			return data_array[page].message_array[lang_index];
		}

		public string GetTitleMessage(int page, int lang_index)
		{
			return data_array[page].title_name_array[lang_index];
		}

		public string GetScenarioRoot(int page)
		{
			return data_array[page].scenario_root;
		}

		public string GetFlagName(int page)
		{
			return data_array[page].flag;
		}

		public string GetScenarioFilename(int page)
		{
			return data_array[page].scenario_file;
		}


		public string GetScenarioTagName(int page)
		{
			return data_array[page].scenario_tag;
		}

		public int GetDataNum()
		{
			return data_array.Count;
		}
	}
}
