/*
 * Holds one motion's x and y paths, parsed from bracketed text into two CharaInterpolation
 * objects. It answers position and end-time queries for them. Each axis may carry its own loop
 * count, and -1 means it falls back to the shared loop_ value.
 */
using System;

namespace MyApplication.Event
{
    public class LayerMotionData {
        CharaInterpolation locate_x_ = new CharaInterpolation();
        CharaInterpolation locate_y_ = new CharaInterpolation();
        string motion_name_ = string.Empty;
        int loop_ = -1;
		int loopX_ = -1;
		int loopY_ = -1;
		UnityEngine.Vector2 current_position = new UnityEngine.Vector2();

        public void Init(string name, string lacate_x, string lacate_y,int loop,int loopX,int loopY){
            motion_name_ = name;
            Parse(ref locate_x_,lacate_x);
            Parse(ref locate_y_,lacate_y);
			loop_= loop;
			loopX_= loopX;
			loopY_= loopY;
        }

        /// <summary>
        /// Splits on "),(" and then strips the remaining brackets. "(0,500,1),(10,1000,0)" yields
        /// addPath(0, 0.5f, 1) and then addPath(10, 1.0f, 0), because the middle value is divided
        /// by 1000.
        /// </summary>
        void Parse(ref CharaInterpolation target, string data_str){
            string[] split_arr = { "),(" };
            string[] splited_data = data_str.Split(split_arr,StringSplitOptions.RemoveEmptyEntries);
            foreach(string data in splited_data){
                string bracket_outed_data = data;

                bracket_outed_data = bracket_outed_data.Replace("(", string.Empty);
                bracket_outed_data = bracket_outed_data.Replace(")", string.Empty);
                string[] edited_data = bracket_outed_data.Split(',');

                try{
                    target.addPath(int.Parse(edited_data[0]),int.Parse(edited_data[1])/1000.0f,int.Parse(edited_data[2]));
                }catch(System.FormatException){
                    UnityEngine.Debug.LogError("values[0]=" + edited_data[0] + ">");
                    UnityEngine.Debug.LogError("values[1]=" + edited_data[1] + ">");
					UnityEngine.Debug.LogError("values[2]=" + edited_data[2] + ">");
                }
            }
        }

        public UnityEngine.Vector2 GetPosition(float time_elapsed)
        {
            // The same Vector2 field is filled on each call. Because Vector2 is a struct, callers
            // receive a copy.
            current_position.x = locate_x_.getCurrentRelVal(time_elapsed, loopX_ != -1 ? loopX_ : loop_);
            current_position.y = locate_y_.getCurrentRelVal(time_elapsed, loopY_ != -1 ? loopY_ : loop_);
            return current_position;
        }

		internal UnityEngine.Vector2 GetLastPosition(){
			UnityEngine.Vector2 res = new UnityEngine.Vector2();
			res.x = locate_x_.getLastRelVal();
			res.y = locate_y_.getLastRelVal();
			return res;
		}

		internal float GetLastTime(){
			// Worked case: x has last tick 30 and loop 2, giving 60; y has last tick 50 and loop
			// -1, which counts once and gives 50. So 60 is returned. An effective loop of 0 on
			// either axis returns the fixed large value instead.
			int loopX = (loopX_ != -1 ? loopX_ : loop_);
			int loopY = (loopY_ != -1 ? loopY_ : loop_);
			if(loopX == 0 || loopY == 0){
				return 100000000.0f;
			}

			if(loopX < 0){
				loopX = 1;
			}
			if(loopY < 0){
				loopY = 1;
			}
			return UnityEngine.Mathf.Max(locate_x_.getLastRelTick() * loopX, locate_y_.getLastRelTick() * loopY);
		}
    }
}
