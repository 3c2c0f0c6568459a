/*
 * Applies per-language layout presets to the on-screen message window and its name tag.
 * MessageWindowSetSize maps a margin value to a window type and stores it in the static
 * current_type. It then copies that type's sizes, offsets, spacing and font onto scene objects
 * found by name. SetFaceDispMode narrows and shifts the text area while a face image is showing,
 * and GetCurrentDefaultFontSize reads the font size for the stored type. Each method picks the
 * English or Japanese tables from the LANG_EN flag in UserData at the moment it is called.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace MyApplication.Event
{
	internal class MessWinSetting {
        /// <summary>
        /// Layout for one window type: window size and y position, text area size and y offset,
        /// line and character spacing for the text mesh, and the font asset name loaded from the
        /// Font resources folder.
        /// </summary>
        private class MesWinData {
            public float width, height, text_width, text_height, pos_y, text_pos_y, line_spacing, letter_spacing;
            public string font_name;
            public int font_size;

            public MesWinData(float width, float height, float text_width, float text_height, float pos_y, float text_pos_y, float line_spacing, float letter_spacing, int font_size, string font_name) {
                this.width = width;
                this.height = height;
                this.text_width = text_width;
                this.text_height = text_height;
                this.pos_y = pos_y;
                this.text_pos_y = text_pos_y;
                this.line_spacing = line_spacing;
                this.letter_spacing = letter_spacing;
                this.font_size = font_size;
                this.font_name = font_name;
            }
        }

        /// <summary>
        /// Name tag layout. Its height is not stored because the tag text rect is always set to 200
        /// high.
        /// </summary>
        private class NameTagData {
            public float text_width, text_pos_y, letter_spacing;
            public string font_name;
            public int font_size;

            public NameTagData(float text_width, float text_pos_y, float letter_spacing, int font_size, string font_name) {
                this.text_width = text_width;
                this.text_pos_y = text_pos_y;
                this.letter_spacing = letter_spacing;
                this.font_size = font_size;
                this.font_name = font_name;
            }
        }

        /// <summary>
        /// Keys for the preset tables. The message window tables hold an entry for all five values,
        /// while the name tag tables hold only Default_.
        /// </summary>
        enum MesWinType {
            Lookback, Default_, Letter__, Full____, SS______
        }

        private static readonly Dictionary<MesWinType, MesWinData> meswin_setting_jp = new Dictionary<MesWinType, MesWinData>() {
            { MesWinType.Lookback, new MesWinData(1920.0f, 1000.0f, 1600.0f, 900.0f, 0.0f, -5.0f, -20.0f, -4.0f, 44, "MotoyaMinchoPro-W4 SDF") },
            { MesWinType.Default_, new MesWinData(1920.0f, 300.0f, 1540.0f, 300.0f, -367.0f, -91.0f, -20.0f, -2.0f, 44, "MotoyaMinchoPro-W4 SDF") },
            { MesWinType.Full____, new MesWinData(1920.0f, 1080.0f, 1820.0f, 1080.0f, 0.0f, -5.0f, -20.0f, -2.0f, 44, "MotoyaMinchoPro-W4 SDF") },
            { MesWinType.SS______, new MesWinData(1920.0f, 1080.0f, 1664.0f, 980.0f, 0.0f, -5.0f, -24.0f, -2.0f, 42, "MotoyaMinchoPro-W4 SDF") },
            { MesWinType.Letter__, new MesWinData(1920.0f, 1080.0f, 980.0f, 640.0f, 0.0f, -5.0f, -20.0f, -2.0f, 44, "MotoyaReisyoStd-W4 SDF") },
        };

        private static readonly Dictionary<MesWinType, NameTagData> nametag_setting_jp = new Dictionary<MesWinType, NameTagData>() {
            { MesWinType.Default_, new NameTagData(550.0f, -75.3f, 0.0f, 35, "MotoyaMinchoPro-W5 SDF") },
        };

        private static readonly Dictionary<MesWinType, MesWinData> meswin_setting_en = new Dictionary<MesWinType, MesWinData>() {
            { MesWinType.Lookback, new MesWinData(1920.0f, 1000.0f, 1542.0f, 900.0f, 0.0f, -5.0f,  1.28f, 0.00f, 42, "LibreBaskerville-Regular SDF") },
            { MesWinType.Default_, new MesWinData(1920.0f, 300.0f,  1600.0f, 259.0f, -358.0f, -5.0f,  1.28f, 0.00f, 42, "LibreBaskerville-Regular SDF") },
            { MesWinType.Full____, new MesWinData(1920.0f, 1080.0f, 1900.0f,1080.0f, 0.0f, -5.0f,  1.28f, 0.00f, 42, "LibreBaskerville-Regular SDF") },
            { MesWinType.SS______, new MesWinData(1920.0f, 1080.0f, 1664.0f, 980.0f, 0.0f, -5.0f,  1.08f, 0.00f, 42, "LibreBaskerville-Regular SDF") },
            { MesWinType.Letter__, new MesWinData(1920.0f, 1080.0f,  980.0f, 680.0f, 0.0f, -5.0f,  0.81f, 0.00f, 44, "OvertheRainbow SDF") },
        };

        private static readonly Dictionary<MesWinType, NameTagData> nametag_setting_en = new Dictionary<MesWinType, NameTagData>() {
            { MesWinType.Default_, new NameTagData(550.0f, -75.3f, 0.0f, 40, "NotoSerif-Regular SDF") },
        };

        /// <summary>
        /// Shared across all calls and starts at Default_. It is set only by MessageWindowSetSize
        /// and read by GetCurrentDefaultFontSize, so the reported font size follows the last
        /// accepted margin.
        /// </summary>
        static MesWinType current_type = MesWinType.Default_;

		/// <summary>
		/// Example: with current_type Default_, this returns 44 when LANG_EN is off and 42 when it
		/// is on.
		/// </summary>
		public static int GetCurrentDefaultFontSize() {
			Dictionary<MesWinType, MesWinData> m = (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN) ? meswin_setting_en : meswin_setting_jp);
            return m[current_type].font_size;
		}

        /// <summary>
        /// Looks up both windows by GameObject name on each call. "MessageWindow" and
        /// "SpeakerWindow", each with "Text" and "Image" children, must exist in the scene.
        /// </summary>
        public static void MessageWindowSetSize(int margint = 420) {
            
            var MessageWindow = GameObject.Find("MessageWindow");
            RectTransform window_rect = MessageWindow.GetComponent<RectTransform>();
            var text_obj = MessageWindow.transform.Find("Text");
            TextMeshProUGUI text_mesh = text_obj.GetComponent<TextMeshProUGUI>();
            RectTransform txt_rect = text_mesh.GetComponent<RectTransform>();
            var mes_win_trans_obj = MessageWindow.transform.Find("Image");
            Image img             = mes_win_trans_obj.GetComponent<Image>();
            RectTransform img_rect= img.GetComponent<RectTransform>();

            var SpeakerWindow = GameObject.Find("SpeakerWindow");
            var nametag_trans_obj = SpeakerWindow.transform.Find("Text");
            TextMeshProUGUI nametag_mesh = nametag_trans_obj.GetComponent<TextMeshProUGUI>();
            RectTransform nametag_rect = nametag_mesh.GetComponent<RectTransform>();
            var nametag_image_trans_obj = SpeakerWindow.transform.Find("Image");
            Image nametag_img           = nametag_image_trans_obj.GetComponent<Image>();
            RectTransform nametag_img_rect= nametag_img.GetComponent<RectTransform>();

            Dictionary<MesWinType, MesWinData> mes_win_setting = (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN) ? meswin_setting_en : meswin_setting_jp);
			Dictionary<MesWinType, NameTagData> mes_win_nametag_setting = (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN) ? nametag_setting_en : nametag_setting_jp);
            // Margin examples: 70 or 120 select Lookback; 395, 420 or 424 select Default_; 180
            // selects Letter__. Any other value under 280, such as 100, selects Full____, and
            // exactly 280 selects SS______.
            switch (margint) {
                case 70:
                case 120:
                    current_type = MesWinType.Lookback;
                    break;
                case 424:
                case 420:
				case 395://顔表示
                    {
						current_type = MesWinType.Default_;
                    }
                    break;
                case 180:
                    current_type = MesWinType.Letter__;
                    break;
                default:
                    if (margint < 280) {
						{
	                    	current_type = MesWinType.Full____;
						}
                    } else if (margint == 280) {
						current_type = MesWinType.SS______;
                    } else {
                        // Any other margin above 280, for example 300, returns here and leaves
                        // current_type and every layout unchanged.
                        return;
                    }
                    break;
            }
			MesWinData current_data = mes_win_setting[current_type];
			//フォントデータの切り替えと設定
            if (text_mesh.font.name != current_data.font_name) {
                text_mesh.font = (TMP_FontAsset)Resources.Load("Font/" + current_data.font_name);
            }
            window_rect.sizeDelta = new Vector2(current_data.width, current_data.height);
            window_rect.SetLocalPositionY(current_data.pos_y);
            txt_rect.sizeDelta = new Vector2(current_data.text_width, current_data.text_height);
            txt_rect.SetLocalPositionY(current_data.text_pos_y);
            // Resets any horizontal shift that SetFaceDispMode applied earlier. For Default_ it
            // may be set again below.
            txt_rect.SetLocalPositionX(0.0f);
            text_mesh.GetComponent<TextMeshProUGUI>().lineSpacing = current_data.line_spacing;
            text_mesh.GetComponent<TextMeshProUGUI>().characterSpacing = current_data.letter_spacing;

			//名前ウィンドウのフォントデータの切り替えと設定
			NameTagData current_nametag_data = mes_win_nametag_setting[MesWinType.Default_];
            nametag_mesh.GetComponent<TextMeshProUGUI>().fontSize = current_nametag_data.font_size;
            nametag_mesh.GetComponent<TextMeshProUGUI>().characterSpacing = current_nametag_data.letter_spacing;
            if (nametag_mesh.font.name != current_nametag_data.font_name) {
                nametag_mesh.font = (TMP_FontAsset)Resources.Load("Font/" + current_nametag_data.font_name);
            }
            nametag_rect.SetLocalPositionY(current_nametag_data.text_pos_y);
            nametag_rect.sizeDelta = new Vector2(current_nametag_data.text_width, 200.0f);

            if(current_type == MesWinType.Default_){
                // Reapplies the narrowed text area if the face image is currently shown, because
                // the lines above have just restored the full width and zero shift.
                SetFaceDispMode(GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().GetFaceImageCtrl().IsDisp());
                
            }

            // Done last so the background image takes the window's final size and position.
            img_rect.sizeDelta = window_rect.sizeDelta;
            img_rect.position  = window_rect.position;
        }
			/// <summary>
			/// Always works from the Default_ preset, whatever current_type holds. With a face
			/// shown, the text area is 100 narrower and moved 50 to the left. For example, the
			/// Japanese default width of 1540 becomes 1440 at x -50, and without a face it stays
			/// 1540 at x 0.
			/// </summary>
			public static void SetFaceDispMode(bool is_face_on)
			{
			Dictionary<MesWinType, MesWinData> mes_win_setting = (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN) ? meswin_setting_en : meswin_setting_jp);
			Dictionary<MesWinType, NameTagData> mes_win_nametag_setting = (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN) ? nametag_setting_en : nametag_setting_jp);
			var MessageWindow = GameObject.Find("MessageWindow");
            RectTransform window_rect = MessageWindow.GetComponent<RectTransform>();
			MesWinData defData = mes_win_setting[MesWinType.Default_];

            var mes_win_trans_obj = MessageWindow.transform.Find("Image");
            Image img             = mes_win_trans_obj.GetComponent<Image>();
            RectTransform img_rect= img.GetComponent<RectTransform>();

            var text_obj = MessageWindow.transform.Find("Text");
            TextMeshProUGUI text_mesh = text_obj.GetComponent<TextMeshProUGUI>();
            RectTransform txt_rect = text_mesh.GetComponent<RectTransform>();
			// The height stays the Default_ text_height in both modes; only the width changes.
			txt_rect.sizeDelta = new Vector2(is_face_on ? defData.text_width - 100.0f : defData.text_width, defData.text_height);
			txt_rect.SetLocalPositionX(is_face_on ? -50 : 0);

            // Keeps the background image matched to the window, as at the end of
            // MessageWindowSetSize.
            img_rect.sizeDelta = window_rect.sizeDelta;
            img_rect.position  = window_rect.position;
		}
	}
}
