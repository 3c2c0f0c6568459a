/*
 * Tracks an event's character portraits by name and lays out the displayed ones in left-to-right
 * slots. A character counts as displayed when its LayerID is zero or more. Its PosOrder is its
 * slot, which sortByPosOrder renumbers to 1..n, and getCenterX turns a slot and a count into the x
 * position that getAlignedX and AlignAnimation use. setNewPosX gives a character a fractional
 * order and then renumbers everyone, so a new placement squeezes in between existing ones.
 * Serialize saves and restores the displayed characters, and CharaInterpolation evaluates a chain
 * of eased segments over time.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace MyApplication.Event
{
	/// <summary>
	/// キャラ立ち絵を管理するクラス、立ち絵は立ち位置ごとにX座標が決められている
	/// </summary>
	class CharLayers
	{
		/// <summary>
		/// Keyed by character name and holds both displayed and hidden characters. getCharaList
		/// hands out this same instance, so changes made through it affect this class.
		/// </summary>
		private Dictionary<string, CharData> chars = new Dictionary<string, CharData>();

		public CharLayers()
		{
		}
		
		/// <summary>
		/// キャラ名と立ち絵データの対応テーブルを返す。キーにキャラ名を、値に立ち絵データを返す
		/// </summary>
		/// <returns>キャラ名と立ち絵データの対応テーブル</returns>
		public Dictionary<string, CharData> getCharaList()
		{
			return chars;
		}
		
		public bool isExist(string name)
		{
			return chars.ContainsKey(name);
		}

		public bool isEternal(string name)
		{
			if ( !isExist( name ) )
			{
				return false;
			}

			return chars[name].isEternal();
		}
		/// <summary>
		/// Scans 0 to 99 and returns the first value that no character's LayerID uses, or -1 when
		/// all 100 are taken; negative LayerIDs never block a slot.
		/// </summary>
		public int getFreeLayerID()
		{
			// layer idが空いている番号のうち最も小さいものを返す
			for (int i = 0; i < 100; i++ )
			{
				bool is_used = false;
				foreach (KeyValuePair<string, CharData> x in chars)
				{
					if (x.Value.LayerID == i )
					{
						is_used = true;
					}
				}

				if ( !is_used )
				{
					return i;
				}
			}

			return -1;
		}

		public CharData getCharData( string name )
		{
			if ( chars.ContainsKey( name ) )
			{
				return chars[name];
			}
			return null;
		}
		
		/// <summary>
		/// A name that is already present is left untouched, so its original eternal flag is kept.
		/// </summary>
		public void addChar( string name, bool eternal = false)
		{
			if ( isExist( name ) == true )
			{
				return;
			}
			
			chars[name] = new CharData(name, eternal);
		}
		
		public void delChar(string name, bool force = false)
		{
			if ( !isExist( name ) )
			{
				return;
			}

			// 非永続キャラ以外は無視する
			if ( !force && isEternal( name ) )
			{
				return;
			}
			
			chars.Remove(name);
		}
		
		public void delAllChar()
		{
			chars.Clear();
		}
		
		/// <summary>
		/// 立ち絵登場位置のx座標を取得する
		/// </summary>
		/// <remarks>
		/// 立ち絵登場位置のx座標は、スクリーン下部を4等分したものを、画面外から順に、1分の1, 2分の1, ... とし、
		/// 立ち絵が何人いるかによっては立ち絵登録位置の幅が狭くなる、という仕組みになっている。
		/// </remarks>
		/// <param name="idx">立ち絵の番号、画面外左を意味する0から、画面外右を意味する立ち絵の数+1までの値を指定する</param>
		/// <param name="count">立ち絵が何人いるか</param>
		/// <returns>x座標の値</returns>
		private float getCenterX(float idx, int count)
		{
            // Slot idx out of count maps to W·(4·idx−1)/(4·count+2), where W is base_resolution_x.
            // With one character, slot 1 gives W·3/6, the middle of the screen; with two
            // characters, slots 1 and 2 give 0.3W and 0.7W.
            return NovelUtil.base_resolution_x * (4 * idx - 1.0f) / (4 * count + 2);
		}
		
		/// <summary>
		/// x座標から立ち絵の番号を算出する。
		/// やっていることはgetCenterXの逆の計算をしているだけ。
		/// </summary>
		/// <param name="curx">現在のx座標</param>
		/// <param name="count">現在画面表示している立ち絵の数</param>
		/// <returns>立ち絵の番号</returns>
		private float getCharIndex(float curx, int count)
		{
			// Solves x = W·(4·i−1)/(4·c+2) for i. The result is fractional when x lies between
			// slots, which the "n/m" branch of setNewPosX relies on.
			return (curx / NovelUtil.base_resolution_x * (4 * count + 2) + 1.0f) / 4.0f;
		}
		
		/// <summary>
		/// 指定立ち絵の、align状態でのＸ座標を取得する
		/// </summary>
		/// <param name="charadata">立ち絵のデータ</param>
		/// <returns>Ｘ座標</returns>
		public float getAlignedX(CharData charadata)
		{
			if ( charadata == null )
			{
				return 0.0f;
			}

			// A pinned character keeps its current x and ignores the slot layout.
			if ( charadata.Pinned )
			{
				return charadata.LastposX.Vector.x;
			}
			
			List<CharData> contents = getDispChars();
			float idx = charadata.PosOrder;
			float ipos = getCenterX(idx, contents.Count);
			// Shifts to an origin at the screen center and truncates toward zero, so a lone
			// character lands at 0 plus its base InitPos.x. The pose_data entry "base" must exist.
			int centerx = (int)(ipos - NovelUtil.base_resolution_x / 2.0f);
			float chariposx = centerx + charadata.pose_data["base"].InitPos.x;
			return chariposx;
		}

		public float getAlignedY(CharData charadata)
		{
			if ( charadata == null )
			{
				return 0.0f;
			}
			return charadata.pose_data["base"].InitPos.y;
		}
		
		/// <summary>
		/// 表示中の立ち絵のリストを返す
		/// </summary>
		/// <returns>表示中の立ち絵のリスト</returns>
		public List<CharData> getDispChars()
		{
			List<CharData> ret = new List<CharData>();
			foreach ( KeyValuePair<string, CharData> chara in chars )
			{
				// Only characters with a LayerID of zero or more count toward slots and saves.
				if ( chara.Value.LayerID >= 0 )
				{
					ret.Add(chara.Value);
				}
			}
			return ret;
		}

		internal void Serialize( BinarySerializer serializer )
		{
			// セーブ時/ロード開始時の立ち絵のリスト
			List<CharData> buf = getDispChars();

			// 配列数
			int charanum = buf.Count;
			serializer.Serialize(ref charanum);

			// ロード
			if ( serializer.IsLoad )
			{
				for ( int i = 0; i < charanum; i++ )
				{
					string name = string.Empty;
					string group = string.Empty;
					string motionname = string.Empty;
					int layerid = 0;											// 立ち絵のレイヤーＩＤ
					bool fliplr = false;
					float posorder = 0.0f;
					float lastpos = 0.0f;
					Vector2 relpos = new Vector2();
					Vector2 relposoffset = new Vector2();
					Vector2 initposoffset = new Vector2();
					Vector3 ceil_color = Vector3.one;
					Vector3 gamma = Vector3.one;
					int opacity = 0;
					
					serializer.Serialize(ref name);
					serializer.Serialize(ref group);
					serializer.Serialize(ref motionname);
					serializer.Serialize(ref layerid);
					serializer.Serialize(ref fliplr);
					serializer.Serialize(ref posorder);
					serializer.Serialize(ref lastpos);
					serializer.Serialize(ref relpos);
					serializer.Serialize(ref relposoffset);
					serializer.Serialize(ref initposoffset);
					serializer.Serialize(ref opacity);
					// Older saves lack these two fields, so on load they keep their Vector3.one
					// defaults, which gives a white ceil color.
					if ( serializer.VersionCode >= EventScriptSaveData.GAMEDATA_VER_DEV_04 )
					{
						serializer.Serialize(ref ceil_color);
						serializer.Serialize(ref gamma);
					}
					
					// Loading only updates existing entries: the chars indexer throws if name was
					// not added before Serialize runs.
					chars[name].Storage = group;
					chars[name].LayerID = layerid;
					chars[name].Fliplr = fliplr;
					chars[name].MotionName = motionname;
					chars[name].MotionTime = 10000.0f;
					chars[name].PosOrder = posorder;
					chars[name].LastposX.Vector = new Vector2(lastpos, 0.0f);
					chars[name].Relpos = relpos;
					// The stored offset is applied with a move time of zero, and its components
					// are truncated to int.
					chars[name].SetRelPosOffset((int)relposoffset.x, (int)relposoffset.y, 0.0f, 1.0f, null);
					chars[name].InitPosOffset = initposoffset;
					chars[name].Opacity = opacity;
					chars[name].CeilColor = new Color(ceil_color.x, ceil_color.y, ceil_color.z);
					chars[name].Gamma = gamma;
					int motion_num = 0;
					serializer.Serialize(ref motion_num);
					for ( int j = 0; j < motion_num; j++ )
					{
						string motion_name = string.Empty;
						Vector2 initpos = new Vector2();
						Vector4 coordinate = new Vector4();
						serializer.Serialize(ref motion_name);
						// initpos is read so the stream stays in step with the save branch, which
						// writes it for every motion.
						serializer.Serialize(ref initpos);
						serializer.Serialize(ref coordinate);

						// A missing pose is created so the saved coordinate has somewhere to go.
						if ( !chars[name].pose_data.ContainsKey( motion_name ) )
						{
							chars[name].pose_data.Add( motion_name, new CharData.PoseData() );
						}
						chars[name].pose_data[motion_name].Coordinate = coordinate;
					}
				}
			}
			// セーブ
			else
			{
				for ( int i = 0; i < charanum; i++ )
				{
					string name = buf[i].Name;
					string group = buf[i].Storage;
					string motionname = buf[i].MotionName;
					int layerid = buf[i].LayerID;											// 立ち絵のレイヤーＩＤ
					bool fliplr = buf[i].Fliplr;
					float posorder = buf[i].PosOrder;
					// The target of any running move is saved rather than the current position.
					float lastpos = buf[i].LastposX.TargetVector.x;
					Vector2 relpos = buf[i].Relpos;
					Vector2 relposoffset = buf[i].RelposOffsetTarget;
					Vector2 initposoffset = buf[i].InitPosOffset;
					int opacity = buf[i].Opacity;
					Vector3 ceil_color = new Vector3( buf[i].CeilColor.r, buf[i].CeilColor.g, buf[i].CeilColor.b );
					Vector3 gamma = buf[i].Gamma;
					
					// The field order here must match the load branch exactly; ceil_color and
					// gamma are always written, and the load branch checks the version before
					// reading them.
					serializer.Serialize(ref name);
					serializer.Serialize(ref group);
					serializer.Serialize(ref motionname);
					serializer.Serialize(ref layerid);
					serializer.Serialize(ref fliplr);
					serializer.Serialize(ref posorder);
					serializer.Serialize(ref lastpos);
					serializer.Serialize(ref relpos);
					serializer.Serialize(ref relposoffset);
					serializer.Serialize(ref initposoffset);
					serializer.Serialize(ref opacity);
					serializer.Serialize(ref ceil_color);
					serializer.Serialize(ref gamma);
					
					int motion_num = chars[name].pose_data.Count;
					serializer.Serialize(ref motion_num);
					foreach ( KeyValuePair<string, CharData.PoseData> kv in chars[name].pose_data )
					{
						string motion_name = kv.Key;
						Vector2 initpos = kv.Value.InitPos;
						Vector4 coordinate = kv.Value.Coordinate;
						serializer.Serialize(ref motion_name);
						serializer.Serialize(ref initpos);
						serializer.Serialize(ref coordinate);
					}
				}
			}
		}

		/// <summary>
		/// 立ち絵をcharadataのalignXまでスライドさせる
		/// </summary>
		/// <param name="chara_data">立ち絵のデータクラス</param>
		/// <param name="relx">それの分の量、オフセットさせる</param>
		/// <param name="movetime">スライドにかける秒数を指定する</param>
		/// <param name="alignaccel">スライドの緩急のパラメータを指定する</param>
		/// <param name="motion_data_list">画像情報を取得できる辞書</param>
		internal void AlignAnimation( CharData chara_data, int relx, float movetime, float alignaccel, Dictionary<string, LayerMotionData> motion_data_list )
		{
			// The x position and the relative offset start together with the same time and easing,
			// so they move in step.
			float aligned_x = getAlignedX( chara_data );
			chara_data.LastposX.RequestMove( aligned_x, 0.0f, movetime, alignaccel, false );
			chara_data.SetRelPosOffset( relx, 0, movetime, alignaccel, motion_data_list );
		}
		
		public void setNewPosX( string name, string pos = "")
		{
			float idx = 0;
			// name must exist, because getCharData returns null for unknown names and reading
			// data.LayerID would then throw.
			CharData data = getCharData(name);
			int layerid = data.LayerID;
			if (layerid < 0)
			{
				return;
			}
			float posorder = data.PosOrder;
			if (pos == string.Empty && posorder >= 0)
			{
				// posが指定されていない＋すでに点いている
				return;
			}
			
			if (pos == "left")
			{
				// idxは左から数えて
				idx = 0;
			}
			else if (pos == "center")
			{
				// idxは左から数えて
				// 奇数人なら中央に表示
				// 偶数人なら中央手前に表示
				var disp_chars = getDispChars();
				// Half the count, plus 0.6 when the character already sits in the left half and
				// minus 0.4 otherwise, sorts it between two others, so after renumbering it takes
				// the middle slot (the left one of the two for an even count) instead of tying.
				idx = disp_chars.Count / 2f;
				// With three characters on screen, one in slot 1 gets 1.5+0.6=2.1 and one in slot
				// 3 gets 1.5−0.4=1.1. Either value sorts between the other two characters, so the
				// character becomes slot 2.
				if ( 1.0f <= posorder && posorder <= disp_chars.Count / 2f )
				{
					idx += 0.6f;
				}
				else
				{
					idx -= 0.4f;
				}
			}
			else if (pos == "right" || pos == string.Empty)
			{
				// 255 sorts after every renumbered order 1..n while fewer than 255 characters are
				// shown, so the character ends up rightmost; "left" works the same way with 0.
				idx = 255;
			}
			else
			{
				// "n/m"形式の場合は、m人表示時のn番目の位置に合わせる
				if ( pos.IndexOf( '/' ) != -1 )
				{
					string[] poses = pos.Split( '/' );
					int num_chara = getDispChars().Count;
					int chara_idx;
					int.TryParse( poses[0], out chara_idx );
					int all_num;
					int.TryParse( poses[1], out all_num );
					
					float aligned_center = getCenterX( chara_idx, all_num );
					// Example: "1/2" with three characters shown gives an aligned_center of 0.3W
					// and an order of (0.3·14+1)/4 = 1.3, which sorts the character between the
					// current slots.
					data.PosOrder = getCharIndex( aligned_center, num_chara );
					sortByPosOrder();
					idx = data.PosOrder;
					float now_center = getCenterX(idx, num_chara);
					Vector2 rel_pos = data.Relpos;
					// After renumbering, the gap between the wanted x and the x of its new slot is
					// stored in Relpos.x, truncated to int, so the character appears at the n/m
					// position. This branch returns before the final PosOrder assignment.
					rel_pos.x = (int)(aligned_center - now_center);
					data.Relpos = rel_pos;
					return;
				}
				
				// A plain number is used as a fractional order, so "1.5" slips in between slots 1
				// and 2.
				if ( !float.TryParse( pos, out idx ) )
				{
					// instanceの指定値が文字列等だった場合は右に追加とする
					idx = 255;
				}
			}
			
			data.PosOrder = idx;
			sortByPosOrder();
		}
		
		public void sortByPosOrder()
		{
			List<CharData> contents = getDispChars();
			contents.Sort(delegate(CharData lhs, CharData rhs)
			{
				// Differences within 0.001 count as equal, and List.Sort is unstable, so such ties
				// may come out in either order.
				if ( (lhs.PosOrder - rhs.PosOrder) > 0.001f )
				{
					return 1;
				}
				
				if ( (lhs.PosOrder - rhs.PosOrder) < -0.001f )
				{
					return -1;
				}
				
				return 0;
			}
			);

			for ( int i = 0; i < contents.Count; i++ )
			{
				contents[i].PosOrder = i + 1;
			}
		}
	}
	
	// チャットの立ち絵登・退場を緩急付きで表現するクラス
	public class CharaInterpolation 
	{
		/// <summary>
		/// Marks the end of one segment: relval is the value at that end, measured from the start
		/// of the path, and reltick is the cumulative time at that end.
		/// </summary>
		private class Vals
		{
			public float relval;
			public float reltick;
			public float accel;
		}
		
		private List<Vals> vals_ = new List<Vals>();
		
		// 端点からの距離、かかる時間、加速度パラメータを渡す
		public void addPath( float relval, float tick, float accel )
		{
			// 始点
			float base_tick = 0.0f;
			if ( vals_.Count > 0 )
			{
				// Ticks are cumulative: adding segments of 1 and 2 seconds stores ends at 1 and 3.
				base_tick = vals_[vals_.Count-1].reltick;
			}
			
			// 終点
			Vals val = new Vals();
			val.relval = relval;
			val.reltick = base_tick + tick;
			val.accel = accel;
			vals_.Add( val );
		}
		
		public float getLastRelVal()
		{
			if ( vals_.Count == 0 )
			{
				return 0.0f;
			}
			return vals_[vals_.Count - 1].relval;
		}
		
		public float getLastRelTick()
		{
			if ( vals_.Count == 0 )
			{
				return 0.0f;
			}
			return vals_[vals_.Count - 1].reltick;
		}
		
		// vals_の中からreltickが含まれる区間のインデックスを返す
		private int getCurrentIdx( float reltick )
		{
			// 負の値が入ったなら0を返す
			
			if ( reltick < 0 )
			{
				return 0;
			}
			
			for ( int i = 0; i < vals_.Count; i++ )
			{
				if ( reltick <= vals_[i].reltick )
				{
					return i;
				}
			}
			return vals_.Count - 1;
		}
		
		/// <summary>
		/// reltickだけ時間が進んでいたとき、相対的な値はいくつになるか返す
		/// </summary>
		/// <param name="reltick">経過時間</param>
		/// <param name="loop_num">パスを繰り返す回数。0なら実質無制限に繰り返す</param>
		/// <returns>相対値</returns>
		public float getCurrentRelVal( float reltick, int loop_num )
		{
			if ( vals_.Count == 0 )
			{
				return 0.0f;
			}

			if ( loop_num == 0 )
			{
				// 無限ループしたくないので、大きな値を取る。
				loop_num = 9999999;
			}

			// Each pass subtracts one full path duration while loops remain. With a 2-second path
			// and reltick 5, loop_num 0 steps through 5, 3, 1, while loop_num 2 stops at 3, and
			// the next check then returns the final value.
			for ( ; reltick > getLastRelTick() && loop_num > 1; loop_num--, reltick -= getLastRelTick() ){}

			if ( reltick > getLastRelTick() )
			{
				return getLastRelVal();
			}

			int i = getCurrentIdx( reltick );
			Vals val = vals_[i];
			
			// 全体の時間と相対値
			float alltick = val.reltick;
			float relval = val.relval;
			
			float base_tick = 0.0f;
			float base_val = 0.0f;
			if ( i != 0 )
			{
				base_tick = vals_[i-1].reltick;
				base_val = vals_[i-1].relval;
				alltick -= base_tick;
				relval -= vals_[i-1].relval;
			}
			
			// Fraction of the way through the current segment, running from 0 to 1 within it.
			float nowtick = ( reltick - base_tick ) / alltick;
			
			// 加速度パラメータを加味してnowtickを計算する
			if ( val.accel > 0.0f )
			{
				// A positive accel eases in: accel 2 at half time gives 0.25.
				nowtick = Mathf.Pow( nowtick, val.accel );
			}
			else if ( val.accel < 0.0f )
			{
				// A negative accel mirrors the curve to ease out: accel −2 at half time gives
				// 1−0.5²=0.75. An accel of zero leaves the motion linear.
				nowtick = 1 - nowtick;
				nowtick = Mathf.Pow( nowtick, -val.accel );
				nowtick = 1 - nowtick;
			}
			
			return nowtick * relval + base_val;
		}
    
	}
}
