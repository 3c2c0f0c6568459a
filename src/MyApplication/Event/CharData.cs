/*
 * Holds one character's display state and animates its position. Each position part is an
 * InterpVector that moves from its current value toward a requested target over a set time. The
 * drawn offset, disp_pos, is steered toward the sum of the targets of the aligned horizontal
 * position (last_pos_x) and the per-character relative offset (relpos), so any change to either
 * target must be followed by OnChangeDispPos. Update is meant to run once per frame: it advances
 * every interpolator and the playing motion, and reports whether anything changed so the caller
 * can redraw. Motions are looked up by name in a dictionary the caller passes in, and each adds an
 * offset until it runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MyApplication.Event
{
    /// <summary>
    /// A character must have a "base" entry in pose_data before SetRelPosOffset runs, because the
    /// initial Y is read from that key.
    /// </summary>
    public class CharData
    {
        private string name = String.Empty;
        private string storage = String.Empty;
        private float pos_order = -1f;  // 複数キャラ重なった時の、上下の並び順。値が大きい方が上に表示される。
        private int layer_id = -1; // レイヤーのID。キャラが非表示の時は-1とする
        private InterpVector relpos = new InterpVector();       // 各キャラごとに、自動位置調整を無視して表示したい時に利用する位置調整

        // キャラごとの初期位置を変更して表示する場合offset持たせる
        private Vector2 initpos_offset = new Vector2();

        /// <summary>
        /// Returned by isEternal and set only through the constructor.
        /// </summary>
        private bool eternal;
        public Dictionary<string, PoseData> pose_data;
        private bool pinned;

        private Color ceilcolor = Color.white; // ディゾルブ等で色を画像全体にかけるための変数

        /// <summary>
        /// Vector3.one means no gamma; the layer manager passes a gamma on only when this differs
        /// from one.
        /// </summary>
        private Vector3 gamma = Vector3.one;
        private bool fliplr;

        // 描画位置に関する変数
        private int opacity;
        /// <summary>
        /// Horizontal position from automatic alignment. DispAlignOne drives its Y to 0, and only
        /// its target, not its in-between value, is summed into disp_pos.
        /// </summary>
        private InterpVector last_pos_x = new InterpVector();
        /// <summary>
        /// Drawn offset read by the layer manager; it chases the target of last_pos_x plus the
        /// target of relpos.
        /// </summary>
        private InterpVector disp_pos = new InterpVector();

        // モーション系変数
        private string motion_name = String.Empty;
        /// <summary>
        /// Seconds since the current motion started; Update advances it while motion_name is
        /// non-empty.
        /// </summary>
        private float motion_time;

        internal void OnGUI()
        {
        }

        /// <summary>
        /// Snaps relpos to its current target, then starts a move to (relx, rely) relative to the
        /// base pose: the init offset is added and the base pose's initial Y is subtracted.
        /// Example: relx -800, rely 0, offset (0,0) and base InitPos.y 100 give the target (-800,
        /// -100). Because of the snap, two calls in a row make the second move start from the first
        /// call's target, which the layer manager uses for slide-in entrances.
        /// </summary>
        public void SetRelPosOffset(float relx, float rely, float movetime, float alignaccel, Dictionary<string, LayerMotionData> motion_data_list)
        {
            Vector2 stop_motion_pos = Vector2.zero;
            // The Vector setter also zeroes the move time, so any move still running on relpos is
            // cut off here.
            relpos.Vector = new Vector2(stop_motion_pos.x + relpos.TargetVector.x, stop_motion_pos.y + relpos.TargetVector.y);
            relpos.RequestMove(relx + initpos_offset.x, rely - pose_data["base"].InitPos.y + initpos_offset.y, movetime, alignaccel);

            // disp_pos must be retargeted whenever the relpos target changes; otherwise the drawn
            // position would keep heading for the old sum.
            OnChangeDispPos(movetime, alignaccel);
        }


        public string Name
        {
            get { return this.name; }
        }
        public string Storage
        {
            get { return storage; }
            set { storage = value; }
        }

        public float PosOrder
        {
            get { return pos_order; }
            set { pos_order = value; }
        }

        public bool Pinned
        {
            get { return pinned; }
            set { pinned = value; }
        }

        public bool Fliplr
        {
            get { return fliplr; }
            set { fliplr = value; }
        }


        public int LayerID
        {
            get { return layer_id; }
            set { layer_id = value; }
        }

        public Vector2 Relpos
        {
            // 編集用の、一瞬で位置変更する場合の設定
            get { return relpos.Vector; }
            // A zero move time makes RequestMove place the value at once through its movetime <
            // 1e-5 branch. The getter returns the current value, not the target.
            set {
                relpos.RequestMove(value.x, value.y, 0f, 1f);
            }
        }

        public Vector2 RelposOffsetTarget
        {
            get { return relpos.TargetVector; }
        }

        public Vector2 InitPosOffset
        {
            get {
                return initpos_offset;
            }
            set {
                initpos_offset = value;
            }
        }

        public InterpVector LastposX
        {
            get { return last_pos_x; }
        }

        public InterpVector DispPos
        {
            get { return disp_pos; }
        }

        /// <summary>
        /// Uses the targets, not the current values, of last_pos_x and relpos, so disp_pos heads
        /// straight for where both will end up rather than following their in-between paths.
        /// </summary>
        public void OnChangeDispPos(float movetime, float alignaccel)
        {
            string hoge = "ディディエ";
            if(Name == hoge)
            {
                Debug.Log("movetime : " + movetime);
                Debug.Log("last_pos_x.TargetVector.x : " + last_pos_x.TargetVector.x);
                Debug.Log("relpos.TargetVector.x ; " + relpos.TargetVector.x);
                Debug.Log("======================================");
            }
            // pos_continue_flag true starts the new path from disp_pos's current in-between value,
            // so retargeting during a move does not make the drawing jump.
            disp_pos.RequestMove(last_pos_x.TargetVector.x + relpos.TargetVector.x, last_pos_x.TargetVector.y + relpos.TargetVector.y, movetime, alignaccel, true);
        }

        public int Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public Color CeilColor
        {
            get { return ceilcolor; }
            set { ceilcolor = value; }
        }

        public Vector3 Gamma
        {
            get { return gamma; }
            set { gamma = value; }
        }

        public string MotionName
        {
            get { return motion_name; }
            set { motion_name = value; }
        }

        public float MotionTime
        {
            get { return motion_time; }
            set { motion_time = value; }
        }

        /// <summary>
        /// Each interpolator is advanced even when an earlier one already reported a change. The
        /// result is true if any of them moved or a motion is playing.
        /// </summary>
        public bool Update(Dictionary<string, LayerMotionData> motion_data_list, float movetime, float alignaccel)
        {

            bool frame_change = false;

            if (relpos.Update(Time.deltaTime))
                frame_change = true;
            if (LastposX.Update(Time.deltaTime))
                frame_change = true;
            if (DispPos.Update(Time.deltaTime))
                frame_change = true;

            foreach (KeyValuePair<string, PoseData> p in pose_data)
            {
                if (p.Value.Update(Time.deltaTime))
                    frame_change = true;
            }


            // A motion counts as a change on every frame it is active, so the caller redraws to
            // apply the motion offset. MotionName must be a key of motion_data_list, or the
            // dictionary indexer throws.
            if (MotionName != String.Empty)
            {
                MotionTime += Time.deltaTime;
                // Once past the motion's last keyframe time, StopMotion(true) adds the final
                // offset to relpos, so the end pose stays after the motion is cleared.
                if(MotionTime > motion_data_list[MotionName].GetLastTime())
                {
                    // モーション再生が終了したら補間処理を入れて修了。
                    StopMotion(true, motion_data_list, movetime, alignaccel);
                }
                frame_change = true;
            }

            return frame_change;
        }

        /// <summary>
        /// Checks only relpos and each pose's initial position; moves of last_pos_x and disp_pos
        /// are not counted.
        /// </summary>
        public bool IsMoving()
        {
            if (relpos.isMoving())
                return true;
            foreach (KeyValuePair<string, PoseData> p in pose_data)
            {
                if (p.Value.interpVector.isMoving())
                    return true;
            }
            return false;
        }

        public bool IsMovingAnimation()
        {
            return MotionName != String.Empty;
        }

        // ページめくりを挟んでも非表示にならない
        public bool isEternal()
        {
            return eternal;
        }

        /// <summary>
        /// pose_data starts empty; char_reg in the layer manager adds the poses, including "base".
        /// </summary>
        public CharData(string newname, bool neweternal = false)
        {
            pose_data = new Dictionary<string, PoseData>();
            name = newname;
            eternal = neweternal;
        }

        /// <summary>
        /// Time is reset to 0, so the new motion plays from its first keyframe. movetime arrives in
        /// milliseconds, and StopMotion divides it by 1000.
        /// </summary>
        internal void startMotion(string motion, Dictionary<string, LayerMotionData> motion_data_list, float movetime, float alignaccel)
        {
            // 既にモーションを実行中の場合はモーションを最終位置で停止させて新しくスタートする
            StopMotion( false, motion_data_list, movetime, alignaccel );
            motion_name = motion;
            motion_time = 0;
        }

        /// <summary>
        /// With lastpos true, the motion's final offset is added to both the current and the target
        /// relpos, and disp_pos is retargeted with zero time. With lastpos false, relpos is snapped
        /// to where the motion draws it now and then moved to the final offset over movetime/1000
        /// seconds. motion_name is cleared last, so from then on the motion offset is no longer
        /// added.
        /// </summary>
        internal void StopMotion(bool lastpos, Dictionary<string, LayerMotionData> motion_data_list, float movetime, float alignaccel)
        {
            // モーションを実行中じゃなければreturn
            if (MotionName == String.Empty)
                return;

            Vector2 lastpos_offset = motion_data_list[MotionName].GetLastPosition();
            Vector2 motion_pos = motion_data_list[MotionName].GetPosition(MotionTime);

            // モーションの終了位置に持っていく。
            if (lastpos)
            {
                relpos.AddOffset(lastpos_offset.x, lastpos_offset.y);
                OnChangeDispPos(0f, alignaccel);
            }
            else
            {
                // 移動距離までの補間を行う。
                // movetimeは、周期あたりになっているので秒に変換も行う。
                Vector2 target = relpos.TargetVector;
                // Setting Vector snaps both the current value and the target, so the move below
                // starts exactly where the motion is drawn now. Example: target (10,0) and motion
                // position (30,5) start relpos at (40,5).
                relpos.Vector = motion_pos + target;

                OnChangeDispPos(movetime / 1000f, alignaccel);
                relpos.RequestMove(lastpos_offset.x + target.x, lastpos_offset.y + target.y, movetime / 1000f, alignaccel);
                // Called again after the request, so disp_pos is retargeted to the new relpos
                // target.
                OnChangeDispPos(movetime / 1000f, alignaccel);
            }

            motion_name = String.Empty;
        }


        /// <summary>
        /// Animates a 2D value from its current point to a target with one CharaInterpolation per
        /// axis. RequestMove builds the path, Update steps it by elapsed time, and Vector,
        /// AddOffset and Reset change the value directly.
        /// </summary>
        public class InterpVector
        {
            CharaInterpolation interp_x_;
            CharaInterpolation interp_y_;
            float elapsed_time_;
            float movetime_;
            /// <summary>
            /// Number of Update calls to skip after each RequestMove.
            /// </summary>
            int ignore_frame_;
            Vector2 vector_ = new Vector2();
            Vector2 vector_target_ = new Vector2();
            /// <summary>
            /// While true (new or after Reset), the next RequestMove places the value at its target
            /// without animating.
            /// </summary>
            bool reset_flag_ = true;

            public InterpVector()
            {
            }

            public Vector2 Vector
            {
                get {
                    return vector_;
                }
                // Assigning snaps the value and its target together and stops any move in
                // progress.
                set {
                    vector_ = value;
                    elapsed_time_ = 0f;
                    vector_target_ = value;
                    movetime_ = 0;
                }
            }

            public Vector2 TargetVector
            {
                get
                {
                    return vector_target_;
                }
            }

            /// <summary>
            /// Each call discards the previous path and builds a two-point one: a start point at
            /// time 0 and the target at movetime with alignaccel. The start point is the target
            /// itself after a reset, the current in-between value when pos_continue_flag is set,
            /// and otherwise the previous target, to which the value is also snapped.
            /// </summary>
            public void RequestMove(float x, float y, float movetime, float alignaccel, bool pos_continue_flag=false)
            {
                interp_x_ = new CharaInterpolation();
                interp_y_ = new CharaInterpolation();
                if(reset_flag_)
                {
                    // 初期時は開始位置を固定
                    interp_x_.addPath(x, 0f, 2f);
                    interp_y_.addPath(y, 0f, 2f);
                }else if(pos_continue_flag)
                {
                    // 位置を補間した状態から次を再生する
                    interp_x_.addPath(vector_.x, 0f, 2f);
                    interp_y_.addPath(vector_.y, 0f, 2f);
                }else{
                    // 位置を補間しない状態から次を再生する
                    vector_ = vector_target_;
                    interp_x_.addPath(vector_target_.x, 0f, 2f);
                    interp_y_.addPath(vector_target_.y, 0f, 2f);
                }
                // The target is set only after the start point is chosen, because the last branch
                // above reads the old target.
                vector_target_.Set(x, y);

                movetime_ = movetime;
                elapsed_time_ = 0f;

                interp_x_.addPath(vector_target_.x, movetime, alignaccel);
                interp_y_.addPath(vector_target_.y, movetime, alignaccel);

                // 位置移動にかかる時間が1e-5以下だとupdateが動かない。
                if (movetime < 1e-5f || reset_flag_)
                {
                    // On the first move after a reset, the start and end points are also equal, so
                    // later interpolation holds the same value.
                    vector_ = vector_target_;
                }

                // 入力後3frame移動しないようにする
                ignore_frame_ = 3;

                reset_flag_ = false;
            }

            /// <summary>
            /// Returns false during the ignore frames and when no timed move is active. Otherwise
            /// it returns true, including on the frame that finishes the move by snapping to the
            /// target. Example: with movetime 0.3 and deltatime 0.1 it interpolates at 0.1 and 0.2;
            /// on the third step 0.2 + 0.1 is no longer below 0.3, so the value snaps and movetime_
            /// becomes 0.
            /// </summary>
            public bool Update(float deltatime)
            {
                if(ignore_frame_> 0)
                {
                    ignore_frame_ -= 1;
                    return false;
                }

                bool frame_changed = false;
                if (interp_x_ != null && movetime_ > 0.00001f)
                {
                    if (movetime_ > elapsed_time_ + deltatime)
                    {
                        // 加速度を利用して位置を補間する
                        elapsed_time_ += deltatime;
                        vector_.x = interp_x_.getCurrentRelVal(elapsed_time_, 0);
                        vector_.y = interp_y_.getCurrentRelVal(elapsed_time_, 0);
                        
                    }
                    else
                    {
                        // 位置の更新が終了したので別の位置での描画はしない
                        vector_ = vector_target_;
                        movetime_ = 0;
                    }
                    frame_changed = true;
                }
                return frame_changed;
            }
            /// <summary>
            /// True until Update finishes the move or Vector is assigned; zero-time requests never
            /// count as moving.
            /// </summary>
            internal bool isMoving()
            {
                return movetime_ > 0f;
            }

            /// <summary>
            /// Shifts the value and the target alike. During a move, Update keeps recomputing the
            /// value from the unshifted paths until the move ends, then snaps to the shifted
            /// target.
            /// </summary>
            internal void AddOffset(float x, float y)
            {
                vector_.x += x;
                vector_.y += y;
                vector_target_.x += x;
                vector_target_.y += y;
            }

            /// <summary>
            /// Zeroes the value and the target and sets reset_flag_ again, so the next RequestMove
            /// places the value without animating.
            /// </summary>
            internal void Reset()
            {
                vector_.x = 0f;
                vector_.y = 0f;

                vector_target_.x = 0f;
                vector_target_.y = 0f;

                reset_flag_ = true;
            }
        }

        /// <summary>
        /// Per-pose data: an animatable initial position plus a Vector4 Coordinate that is only
        /// stored here.
        /// </summary>
        public class PoseData
        {
            InterpVector initpos = new InterpVector();
            Vector4 coordinate;

            public PoseData()
            {
            }

            public Vector2 InitPos
            {
                get { return initpos.Vector; }
                // Assignment snaps the position with no animation.
                set { initpos.Vector = value; }
            }

            internal InterpVector interpVector
            {
                get { return initpos; }
            }

            public Vector4 Coordinate
            {
                get { return coordinate; }
                set { coordinate = value; }
            }

            public void RequestMoveInitPos(float x, float y, float movetime, float alignaccel)
            {
                initpos.RequestMove(x, y, movetime, alignaccel);
            }

            public bool Update(float deltaTime)
            {
                return initpos.Update(deltaTime);
            }

        }

    }
}
