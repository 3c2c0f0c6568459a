/*
 * Swaps the font asset, and the shared material where the table names one, of a TextMeshProUGUI on
 * this object for the name picked by UserData.Instance.LanguageIndex. Start and each Update try
 * the swap until UserData exists and the text component is found; executed_ then blocks every
 * later try.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MyApplication;

namespace MyApplication
{
	public class FontReplacer : MonoBehaviour
	{
		bool executed_;
		/// <summary>
		/// Each row pairs a name at index 0 with one at index 1; rows are matched on their index-1
		/// names, and rows with empty material names act as font-only fallbacks.
		/// </summary>
		static readonly List<FontInfo> font_swap_info = new List<FontInfo>
		{
			new FontInfo("MotoyaMinchoPro-W3 SDF", "NotoSerif-Regular SDF", string.Empty, string.Empty),
			new FontInfo("MotoyaMinchoPro-W3 SDF", "NotoSerif-Regular SDF", "MotoyaMinchoPro-W3 SDF_glow", "NotoSerif-Regular SDF_glow"),
			new FontInfo("MotoyaMinchoPro-W3 SDF", "LibreBaskerville-Regular SDF", string.Empty, string.Empty),
			new FontInfo("MotoyaMinchoPro-W3 SDF", "LibreBaskerville-Regular SDF", "MotoyaMinchoPro-W3 SDF_outline", "LibreBaskerville-Regular SDF_outline"),
		};
		private class FontInfo
		{
			public string[] font_name = new string[2];
			public string[] mat_name = new string[2];
			public FontInfo(string font_name_jp, string font_name_en, string mat_name_jp, string mat_name_en)
			{
				font_name[0] = font_name_jp;
				font_name[1] = font_name_en;

				mat_name[0] = mat_name_jp;
				mat_name[1] = mat_name_en;
			}
		}

		private void Start()
		{
			Update();
		}

		public void Update()
		{
			if (executed_)
			{
				return;
			}

			if (!UserData.Instance)
			{
				return;
			}

			var text = GetComponent<TMPro.TextMeshProUGUI>();
			if (text && UserData.Instance)
			{
				SwapFont();
				executed_ = true;
			}
		}

		private void SwapFont()
		{
			var text = GetComponent<TMPro.TextMeshProUGUI>();
			FontInfo swap_info = null;
			foreach (var info in font_swap_info)
			{
				// The first font-only row for the current font is kept as a fallback, but a row
				// whose index-1 material also matches wins and ends the search; e.g.
				// NotoSerif-Regular SDF with material NotoSerif-Regular SDF_glow picks the second
				// row.
				if (info.font_name[1] == text.font.name && info.mat_name[1] == string.Empty && swap_info == null)
				{
					swap_info = info;
				}

				if (info.font_name[1] == text.font.name && info.mat_name[1] == text.fontSharedMaterial.name)
				{
					swap_info = info;
					break;
				}
			}

			if (swap_info == null)
			{
				return;
			}

			// LanguageIndex indexes the two-element arrays, so it must be 0 or 1; assets load from
			// a Font folder under Resources.
			text.font = (TMPro.TMP_FontAsset)Resources.Load("Font/" + swap_info.font_name[UserData.Instance.LanguageIndex]);
			if (swap_info.mat_name[UserData.Instance.LanguageIndex] != string.Empty)
			{
				text.fontSharedMaterial = (Material)Resources.Load("Font/" + swap_info.mat_name[UserData.Instance.LanguageIndex]);
			}
		}
	}
}
