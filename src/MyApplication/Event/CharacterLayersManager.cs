/*
 * Keeps every registered character's CharData and turns display, erase, move and motion commands
 * into image updates on the novel page's fore and back layers. Commands change a character's
 * targets (aligned X through DispAlign and DispAlignOne, relative offsets through SetRelPosOffset)
 * and draw through images_rewrite. Most of them end with a cross-fade requested from the
 * NovelPageManager on the NovelSceneRoot object. Update must run each frame: it advances every
 * character's interpolation and repositions the images while anything moves. Times from commands
 * are stored in milliseconds and divided by 1000 where interpolators and the cross-fade take
 * seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace MyApplication.Event
{
    public class CharacterLayersManager
    {
        // キャラの位置合わせ方法
        private enum DispAlignType
        {
            simultaneous = 0,
            before,
            after,
            no
        }
        private DispAlignType dispalign_type = DispAlignType.simultaneous;

        /// <summary>
        /// Holds all characters, shown or not; shown ones have a LayerID other than -1.
        /// </summary>
        private CharLayers chara_datas = new CharLayers();

        /// <summary>
        /// transtime_ and aligntime_ are in milliseconds; alignaccel_ goes to CharaInterpolation
        /// unchanged.
        /// </summary>
        private int transtime_ = 300;
        private int aligntime_ = 300;
        private float alignaccel_ = -2f;

        /// <summary>
        /// Image slots per character: 0 is CharaBody, 1 is CharaFace, 2 and 3 are CharaParts2 and
        /// CharaParts3.
        /// </summary>
        private static int PARTS_NUM = 4;

        private int popdownceil = 170;
        /// <summary>
        /// A grey of 170/255 (about 0.67) per channel, used by PopDown.
        /// </summary>
        private static Color popdowncolor = new Color((float)170/255f, (float)170/255f, (float)170/255f);

        /// <summary>
        /// Motion definitions by name; the first registration of a name wins (see AddMotionData).
        /// </summary>
        private Dictionary<string, LayerMotionData> motion_data_list = new Dictionary<string, LayerMotionData>();

        public void OnGUI()
        {
            Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
            foreach (KeyValuePair<string, CharData> c in chara_list)
            {
                c.Value.OnGUI() ;
            }
        }

        private void Start()
        {
        }

        public CharacterLayersManager()
        {
        }

        /// <summary>
        /// Only moves images: with set_position_only, images_rewrite repositions existing layers on
        /// both pages without reloading sprites or colours. It runs for any character whose
        /// CharData.Update reported a change, hidden ones included.
        /// </summary>
        public void Update()
        {
            Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
            foreach (KeyValuePair<string, CharData> c in chara_list)
            {
                // キャラクターの位置変更処理
                bool moving = c.Value.Update(motion_data_list, aligntime_, alignaccel_);
                // 位置変更中は毎フレーム画像更新
                if(moving)
                {
                    images_rewrite(c.Value, true, false, true);
                    images_rewrite(c.Value, false, false, true);
                }
            }
        }

        /// <summary>
        /// dispalign must match an enum name exactly ("simultaneous", "before", "after" or "no").
        /// Any other string leaves the current mode unchanged, while the three times are still
        /// replaced.
        /// </summary>
        public void char_setopt(string dispalign, int transtime, int aligntime, float alignaccel)
        {
            transtime_ = transtime;
            aligntime_ = aligntime;
            alignaccel_ = alignaccel;

            foreach (DispAlignType dt in Enum.GetValues(typeof(DispAlignType)))
            {
                if (dt.ToString() == dispalign)
                {
                    dispalign_type = dt;
                }
            }
        }

        public bool IsContainsChar(string name)
        {
            return !(chara_datas.getCharData(name) == null);
        }

        public void CharaTrans()
        {
            CharaTrans(transtime_);
        }

        /// <summary>
        /// transtime is the cross-fade length in milliseconds.
        /// </summary>
        public void CharaTrans(int transtime)
        {
            // Looked up by name on every call, so the scene must contain NovelSceneRoot with a
            // NovelPageManager.
            NovelPageManager novel_page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
            novel_page_manager.RequestCrossFadeTransition((float)transtime / 1000f);
        }

        /// <summary>
        /// Shows or updates one character. On first display it resets state and takes a free layer;
        /// then it applies colour and flip, records the horizontal position key, handles entrance
        /// or init-offset moves, draws the images, and ends with a cross-fade or a back-page
        /// placement. name must already be registered through char_reg with a "base" pose, because
        /// both are read directly.
        /// </summary>
        public void CharaDisp(string name, string storage, string posx, int opacity, bool page_is_fore, bool override_initpos, Vector2 initpos, bool trans_flag, bool fliplr, string from, Color in_color, Vector3 gamma)
        {
            CharData new_chara = chara_datas.getCharData(name);

            bool is_first_disp = false;
            // LayerID -1 marks a hidden character, so this block runs on first display and after
            // any erase.
            if (new_chara.LayerID == -1)
            {
                new_chara.PosOrder = -1f;
                new_chara.LayerID = chara_datas.getFreeLayerID();
                // Relpos assignment has zero move time, so any earlier offset is cleared at once.
                new_chara.Relpos = Vector2.zero;
                new_chara.InitPosOffset = Vector2.zero;
                is_first_disp = true;
                new_chara.Pinned = false;
                new_chara.MotionName = String.Empty;

                // Reset makes the next RequestMove on these vectors place them without sliding
                // from an old position.
                new_chara.LastposX.Reset();
                new_chara.DispPos.Reset();

                new_chara.Opacity = opacity;

                // With no free layer, the character stays hidden and the command ends after the
                // reset.
                if (new_chara.LayerID == -1)
                {
                    return;
                }
            }

            new_chara.CeilColor = in_color;
            new_chara.Gamma = gamma;
            new_chara.Fliplr = fliplr;

            // 位置を追加
            chara_datas.setNewPosX(name, posx);

            NovelPageManager novel_page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();

            string[] storage_split = storage.Split(' ');
            CharData.PoseData base_pose = new_chara.pose_data["base"];

            // Entrance handling runs only when an init-offset override or a from direction is
            // given.
            if (override_initpos || from != String.Empty)
            {
                if (is_first_disp)
                {
                    // キャラクターの初期位置にoffset設定
                    new_chara.InitPosOffset = initpos;

                    // 新規登場かつ、override or fromがあって場合移動処理を加える
                    switch (from)
                    {
                        // 左から出現
                        case "left":
                            // 左の画面外まで一瞬で移動してから移動開始
                            new_chara.SetRelPosOffset(-800, 0, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            // SetRelPosOffset snaps relpos to its target before each request, so
                            // this second call starts at the off-screen target set by the first
                            // and slides back to the offset. Example: from "left" with aligntime_
                            // 300 starts the character 800 units left of its offset and slides it
                            // in over 0.3 s.
                            new_chara.SetRelPosOffset(0, 0, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            break;
                        case "right":
                            new_chara.SetRelPosOffset(800, 0, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            new_chara.SetRelPosOffset(0, 0, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            break;
                        case "bottom":
                            new_chara.SetRelPosOffset(0, 600, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            new_chara.SetRelPosOffset(0, 0, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            break;
                        case "top":
                            new_chara.SetRelPosOffset(0, -600, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            new_chara.SetRelPosOffset(0, 0, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                            break;
                        default:
                            // Unknown or empty from: both calls use zero time, so the character
                            // appears at its init offset without sliding.
                            new_chara.SetRelPosOffset(0, 0, 0, alignaccel_, motion_data_list);
                            new_chara.SetRelPosOffset(0, 0, 0, alignaccel_, motion_data_list);
                            break;
                    }
                }
                else
                {
                    // 以前のInitPosOffsetからの差分ベクトルを求める
                    Vector2 prev_initpos_offset = new_chara.InitPosOffset;
                    // The diff recovers the relx and rely last passed to SetRelPosOffset by
                    // removing the old offset (and adding back the base initial Y), so the
                    // relative offset survives the change of init offset. Example: old offset
                    // (10,0) and target x 30 give diff_x 20; with the new offset (50,0) the new
                    // target x is 70.
                    float diff_x = new_chara.RelposOffsetTarget.x - prev_initpos_offset.x;
                    float diff_y = new_chara.RelposOffsetTarget.y + new_chara.pose_data["base"].InitPos.y - prev_initpos_offset.y;


                    // キャラクターの初期位置にoffset設定
                    new_chara.InitPosOffset = initpos;

                    new_chara.SetRelPosOffset(diff_x, diff_y, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);
                }
            }


            // chara_fileの設定
            new_chara.Storage = storage;
            
            // ページに描画していく
            if (dispalign_type != DispAlignType.no)
            {
                // On a back-page first display, the newcomer is placed at its aligned X at once
                // (no_align_flag) before everyone is realigned, so it does not slide from X 0.
                if (!page_is_fore && is_first_disp)
                {
                    DispAlignOne(new_chara, page_is_fore, false, false, true);
                }
                DispAlign(page_is_fore);
            }
            else if (is_first_disp)
            {
                DispAlignOne(new_chara, page_is_fore, false);
            }

            Color ceil_color = in_color;
            // images_rewrite replaces this alpha with the stored Opacity, which is set only on
            // first display.
            ceil_color.a = (float)opacity / 255f;

            // A fore-page command draws both pages so they match; a back-page command draws only
            // the back page.
            if (page_is_fore)
            {
                images_rewrite(new_chara, true, is_first_disp, false, true, ceil_color);
                images_rewrite(new_chara, false, is_first_disp, false, true, ceil_color);
            }
            else
            {
                images_rewrite(new_chara, false, is_first_disp, false, true, ceil_color);
            }

            //ページの入れ替え
            int temp_aligntime = aligntime_;
            // aligntime_ is held at 0 for the rest of this method, so the alignment calls below
            // snap instead of animating; it is restored at the end.
            aligntime_ = 0;
            if (trans_flag)
            {
                // Skipped when a from direction is set, because a zero-time DispAlignOne would
                // retarget disp_pos at once and cut the entrance slide short.
                if (is_first_disp && from == String.Empty)
                {
                    DispAlignOne(new_chara, false, false);
                }
                CharaTrans(transtime_);
            }
            else if (is_first_disp)
            {
                DispAlignOne(new_chara, false, true);
            }
            else if (dispalign_type != DispAlignType.simultaneous && dispalign_type != DispAlignType.no)
            {
                // before and after modes realign the back page here with zero time.
                DispAlign(false, true);
            }
            aligntime_ = temp_aligntime;
        }

        /// <summary>
        /// Ignored for unknown or hidden characters.
        /// </summary>
        public void SetPinnedFlag(string name, bool pinned)
        {
            CharData char_data = chara_datas.getCharData(name);
            if (char_data != null && char_data.LayerID != -1)
            {
                char_data.Pinned = pinned;
            }
        }

        /// <summary>
        /// Maps the space-separated Storage names onto the part slots in order. It either loads
        /// sprites, position and colour (the default) or only moves existing layers
        /// (set_position_only). Example: Storage "body face - acc" for Name "A" loads A_body into
        /// CharaBody and A_face into CharaFace, hides CharaParts2 and loads A_acc into CharaParts3;
        /// names past the fourth are ignored, and "-" or an empty token hides its slot.
        /// </summary>
        private void images_rewrite(CharData chara_data, bool page_is_fore, bool first_flag, bool set_position_only = false, bool set_sort_upper = false, Color? color = null)
        {
            string[] storage = chara_data.Storage.Split(' ');
            int parts_id = 0;
            // 座標取得用画像として先頭の画像名を使用
            string ceil_name = chara_data.Storage.Split(' ')[0];

            // In position-only mode, the body sprite now on the page is used instead, with the
            // "Name_" prefix and "(Clone)" stripped, so the offset follows the body actually
            // shown.
            if (set_position_only)
            {
                NovelPageManager novel_page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
                GameObject page = null;
                if (page_is_fore)
                {
                    page = novel_page_manager.GetForePage();
                }
                else
                {
                    page = novel_page_manager.GetBackPage();
                }

                string target_body_name = "CharaBody_" + chara_data.Name;
                Transform body_trans = page.transform.Find(target_body_name);

                if (body_trans)
                {
                    ceil_name = body_trans.GetComponent<Image>().sprite.name.Replace(chara_data.Name + "_", String.Empty).Replace("(Clone)", string.Empty);
                }
            }

            // Y座標は body 画像のものを利用する
            CharaYOffsetDataManager.YOffsetData yoffset_data = SingletonMonoBehaviour<CharaYOffsetDataManager>.Instance.FindData(chara_data.Name, ceil_name);
            float yoffset = yoffset_data != null ? yoffset_data.yoffset : 0f;
            // With use_initpos_y, the table's default initial Y is swapped for the character's
            // current drawn Y.
            if (yoffset_data != null && yoffset_data.use_initpos_y)
            {
                yoffset -= SingletonMonoBehaviour<CharaYOffsetDataManager>.Instance.FindData(chara_data.Name, ceil_name).default_initpos_y;
                yoffset += chara_data.DispPos.Vector.y;
            }

            foreach (string s in storage)
            {
                if (parts_id >= PARTS_NUM)
                {
                    // これ以上のパーツは登録できない。
                    break;
                }

                string layer_name = parts_id == 0 ? "CharaBody" : parts_id == 1 ? "CharaFace" : "CharaParts" + parts_id;
                if (s != "-" && s != String.Empty)
                {
                    string ceil_name_temp = chara_data.Name + "_" + s;

                    // Y座標を計算
                    Vector2 dispPos;

                    if (dispalign_type == DispAlignType.no && !first_flag)
                    {
                        dispPos = new Vector2(chara_data.DispPos.Vector.x, -chara_datas.getAlignedY(chara_data) - yoffset);
                    }
                    else
                    {
                        dispPos = new Vector2(chara_data.DispPos.Vector.x, -chara_datas.getAlignedY(chara_data) - yoffset);
                    }


                    // A playing motion is added on top; its Y is subtracted because the page Y
                    // above is a negated position.
                    if(chara_data.MotionName != String.Empty)
                    {
                        // モーションーーー
                        Vector2 motion_offset = motion_data_list[chara_data.MotionName].GetPosition(chara_data.MotionTime);
                        dispPos.x += motion_offset.x;
                        dispPos.y -= motion_offset.y;
                    }


                    if (!set_position_only)
                    {
                        NovelUtil.StillDispSub(ceil_name_temp, chara_data.Name, page_is_fore ? "fore" : "back", layer_name, true, dispPos, set_sort_upper, chara_data.Fliplr);
                    }
                    else
                    {
                        NovelUtil.StillSetposition(chara_data.Name, page_is_fore ? "fore" : "back", layer_name, true, dispPos);
                    }

                    if (!set_position_only)
                    {
                        // Gamma is passed only when it differs from Vector3.one; otherwise null is
                        // passed.
                        Vector3? gamma = null;
                        if (chara_data.Gamma != Vector3.one)
                        {
                            gamma = chara_data.Gamma;
                        }

                        // Colour order: an explicit colour (from CharaDisp, PopUp or PopDown)
                        // first, then a non-white CeilColor or an Opacity below 255, else none. In
                        // both coloured cases the alpha comes from Opacity; for example, 128 gives
                        // about 0.5.
                        if (color.HasValue)
                        {
                            Color set_color = color.Value;
                            set_color.a = (float)chara_data.Opacity / 255f;
                            NovelUtil.StillSetColor(chara_data.Name, page_is_fore ? "fore" : "back", layer_name, true, set_color, gamma, false);
                        }
                        else if (chara_data.CeilColor != Color.white || chara_data.Opacity != 255)
                        {
                            Color set_color = chara_data.CeilColor;
                            set_color.a = (float)chara_data.Opacity / 255f;
                            NovelUtil.StillSetColor(chara_data.Name, page_is_fore ? "fore" : "back", layer_name, true, set_color, gamma, false);
                        }
                        else
                        {
                            NovelUtil.StillSetColor(chara_data.Name, page_is_fore ? "fore" : "back", layer_name, true, null, gamma, false);
                        }
                    }
                }
                else
                {
                    // パーツIDが飛んでない場合非表示処理
                    NovelUtil.StillHideSub(chara_data.Name, page_is_fore ? "fore" : "back", layer_name);
                }
                parts_id++;
            }
        }


        // aligntime, alignaccel使って描画する
        public void DispAlign(bool page_is_fore, bool for_backpage_align = false, bool force_trans = false)
        {
            List<CharData> list = chara_datas.getDispChars();

            foreach (CharData chara in list)
            {
                DispAlignOne(chara, page_is_fore, for_backpage_align, force_trans, false);
            }
        }

        /// <summary>
        /// On the back page it sets last_pos_x to the aligned X (snapped for no or no_align_flag,
        /// animated for simultaneous) and redraws. On the fore page it always animates last_pos_x
        /// and retargets disp_pos but draws nothing, leaving Update to move the images.
        /// </summary>
        private void DispAlignOne(CharData chara, bool page_is_fore, bool for_backpage_align = false, bool force_trans = false, bool no_align_flag = false)
        {
            if (!page_is_fore)
            {
                var disp = chara.LastposX.Vector;
                // Only X is replaced; Y keeps its current value.
                disp.x = chara_datas.getAlignedX(chara);

                if (dispalign_type == DispAlignType.no || no_align_flag)
                {
                    // Snaps only when the target is more than 0.01 away, so an unchanged alignment
                    // does not stop a running move.
                    if (Mathf.Abs(chara.LastposX.TargetVector.x - disp.x) > 0.01f)
                    {
                        chara.LastposX.Vector = disp;
                    }

                    chara.OnChangeDispPos(0f, alignaccel_);
                }
                else if (dispalign_type == DispAlignType.simultaneous)
                {
                    // The first request makes the current in-between X the new target, and the
                    // second then starts from it, so the move to the aligned X begins where the
                    // character is now rather than at the previous target; Y is driven to 0.
                    chara.LastposX.RequestMove(
                        chara.LastposX.Vector.x,
                        0,
                        (float)aligntime_ / 1000f,
                        alignaccel_);
                    chara.LastposX.RequestMove(
                        chara_datas.getAlignedX(chara),
                        0,
                        (float)aligntime_ / 1000f,
                        alignaccel_);
                    chara.OnChangeDispPos((float)aligntime_ / 1000f, alignaccel_);
                }

                for (int i = 0; i < PARTS_NUM; i++)
                {
                    images_rewrite(chara, page_is_fore, force_trans);
                }
            }
            else
            {
                // Same two-step move as the simultaneous case, done for every mode on the fore
                // page.
                chara.LastposX.RequestMove(
                    chara.LastposX.Vector.x,
                    0,
                    (float)aligntime_ / 1000f,
                    alignaccel_);
                chara.LastposX.RequestMove(
                    chara_datas.getAlignedX(chara),
                    0,
                    (float)aligntime_ / 1000f,
                    alignaccel_);
                chara.OnChangeDispPos((float)aligntime_ / 1000f, alignaccel_);
            }

        }


        /// <summary>
        /// Hides each space-separated name. LayerID -1 frees its layer, the rest are re-sorted and
        /// realigned (unless the mode is no), and its four part layers are hidden on the given
        /// page. A single cross-fade follows the loop, even when no name was erased.
        /// </summary>
        public void CharaErase(string name_str, bool page_is_fore)
        {
            string[] array = name_str.Split(' ');
            foreach (string name in array)
            {
                CharData erase_chara = chara_datas.getCharData(name);


                if (erase_chara == null)
                {
                    // An unknown name is skipped, and the later names are still erased.
                    continue;
                }

                if (erase_chara.LayerID == -1)
                {
                    // 非表示中のキャラを非表示にする場合
                    continue;
                }

                string chara_name = erase_chara.Name;

                // 画像の削除
                erase_chara.LayerID = -1;
                chara_datas.sortByPosOrder();
                if (dispalign_type != DispAlignType.no)
                {
                    DispAlign(page_is_fore);
                }

                for (int i = 0; i < PARTS_NUM; i++)
                {
                    string layer_name = i == 0 ? "CharaBody" : i == 1 ? "CharaFace" : "CharaParts" + i;
                    NovelUtil.StillHideSub(chara_name, page_is_fore ? "fore" : "back", layer_name);
                }

            }

            // ページ入れ替え
            CharaTrans(transtime_);

            return;
        }

        public void CharaEraseMoveAll(string to)
        {
            List<CharData> list = chara_datas.getDispChars();
                
            foreach (CharData chara in list)
            {
                CharaEraseMove(chara.Name, to);
            }
        }

        /// <summary>
        /// Only moves: the character keeps its layer, so a separate erase is needed to hide it.
        /// left and right shift the current relpos target by 800 in X, bottom and top shift it by
        /// 600 in Y, and any other value keeps the target.
        /// </summary>
        public void CharaEraseMove(string chara_name, string to)
        {
            CharData chara_data = chara_datas.getCharData(chara_name);

            if (chara_data == null || chara_data.LayerID == -1)
            {
                // 未表示の場合、処理なし
                return;
            }

            Vector2 relpos_target = chara_data.RelposOffsetTarget; ;


            switch (to)
            {
                case "left":
                    relpos_target.x -= 800;
                    break;
                case "right":
                    relpos_target.x += 800;
                    break;
                case "bottom":
                    relpos_target.y += 600;
                    break;
                case "top":
                    relpos_target.y -= 600;
                    break;
            }

            // The shifted target goes back through SetRelPosOffset, which again adds the init
            // offset and subtracts the base initial Y.
            chara_data.SetRelPosOffset(relpos_target.x, relpos_target.y, (float)aligntime_ / 1000f, alignaccel_, motion_data_list);

        }

        /// <summary>
        /// Hides every displayed character on the given page and cross-fades once. Unlike
        /// CharaErase, it does not re-sort or realign, and it returns without a cross-fade when
        /// nothing is displayed.
        /// </summary>
        public void CharaEraseAll(bool page_is_fore)
        {
            List<CharData> list = chara_datas.getDispChars();

            if (list.Count == 0)
            {
                return;
            }

            foreach (CharData erase_chara in list)
            {
                if (erase_chara.LayerID == -1)
                {
                    return;
                }

                string name = erase_chara.Name;

                erase_chara.LayerID = -1;
                for (int i = 0; i < PARTS_NUM; i++)
                {
                    string layer_name = i == 0 ? "CharaBody" : i == 1 ? "CharaFace" : "CharaParts" + i;
                    NovelUtil.StillHideSub(name, page_is_fore ? "fore" : "back", layer_name);
                }
            }


            CharaTrans(transtime_);
        }

        public bool IsDisp(string name)
        {
            CharData chara_data = chara_datas.getCharData(name);
            if (chara_data == null || chara_data.LayerID == -1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers the character through addChar and creates or updates one pose. A repeated pose
        /// name overwrites its coordinate and snaps its initial position. CharaDisp needs the
        /// "base" pose registered this way.
        /// </summary>
        public void char_reg(string name, Vector2 initpos, Vector4 coordinate, string pose = "base", bool eternal = false)
        {
            chara_datas.addChar(name, eternal);

            CharData poded_chara = chara_datas.getCharData(name);
            CharData.PoseData new_pose_data = null;
            if (!poded_chara.pose_data.ContainsKey(pose))
            {
                poded_chara.pose_data.Add(pose, new CharData.PoseData());
            }

            new_pose_data = poded_chara.pose_data[pose];
            new_pose_data.Coordinate = coordinate;
            new_pose_data.InitPos = initpos;
        }

        /// <summary>
        /// Character layers go first and the align mode second, as an int. Whatever the serializer
        /// leaves in dispalign_id becomes the mode, so this order and the int encoding must stay
        /// the same for stored data.
        /// </summary>
        internal void Serialize(BinarySerializer serializer)
        {
            // キャラレイヤー情報を保存
            chara_datas.Serialize(serializer);
            
            // 位置合わせ情報を保存
            int dispalign_id = (int)dispalign_type;
            serializer.Serialize( ref dispalign_id );
            dispalign_type = (DispAlignType)dispalign_id;
        }

        public void char_set_pose(string name, Vector2 initpos, Vector4 coordinate, string pose = "base", bool eternal = false)
        {
        }

        /// <summary>
        /// A name already present keeps its first definition; the new LayerMotionData is built and
        /// then dropped.
        /// </summary>
        internal void AddMotionData(string name, string locatex, string locatey, int loop, int loopx, int loopy)
        {
            LayerMotionData lmd = new LayerMotionData();
            lmd.Init(name, locatex, locatey, loop, loopx, loopy);
            if(!motion_data_list.ContainsKey(name))
                motion_data_list.Add(name, lmd);
        }

        /// <summary>
        /// name must be registered, since the lookup result is used directly. aligntime_ is passed
        /// in milliseconds and is used to interpolate out of any motion already playing.
        /// </summary>
        internal void PlayMotion(string name, string motion, string page, bool wait)
        {
            CharData chara_data = chara_datas.getCharData(name);
            // ない場合は、非表示の場合は処理を行わない
            if (chara_data.LayerID == -1)
            {
                return;
            }
            chara_data.startMotion(motion, motion_data_list, aligntime_, alignaccel_);
        }


        /// <summary>
        /// Clears the motion without the interpolation in CharData.StopMotion, so the motion offset
        /// stops being added and the character shows at its relpos position on the next redraw.
        /// </summary>
        internal void StopMotion(string name, string page)
        {
            CharData chara_data = chara_datas.getCharData(name);
            // ない場合は、非表示の場合は処理を行わない
            if (chara_data.LayerID == -1)
            {
                return;
            }

            chara_data.MotionName = String.Empty;
        }

        /// <summary>
        /// Ends the motions of displayed characters: lastpos true jumps to each motion's end
        /// offset, and false slides there over aligntime_.
        /// </summary>
        internal void StopMotionAll(string page, bool lastpos)
        {
            Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
            foreach (KeyValuePair<string, CharData> c in chara_list)
            {
                if(c.Value.LayerID != -1)
                    c.Value.StopMotion(lastpos, motion_data_list, aligntime_, alignaccel_);
            }
        }

        /// <summary>
        /// An empty name applies to every displayed character by recursion. time is in milliseconds
        /// and is converted to seconds for AlignAnimation.
        /// </summary>
        public void SetRelPos(string name, int time, int relx)
        {
            if(name == String.Empty)
            {
                // 名前が空欄の場合その時表示しているキャラ全員を指定
                Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
                foreach (KeyValuePair<string, CharData> c in chara_list)
                {
                    if (c.Value.LayerID != -1)
                    {
                        SetRelPos(c.Value.Name, time, relx);
                    }
                }
            }else
            {
                CharData chara_data = chara_datas.getCharData(name);
                //? ない場合は、非表示の場合は処理を行わない
                if (chara_data.LayerID == -1)
                {
                    return;
                }

                chara_datas.AlignAnimation(chara_data, relx, time / 1000f, alignaccel_, motion_data_list);

            }
        }

        /// <summary>
        /// An empty name checks every displayed character and returns true if any of them is
        /// moving; a given name must be registered. Only relpos and pose moves count (see
        /// CharData.IsMoving).
        /// </summary>
        public bool IsMovingAlign(string name)
        {
            if (name == String.Empty)
            {
                // 名前が空欄の場合その時表示しているキャラ全員を指定

                bool find_flag = false;

                Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
                foreach (KeyValuePair<string, CharData> c in chara_list)
                {
                    if (c.Value.LayerID != -1)
                    {
                        if(IsMovingAlign(c.Value.Name))
                            find_flag = true;
                    }
                }
                return find_flag;
            }else{
                CharData chara_data = chara_datas.getCharData(name);
                //? ない場合は、非表示の場合は処理を行わない
                if (chara_data.LayerID == -1)
                {
                    return false;
                }
                return chara_data.IsMoving();
            }
        }

        /// <summary>
        /// True while a motion name is set, that is, until the motion passes its last time or is
        /// stopped.
        /// </summary>
        public bool IsMovingAnimation(string name)
        {
            CharData chara_data = chara_datas.getCharData(name);
            // ない場合は、非表示の場合は処理を行わない
            if (chara_data.LayerID == -1)
            {
                return false;
            }
            return chara_data.IsMovingAnimation();
        }

        /// <summary>
        /// Redraws the back-page images with white, which undoes PopDown's grey; the alpha still
        /// comes from Opacity.
        /// </summary>
        internal void PopUp(string name)
        {
            CharData chara_data = chara_datas.getCharData(name);
            if (chara_data == null || chara_data.LayerID == -1)
            {
                return;
            }

            images_rewrite(chara_data, false, false, false, false, Color.white);
        }

        internal void PopUpAll()
        {
            Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
            foreach (KeyValuePair<string, CharData> c in chara_list)
            {
                if (c.Value.LayerID != -1)
                    images_rewrite(c.Value, false, false, false, false, Color.white);
            }
        }

        /// <summary>
        /// Same back-page redraw, tinted with popdowncolor; unknown or hidden characters are
        /// ignored.
        /// </summary>
        internal void PopDown(string name)
        {
            CharData chara_data = chara_datas.getCharData(name);
            if (chara_data == null || chara_data.LayerID == -1)
            {
                return;
            }
            images_rewrite(chara_data, false, false, false, false, popdowncolor);
        }

        internal void PopDownAll()
        {
            Dictionary<string, CharData> chara_list = chara_datas.getCharaList();
            foreach (KeyValuePair<string, CharData> c in chara_list)
            {
                if (c.Value.LayerID != -1)
                {
                    images_rewrite(c.Value, false, false, false, false, popdowncolor);
                }
            }

        }
    }
}
