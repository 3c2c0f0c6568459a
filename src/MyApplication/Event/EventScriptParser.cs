/*
 * Interprets a tag-based novel script inside Unity: ScriptReader reads lines a batch ahead,
 * ParseLine strips comments and splits each line into text runs and [tag] pieces, and ParseCommand
 * turns each piece into a nested command object or records it into a macro. MainCoroutine takes
 * commands from the queue one at a time and runs each exec as a nested coroutine that drives the
 * message window, character layers, still images, sound, video and choices. Commands talk to each
 * other through the parser's fields: if-nesting state, script variables, choice data, the history
 * log, and the BGM and background recorded for chapter skip. Jumps are reserved by JumpScript and
 * applied by MainCoroutine, which rewinds the reader to the stored line on its next pass.
 * ChapterSkipExec replays commands through exec_on_skip up to the next stopping command, and
 * Serialize saves and loads the state in one fixed order.
 */
namespace MyApplication.Event
{
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using MyApplication.Label;

/// <summary>
/// Derives from MonoBehaviour so that StartEvent can run MainCoroutine with StartCoroutine and
/// Update can advance the character layers every frame; the command classes are nested so they can
/// reach its private state.
/// </summary>
public class EventScriptParser : MonoBehaviour
	{
		private const string FLAG_PREFIX = "f.";
		
		/// <summary>
		/// Seconds, 0.6, that Wait, Wt and Waitvideo count from their own start before an enter
		/// input may cut them short; an input inside that first window does not skip them.
		/// </summary>
		private const float INPUT_STOP_DELAY = 0.6f;
		/// <summary>
		/// Script being run. StartEvent sets it and JumpScript replaces it when the target storage
		/// differs; MainCoroutine re-reads its text from the top whenever a jump rewinds the
		/// reader.
		/// </summary>
		private TextAsset active_event_script;
		/// <summary>
		/// Macro libraries handed in by StartEvent; MainCoroutine parses both, in this order,
		/// before the event script, so a macro name defined in the second replaces the same name
		/// from the first.
		/// </summary>
		public TextAsset common_macro_script;
		public TextAsset common_macro_script_2;

		/// <summary>
		/// Command MainCoroutine is running right now; set just before exec and set back to null
		/// after release.
		/// </summary>
		private CommandBase current_command_;

		/// <summary>
		/// Look-ahead queue. ScriptReader.ParseCommand tops it up to PRELOAD_COMMAND_NUM commands,
		/// MainCoroutine and ChapterSkipExec take commands from its front, and jumps and script
		/// changes clear it so stale look-ahead is not run.
		/// </summary>
		private Queue<CommandBase> command_list_ = new Queue<CommandBase>();

		private ScriptReader script_reader_ = new ScriptReader();
		/// <summary>
		/// Fill target for the look-ahead queue; since commands are preloaded when parsed, this
		/// also bounds how many asset loads are started ahead of execution.
		/// </summary>
		private const int PRELOAD_COMMAND_NUM = 50;

		/// <summary>
		/// Depth of the innermost If whose branches are being chosen; Elsif, Else and Endif touch
		/// the branch state only when IfNestDepth equals it.
		/// </summary>
		private int current_executing_if_nest_depth = 0;

		/// <summary>
		/// Macro name to recorded body text. ParseCommand appends to the entry named by
		/// making_macro_name between Macro and endmacro, and a later Macro with the same name
		/// empties the entry first.
		/// </summary>
		private Dictionary<string, string> macro_list_ = new Dictionary<string, string>();

		/// <summary>
		/// Holds the read position in the active script across refills: reading_line_number is the
		/// 0-based index of the next line to read, and the reader is replaced whenever a jump or a
		/// script change rewinds.
		/// </summary>
		private class ScriptReader
		{
			public StringReader string_reader;
			public int reading_line_number;
			bool iscript_comment_flag = false;

			/// <summary>
			/// Parses whole lines until the text ends or the queue holds max_command_num commands,
			/// where -1 means no limit. The check runs per line, so one line can overshoot: with 49
			/// queued and a limit of 50, a line holding three tags leaves 52. preload_exec false
			/// makes the parsed commands skip preload.
			/// </summary>
			public void ParseCommand(EventScriptParser script, ref Queue<CommandBase> command_list, int max_command_num, bool preload_exec = true) 
			{
				while (string_reader.Peek() > -1 && (command_list.Count<max_command_num || max_command_num == -1))
				{
					string str = string_reader.ReadLine();
					// reading_line_number is the index of the line being parsed while ParseLine
					// runs and is advanced only afterwards; CallCommand reads it at this moment to
					// compute its return line.
					script.ParseLine(str, ref command_list, ref iscript_comment_flag, reading_line_number, preload_exec);
					reading_line_number++;
				}

			}
		}

		/// <summary>
		/// One text line of a choice block: Choice starts the first entry, each [r] in choice mode
		/// starts another, and text runs are appended to the last entry.
		/// </summary>
		private class SelectionMsgData
		{
			public int line;
			public string message = string.Empty;
		}

		/// <summary>
		/// A choice button recorded by Button. orig_y is the y of the most recent Locate, which
		/// Choice_Exec uses to assign message lines to buttons; a non-empty target_storage means a
		/// jump into another script.
		/// </summary>
		private class SelectionButtonData
		{
			public int orig_y;
			public string target = string.Empty;
			public string target_storage = string.Empty;
		}

		/// <summary>
		/// Optional choice timeout set by Addchoicetimer: time is in seconds and an empty target
		/// means no timeout. Choice_Exec clears the target after each choice.
		/// </summary>
		private class TimerData
		{
			public float time;
			public string target = string.Empty;
		}

		/// <summary>
		/// Base of every command. A command is built from its tag text when its line is parsed,
		/// gets preload right then if the parse asks for it, then either exec (normal run, as a
		/// coroutine) or exec_on_skip (chapter skip, or an if-control command inside a skipped
		/// branch), and finally release.
		/// </summary>
		private class CommandBase
		{

			// 実行系
			public virtual IEnumerator exec(EventScriptParser script)
			{
				// An empty iterator: a command that does not override exec finishes in the frame
				// it starts.
				yield break;
			}
			public virtual void preload(EventScriptParser script){}

			/// <summary>
			/// Called after the command has run or been skipped; commands that hold asset requests
			/// drop them here.
			/// </summary>
			public virtual void release(EventScriptParser script){}

			/// <summary>
			/// True only for If, Elsif, Else and Endif. These run even inside a skipped branch so
			/// that nesting depth is counted and the matching Endif can end the skip.
			/// </summary>
			public virtual bool IsIfControlCommand(){return false;}
				
			/// <summary>
			/// Replays only the state a command leaves behind, without waiting or visuals. The
			/// default does nothing, so a command that does not override it has no effect during
			/// chapter skip.
			/// </summary>
			public virtual void exec_on_skip(EventScriptParser script){}
			
			/// <summary>
			/// Returns a type label; the base returns "Base" and several commands return their tag.
			/// </summary>
			public virtual String GetTypeStr()
			{
				return "Base";
			}
			
			/// <summary>
			/// When true, chapter skip stops in front of this command and leaves it for the normal
			/// loop, and MainCoroutine takes a back save just before running it if back skip is
			/// enabled.
			/// </summary>
			public virtual bool SkipStopCommand()
			{
				return false;
			}

			/// <summary>
			/// Looks up a key=value pair in the tag text through the static parser; replace_space
			/// false keeps spaces inside quoted values, true strips them.
			/// </summary>
			public string getParam(string str, string param_name, bool replace_space = true)
			{
				return EventScriptParser.getParam(str, param_name, replace_space);
			}

			public string getCommandName(string str)
			{
				return GetCommandName(str);
			}

			/// <summary>
			/// Leaves out_data unchanged when the key is absent or empty; "false" in any letter
			/// case gives false, and any other non-empty value, even "0" or "no", gives true.
			/// </summary>
			public void getParamBool(ref bool out_data, string str, string param_name)
			{
				var ret = getParam(str, param_name);
				if(ret.ToLower() == "false") out_data = false;
				else if (ret != string.Empty) out_data = true;
			}

			/// <summary>
			/// Quotes are stripped and the value parsed as an integer. int.TryParse writes 0 on
			/// failure, so the earlier value is put back: "12" gives 12, while "abc" or a missing
			/// key keeps the field's initializer.
			/// </summary>
			public void getParamInt(ref int out_data, string str, string param_name)
			{
				var ret = getParam(str, param_name).Replace("\"",string.Empty);

				int prev_value = out_data;
				if(!int.TryParse(ret, out out_data))
				{
					out_data = prev_value;
				}
			}

			/// <summary>
			/// Same pattern as getParamInt, but an empty value skips parsing. float.TryParse here
			/// uses the current culture, so the decimal separator follows the system locale.
			/// </summary>
			public void getParamFloat(ref float out_data, string str, string param_name)
			{
				var ret = getParam(str, param_name).Replace("\"",string.Empty);

				float prev_value = out_data;
				if(ret != string.Empty && !float.TryParse(ret, out out_data))
				{
					out_data = prev_value;
				}
			}

			/// <summary>
			/// The value is split on commas and each piece stored by position if it parses:
			/// "100,200" gives (100, 200), and "abc,5" keeps the old x and sets y to 5.
			/// </summary>
			public void getParamVector2(ref Vector2 out_data, string str, string param_name)
			{
				var ret = getParam(str, param_name).Replace("\"",string.Empty);
	
				var vecs = ret.Split(',');
				int i = 0;
				foreach(var vec_variant in vecs)
				{
					float vec;
					if(float.TryParse(vec_variant, out vec))
					{
						out_data[i] = vec;
					}
					i ++;
				}
			}

			/// <summary>
			/// Same positional fill as getParamVector2 for up to four components; a component that
			/// does not parse keeps its previous value.
			/// </summary>
			public void getParamVector4(ref Vector4 out_data, string str, string param_name)
			{
				var ret = getParam(str, param_name).Replace("\"",string.Empty);
	
				var vecs = ret.Split(',');
				int i = 0;
				foreach(var vec_variant in vecs)
				{
					float vec;
					if(float.TryParse(vec_variant, out vec))
					{
						out_data[i] = vec;
					}
					i ++;
				}
			}
		}
		

		/// <summary>
		/// Made by ParseLine for any line starting with '*'. tag_name is the whole line, the same
		/// kind of text used as a key in jump_target_list, so current_tag holds full label lines.
		/// </summary>
		private class CheckPointCommand : CommandBase
		{
			public string tag_name;
			
			public CheckPointCommand(string str) 
			{
				tag_name = str;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				// The tag still held in current_tag is the section that has just been finished, so
				// it is marked as read before being replaced.
				SingletonMonoBehaviour<UserData>.Instance.AddReadTextTag(script.current_tag);
				script.current_tag = tag_name;
				// RequestSerialize is retried once per frame until the scene accepts it, so the
				// script does not advance past a label before its save data exists.
				while(!GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>().RequestSerialize(tag_name))
				{
					yield return null;
				}
				// A save now exists, so BackSave can act directly from here on; a back save
				// requested earlier while no save existed is carried out now.
				script.savedata_created = true;
				if(script.reserved_back_save)
				{
					script.reserved_back_save = false;
					GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>().RequestBackSave(true);
					SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = true;
				}
			}

			/// <summary>
			/// During chapter skip only the tag moves; ChapterSkipExec takes the save itself if the
			/// last skipped command was a label.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				script.current_tag = tag_name;
			}
		}

		private class MessageCommand : CommandBase
		{
			public string disp_text;
			
			public MessageCommand(string str) 
			{
				disp_text = str;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				// In choice mode the text becomes part of the current choice line instead of going
				// to the window.
				if(script.is_choice_mode)
				{
					script.AddChoiceMsg(disp_text);
					yield break;
				}
					
				// Holds the text back while PauseFlag is set.
				while(script.PauseFlag)
				{
					yield return null;
				}

				// When history output is on, a pending speaker header is written to the log first,
				// then the text.
				if(script.his_output_)
				{
					script.AddSpeakerNameLog();
					script.AddLogText(disp_text);
				}
				NovelUtil.MessageWindowSetSpeaker(script.speaker_name);
				NovelUtil.MessageWindowAdd(disp_text);
			}
		}

		/// <summary>
		/// The C tag: text comes from the text= parameter with quoted spaces kept and is shown
		/// wrapped in a center-align rich-text tag; the log gets the text without the tag.
		/// </summary>
		private class MessageCenterCommand : CommandBase
		{
			public string disp_text;
			public const string tag = "C";

			public MessageCenterCommand(string str) 
			{
				disp_text = getParam(str, "text", false);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowSetSpeaker(script.speaker_name);
				NovelUtil.MessageWindowAdd("<align=\"center\">"+disp_text+"</align>");
				if(script.his_output_)
				{
					script.AddSpeakerNameLog();
					script.AddLogText(disp_text);
				}
				yield return null;
			}
		}

		/// <summary>
		/// [Hc] opens a center-align tag and [/Hc] closes it, so text added by commands between the
		/// two is centered.
		/// </summary>
		private class HcBeginCommand : CommandBase
		{
			public string disp_text;
			public const string tag = "Hc";

			public HcBeginCommand(string str) 
			{
				disp_text = getParam(str, "text", false);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowAdd("<align=\"center\">");
				yield break;
			}
		}

		private class HcEndCommand : CommandBase
		{
			public string disp_text;
			public const string tag = "/Hc";

			public HcEndCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowAdd("</align>");
				yield break;
			}
		}

		/// <summary>
		/// Sets is_text_centoring only when align is exactly "center"; any other value or no value
		/// clears it. PageCommand clears it as well.
		/// </summary>
		private class StyleCommand : CommandBase
		{
			public string align;
			public const string tag = "Style";

			public StyleCommand(string str) 
			{
				align = getParam(str, "align", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				Debug.Log(align);
				if(align == "center")
				{
					script.is_text_centoring = true;
				}
				else
				{
					script.is_text_centoring = false;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Opens a choice block: sets choice mode, drops data from any earlier block, and adds the
		/// first empty line entry that AddChoiceMsg writes to.
		/// </summary>
		private class ChoiceCommand : CommandBase
		{
			public const string tag = "Choice";
			
			public ChoiceCommand(string str)
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.is_choice_mode = true;
				script.selection_msg_data.Clear();
				script.selection_button_data.Clear();
				SelectionMsgData msg = new SelectionMsgData();
				script.selection_msg_data.Add(msg);
				yield break;
			}

			public override string GetTypeStr()
			{
				return tag;
			}

			/// <summary>
			/// Chapter skip stops in front of a choice.
			/// </summary>
			public override bool SkipStopCommand()
			{
				return true;
			}
		}

		/// <summary>
		/// Changes the message window frame and margin. frame falls back to a fixed frame name when
		/// the key is absent; a missing margint stays 0, which SetMesWinSetting treats as 280 or
		/// less and so clears the speaker.
		/// </summary>
		private class PositionCommand : CommandBase
		{
			private string layer;
			private string frame;
			private int height;
			private int width;
			private int margint;
			private bool nowait;
			public const string tag = "Position";

			public PositionCommand(string str) 
			{
				layer = getParam(str, "layer", true);
				if(isExistParam(str, "frame", true))
				{
					frame = getParam(str, "frame", true);
				}
				else
				{
					frame = "toumei"; // デフォルトのメッセージウィンドウフレーム
				}
				getParamInt(ref height, str, "height");
				getParamInt(ref width, str, "width");
				getParamInt(ref margint, str, "margint");
				if(getParam(str, "nowait", true) != string.Empty)
				{
					getParamBool(ref nowait, str, "nowait");
				}
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield return null; 
				yield return null; 
				
				// A visible face image is hidden first, under a 0.3 s crossfade unless skip mode
				// is on; nowait only drops the wait for the fade-out to finish.
				FaceImageControl face_image = GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().GetFaceImageCtrl(); 
				if(face_image.IsDisp())
				{
					if(!script.IsSkipMode)
					{
						SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_CROSS, 0.3f);
					}
					face_image.Hide();

					while(true) 
					{
						if(!face_image.IsMoving()) break;

						yield return null; 
					}
					if(!script.IsSkipMode)
					{
						SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.3f);
						while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging() && !nowait)
						{
							yield return null;
						}
					}
				}

				// The frame is not changed while the window is still moving.
				while(GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().is_moving())
				{
					yield return null;
				}

				script.SetMesWinSetting(frame, margint); 
			}

			/// <summary>
			/// Chapter skip applies the frame and margin directly, so the window is right when
			/// normal play resumes.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				script.SetMesWinSetting(frame, margint); 
			}
		}

		/// <summary>
		/// Sets the y that following Button tags record; it stays in force until the next Locate.
		/// </summary>
		private class LocateCommand : CommandBase
		{
			private int y;
			public const string tag = "Locate";
			
			public LocateCommand(string str) 
			{
				getParamInt(ref y, str, "y");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.selection_button_locate_y = y;
				yield return null;
			}
		}

		/// <summary>
		/// Records a button with the current Locate y; nothing is shown until Choice_Exec.
		/// </summary>
		private class ButtonCommand : CommandBase
		{
			private string jump_target;
			private string jump_storage;
			public const string tag = "Button";
			
			public ButtonCommand(string str) 
			{
				jump_target = getParam(str, "target", true);
				jump_storage = getParam(str, "storage", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.AddChoiceJumpTarget(script.selection_button_locate_y, jump_target, jump_storage);
				yield return null;
			}
		}

		/// <summary>
		/// Sets a choice timeout. time is given in milliseconds: 5000 becomes 5.0 seconds.
		/// </summary>
		private class AddChoiceTimerCommand : CommandBase
		{
			private float time;
			private string jump_target;
			public const string tag = "Addchoicetimer";
			
			public AddChoiceTimerCommand(string str) 
			{
				jump_target = getParam(str, "target", true);
				int int_time = 0;
				getParamInt(ref int_time, str, "time");
				time = int_time / 1000f;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.timer_data.target = jump_target;
				script.timer_data.time = time;
				yield return null;
			}
		}

		/// <summary>
		/// Shows the menu built by Choice, text lines, [r], Locate, Button and Addchoicetimer,
		/// waits for a decision or the timeout, and reserves the jump; selecting_flag stays true
		/// for the whole run.
		/// </summary>
		private class ChoiceExecCommand : CommandBase
		{
			public const string tag = "Choice_Exec";
			
			public ChoiceExecCommand(string str)
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.selecting_flag = true;
				
				UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
				if(playback_ui.IsActive())
				{
					playback_ui.Close();
				}

				// An auto-save is taken before the menu appears when the user setting is on and
				// Unityautosave has not disabled it.
				if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.ENABLE_AUTO_SAVE_SELECT) && !script.autosave_disabled)
				{
					yield return NovelUtil.RequestAutoSaveAsync();
				}

				GameObject menu_object = GameObject.Find("SelectionMenu");
				SelectionMenu menu = menu_object.GetComponent<SelectionMenu>();

				// Counts lines that hold text; empty ones come from [r] tags that no text
				// followed.
				int valid_msg_data_num = 0;
				foreach(var msg_data in script.selection_msg_data)
				{
					if(msg_data.message != string.Empty)
					{
						valid_msg_data_num ++;
					}
				}
				
				menu.disp(script.selection_button_data.Count);

				// One specific label gets a -70 vertical offset for the menu; every other position
				// uses 0.
				if(script.CurrentTag == "*scenario9_AF46AF30_DF6D_40C1_916F_9E072CA7F000|")
				{
					menu.centering(100, -70);
				}
				else
				{
					menu.centering(100, 0);
				}

				// With exactly one text line per button, lines go to buttons in order.
				if(valid_msg_data_num == script.selection_button_data.Count)
				{
					int i = 0;
					foreach(var msg_data in script.selection_msg_data)
					{
						if(msg_data.message != string.Empty)
						{
							menu.settext(i, msg_data.message);
							i++;
						}
					}
				}
				else
				{
					int search_index = 0;
					for(int btn_index = 0; btn_index < script.selection_button_data.Count; btn_index ++)
					{
						string str = string.Empty;
						int end_line = (script.selection_button_data[btn_index].orig_y - 8) / 32;
						Debug.Log(end_line);
						bool twoline = false;
						for(;search_index <= end_line; search_index++)
						{
							if(str != string.Empty)
							{
								str += "\n";
								twoline = true;
							}
							str += script.selection_msg_data[search_index].message;
						}
						// A button showing more than one line switches to a two-line texture and
						// the menu is re-centered with a larger value.
						if(twoline)
						{
							menu.SetTextureForTwoLine(btn_index);
							menu.centering(140, 0);
						}
						menu.settext(btn_index, str);
					}
				}
				
				// If the user asked for skip to end at choices, both the parser's and the scene's
				// skip flags are cleared here.
				if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.END_SKIP_ON_SELECTION))
				{
					script.is_skip_mode = false;
					GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>().ForceSkipFlag = false;
				}
				
				// The menu fades in inactive; an enter input during the fade jumps it to the end,
				// and the menu accepts input only after the fade.
				menu.Deactivate(false);
				yield return null;
				while(menu.is_fade_moving())
				{
					uTools.uTweenAlpha tween = menu.GetComponent<uTools.uTweenAlpha>();
					if(NovelUtil.GetEnterInput(script))
					{
						menu.skip_fade();
					}
					yield return null;
				}
				menu.Activate(true);
				
				float timer = 0.0f;
				
				string jump_target = string.Empty;
				string jump_target_storage = string.Empty;
				
				// Polls each frame. The timer uses unscaled time and starts once the menu is
				// active, so a 5 s timeout fires on the first frame after 5 s of showing.
				while(true)
				{
					if(menu.IsDecided())
					{
						jump_target = script.selection_button_data[menu.LastSelected].target;
						jump_target_storage = script.selection_button_data[menu.LastSelected].target_storage;
						break;
					}
					
					// A timeout jumps to the timer's label in the current script; it has no
					// storage.
					if(script.timer_data.target != string.Empty && timer > script.timer_data.time)
					{
						jump_target = script.timer_data.target;
						break;
					}
					
					timer += Time.unscaledDeltaTime;
					yield return null;
				}
				
				// The jump is only reserved: a storage target switches script, a label in this
				// script is used if known, and an unknown label lets the script continue after
				// Choice_Exec. The cleanup below still runs before the jump takes effect.
				if(jump_target_storage != string.Empty)
				{
					script.JumpScript(jump_target_storage.Replace(".ks",string.Empty), jump_target, true, -1);
				}
				else if(script.jump_target_list.ContainsKey(jump_target))
				{
					script.JumpScript(string.Empty, jump_target, true, -1);
				}
				
				// Clears the block so the next Choice starts fresh, then waits for the menu to
				// fade out, which an enter input can also cut short.
				script.timer_data.target = string.Empty;
				script.selection_msg_data.Clear();
				script.selection_button_data.Clear();
				script.is_choice_mode = false;
				menu.hide();
				yield return null;
				while(menu.is_fade_moving())
				{
					if(NovelUtil.GetEnterInput(script))
					{
						menu.skip_fade_out();
					}
					yield return null;
				}
				script.selecting_flag = false;
			}
		}

		/// <summary>
		/// Registers a motion with the character layers in the constructor, that is when the line
		/// is parsed rather than when it runs; exec does nothing. The loop counts stay -1 when
		/// absent.
		/// </summary>
		private class Motion_DefineCommand : CommandBase
		{
			private string name;
			private string locatey;
			private string locatex;
			public const string tag = "Motion_Define";
			private int loop = -1;
			private int loopy = -1;
			private int loopx = -1;

			public Motion_DefineCommand(string str, EventScriptParser script) 
			{
				name = getParam(str, "name", true);
				locatey = getParam(str, "locatey", true);
				locatex = getParam(str, "locatex", true);
				getParamInt(ref loop, str, "loop");
				getParamInt(ref loopx, str, "loopx");
				getParamInt(ref loopy, str, "loopy");

				script.chara_layers.AddMotionData(name, locatex, locatey, loop, loopx, loopy);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield break;
			}
		}

		/// <summary>
		/// Starts a named motion on the given page; with wait set, the script holds until the
		/// character stops moving.
		/// </summary>
		private class Char_motion_startCommand : CommandBase
		{
			private string name;
			private string motion;
			private string page;
			private bool wait;
			public const string tag = "Char_Motion_Start";

			public Char_motion_startCommand(string str, EventScriptParser script) 
			{
				name = getParam(str, "name", true);
				motion = getParam(str, "motion", true);
				page = getParam(str, "page", true);
				getParamBool(ref wait, str, "wait");
				
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.chara_layers.PlayMotion(name, motion, page, wait);
				if(wait)
				{
					while(script.chara_layers.IsMovingAlign(name))
					{
						yield return null;
					}
				}
				yield break;
			}
		}

		private class Char_motion_stopCommand : CommandBase
		{
			private string name;
			private string page;
			public const string tag = "Char_Motion_Stop";

			public Char_motion_stopCommand(string str, EventScriptParser script) 
			{
				name = getParam(str, "name", true);
				page = getParam(str, "page", true);
				
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.chara_layers.StopMotion(name, page);
				yield break;
			}
		}

		private class Motion_stopCommand : CommandBase
		{
			private string page;
			private bool lastpos;
			public const string tag = "Motion_Stop";

			public Motion_stopCommand(string str, EventScriptParser script) 
			{
				page = getParam(str, "page", true);
				getParamBool(ref lastpos, str, "lastpos");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.chara_layers.StopMotionAll(page, lastpos);
				yield break;
			}
		}

		/// <summary>
		/// Moves a character to a relative x over the given time and always waits for the move to
		/// end.
		/// </summary>
		private class Char_alignCommand : CommandBase
		{
			private string name;
			private int time;
			private int relx;
			public const string tag = "Char_Align";
			
			public Char_alignCommand(string str, EventScriptParser script) 
			{
				name = getParam(str, "name", true);
				getParamInt(ref time, str, "time");
				getParamInt(ref relx, str, "relx");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.chara_layers.SetRelPos(name, time, relx);
				
				while(script.chara_layers.IsMovingAlign(name))
				{
					yield return null;
				}
				yield break;
			}
		}

		/// <summary>
		/// Pops one character down and runs a character transition, waiting until it ends.
		/// </summary>
		private class Char_PopdownCommand : CommandBase
		{
			private string name;
			public const string tag = "Char_Popdown_One";

			public Char_PopdownCommand(string str) 
			{
				name = getParam(str, "name", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.chara_layers.PopDown(name);
			
				NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
				script.chara_layers.CharaTrans();
				while(page_manager.IsTransitionState())
				{
					yield return null;
				}
				yield break;
			}
		}
	
		/// <summary>
		/// Passes display options to the character layers; transtime and aligntime default to 300
		/// and alignaccel to -2 when absent, and dispalign is empty when absent.
		/// </summary>
		private class Char_SetOptCommand : CommandBase
		{
			private int transtime = 300;
			private int aligntime = 300;
			private int alignaccel = -2;
			private string dispalign = null;
			public const string tag = "Char_Setopt";
			
			public Char_SetOptCommand(string str, EventScriptParser script) 
			{
				dispalign = getParam(str, "dispalign", true);
				getParamInt(ref transtime, str, "transtime");
				getParamInt(ref aligntime, str, "aligntime");
				getParamInt(ref alignaccel, str, "alignaccel");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.chara_layers.char_setopt(dispalign, transtime, aligntime, alignaccel);
				yield break;
			}
		}

		/// <summary>
		/// Registers a character in the constructor, at parse time. ParseCommand's default branch
		/// checks registered names while parsing, so a tag named after the character is recognized
		/// on any line parsed after this one.
		/// </summary>
		private class Char_RegCommand : CommandBase
		{
			public string name;
			public Vector2 initpos = new Vector2();
			public Vector4 coordinate;
			public const string tag = "Char_Reg";
			
			public Char_RegCommand(string str, EventScriptParser script) 
			{
				name = getParam(str, "name", true);
				getParamVector2(ref initpos, str, "initpos");
				getParamVector4(ref coordinate, str, "coordinate");
				script.chara_layers.char_reg(name, initpos, coordinate);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield break;
			}
		}

		/// <summary>
		/// Pops every character up, aligns them and runs a character transition, waiting until it
		/// ends.
		/// </summary>
		private class Char_TransCommand : CommandBase
		{
			public const string tag = "Char_Trans";

			public Char_TransCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
				script.chara_layers.PopUpAll();
				script.chara_layers.DispAlign(false, false, true);
				script.chara_layers.CharaTrans();
				while(page_manager.IsTransitionState())
				{
					yield return null;
				}
				yield break;
			}
		}

		/// <summary>
		/// Built for any tag whose raw name is a registered character; it shows or updates that
		/// character.
		/// </summary>
		private class CharacterDispCommand : CommandBase
		{
			public string name;
			public string storage;
			public string posx;
			public string popupchars;
			public string motion;
			public Vector2 initpos = new Vector2();
			public bool is_exist_initpos = false;
			public bool use_initpos_y = false;
			public bool trans = true;
			public string from = string.Empty;
			public bool fliplr = false;
			public bool pinned = false;

			public int opacity = 255;
			public float bgamma = 1.0f;
			public float ggamma = 1.0f;
			public float rgamma = 1.0f;
			public int bceil = 255;
			public int gceil = 255;
			public int rceil = 255;
			
			private AssetBundleRequest res;

			public CharacterDispCommand(string command_name, string str) 
			{
				this.name = command_name;
				storage = getParam(str, "storage", false);
				popupchars = getParam(str, "popupchars", false);
				motion = getParam(str, "motion", false);
				// initpos is read only when given, so is_exist_initpos tells the layers whether
				// the zero vector is meant.
				is_exist_initpos = string.Empty != getParam(str, "initpos", false);
				if( is_exist_initpos )
				{
					getParamVector2(ref initpos, str, "initpos");
				}
				getParamBool(ref use_initpos_y, str, "use_initpos_y");
				posx = getParam(str, "posx", false);
				from = getParam(str, "from", false);
				getParamBool(ref trans, str, "trans");
				getParamBool(ref fliplr, str, "fliplr");
				getParamBool(ref pinned, str, "pinned");

				getParamInt(ref opacity, str, "opacity");
				getParamInt(ref bceil, str, "bceil");
				getParamInt(ref gceil, str, "gceil");
				getParamInt(ref rceil, str, "rceil");

				getParamFloat(ref bgamma, str, "bgamma");
				getParamFloat(ref ggamma, str, "ggamma");
				getParamFloat(ref rgamma, str, "rgamma");
			}

			/// <summary>
			/// Starts loading the character's image pack as soon as the tag is parsed; the request
			/// is held until exec or release.
			/// </summary>
			public override void preload(EventScriptParser script)
			{
				res = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetDataAsync("fgimage_pack", name);
			}

			public override void release(EventScriptParser script)
			{
				res = null;
			}
			
			public override IEnumerator exec(EventScriptParser script)
			{
				NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
				// With trans on, the back page is prepared and one frame passes before the layers
				// change.
				if(trans)
				{
					page_manager.Backlay();
					yield return null;
				}
				// Every character is popped down, then only the names in popupchars, separated by
				// spaces, are popped up again: "a b" keeps a and b up. Empty pieces from repeated
				// spaces are skipped.
				script.chara_layers.PopDownAll();
				
				var popup_char_list = popupchars.Split(' ');

				foreach(var popup_char in popup_char_list)
				{
					if(popup_char != string.Empty)
					{
						script.chara_layers.PopUp(popup_char);
					}
				}

				bool is_already_disp = script.chara_layers.IsDisp(name);
				bool page_is_fore = false;

				// A from direction sends the display to the fore page.
				if(from != string.Empty) 
				{
					page_is_fore = true;
				}

				Color in_color = Color.white;
				// A tint is built only when some ceil differs from 255: rceil 128 gives red
				// 128/255 ≈ 0.502 with green and blue at 1.
				if(rceil != 255 || gceil != 255 || bceil != 255)
				{
					in_color = new Color(rceil/255.0f, gceil/255.0f, bceil/255.0f);
				}
				Vector3 in_gamma = new Vector3(rgamma, ggamma, bgamma);

				// A first display always plays motion, even an empty one, and waits for both the
				// transition and movement; an update plays motion only if given and waits only
				// when trans is on.
				if(!is_already_disp)
				{
					script.chara_layers.CharaDisp(name, storage, posx, opacity, page_is_fore, is_exist_initpos, initpos, trans, fliplr, from, in_color, in_gamma);
					script.chara_layers.SetPinnedFlag(name, pinned);
					script.chara_layers.PlayMotion(name, motion, "fore", false);
					while(page_manager.IsTransitionState() || script.chara_layers.IsMovingAlign(name))
					{
						yield return null;
					}
				}
				else
				{
					script.chara_layers.CharaDisp(name, storage, posx, opacity, page_is_fore, is_exist_initpos, initpos, trans, fliplr, from, in_color, in_gamma);
					script.chara_layers.SetPinnedFlag(name, pinned);
					if(motion != string.Empty)
					{
						script.chara_layers.PlayMotion(name, motion, "fore", false);
					}
					if(trans)
					{
						while(page_manager.IsTransitionState() || script.chara_layers.IsMovingAlign(name))
						{
							yield return null;
						}
					}
				}
				res = null;
				yield break;
			}
		}

		/// <summary>
		/// Removes one character, or all when name is empty, optionally moving them off toward to
		/// first.
		/// </summary>
		private class Char_EraseCommand : CommandBase
		{
			public string name;
			public string to;
			public const string tag = "Char_Erase";

			public Char_EraseCommand(string str) 
			{
				name = getParam(str, "name", false);
				to = getParam(str, "to", false);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
				page_manager.Backlay();
				yield return null;

				if(to != string.Empty)
				{
					if(name != string.Empty)
					{
						script.chara_layers.CharaEraseMove(name, to);
					}
					else
					{
						script.chara_layers.CharaEraseMoveAll(to);
					}

					while(script.chara_layers.IsMovingAlign(string.Empty))
					{
						yield return null;
					}
				}
				
				if(name == string.Empty)
				{
					script.chara_layers.CharaEraseAll(false);
				}
				else
				{
					script.chara_layers.CharaErase(name, false);
				}

				yield return null;
				while(page_manager.IsTransitionState())
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// Prepares the back page for a later transition, without waiting.
		/// </summary>
		private class BackLayCommand : CommandBase
		{
			public const string tag = "Backlay";

			public BackLayCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
				page_manager.Backlay();
				yield break;
			}
		}

		/// <summary>
		/// A call to a recorded macro. The body is expanded into this command's own queue and run
		/// inside this command's exec, so the main loop sees the whole macro as one command.
		/// </summary>
		private class MacroCommand : CommandBase
		{
			/// <summary>
			/// orig_str is the full call tag text, used both for % substitution and for the mp.
			/// flags.
			/// </summary>
			private string name;
			private string orig_str;
			/// <summary>
			/// Expanded commands of this call; filled by preload and kept, so each run reuses the
			/// same command objects.
			/// </summary>
			private Queue<CommandBase> command_list = new Queue<CommandBase>();
			
			public MacroCommand(string command_name, string str) 
			{
				this.name = command_name;
				this.orig_str = str;
			}
			
			/// <summary>
			/// Expands the macro body into its own command queue.
			/// </summary>
			public override void preload(EventScriptParser script)
			{
				// If the name is not in macro_list_, nothing is expanded and the call runs no
				// commands.
				string macro_str;
				if(script.macro_list_.ContainsKey(name))
				{
					macro_str = script.macro_list_[name];
				}
				else
				{
					return;
				}
				
				var macro_lines = macro_str.Split('\n');
				
				// A fresh iscript flag for each expansion, so an unclosed @iscript in a body does
				// not reach the main script.
				bool iscript_comm_flag = false;
				
				foreach(var macro_line in macro_lines)
				{
					var edited_line = macro_line;
					var percent_pos = edited_line.IndexOf("%");
					int loop_count = 0;
					// Replaces each %key with the call's key= value. With body "[image
					// storage=%file]" and call "[bg file=a]", the key is "file" and the line
					// becomes "[image storage=a]".
					while(percent_pos != -1)
					{
						loop_count ++;
						// Stops after 10000 passes, for example when a substituted value itself
						// brings in a new % marker.
						if(loop_count > 10000)
						{
							break;
						}
						var next_pos = edited_line.IndexOf("|", percent_pos);
						// end_pos is the last character of the key, which ends at a space, ']' or
						// '|'; one of these must follow the % for the key to be cut.
						var end_pos = edited_line.IndexOfAny(new char[]{' ', ']', '|'}, percent_pos) - 1;
						var param_key = edited_line.Substring(percent_pos+1, end_pos - percent_pos);
						// Looked up with quoted spaces removed, as getParam does by default.
						string param_val = getParam(this.orig_str, param_key);
						if(param_val != string.Empty)
						{
							// "%name|default" uses the argument when given and deletes the
							// "|default" part up to the next space or bracket, or the end of the
							// line; without the argument the
							// "%name|" prefix is removed so the default remains.
							if(next_pos == end_pos + 1)
							{
								// Worked case: "%file|x]" with file=a loses "|x" to become
								// "%file]", then "a]".
								var delete_end_pos = edited_line.IndexOfAny(new char[]{' ', ']', '['}, next_pos);
								if(delete_end_pos == -1) delete_end_pos = edited_line.Length;
								edited_line = edited_line.Remove(next_pos, delete_end_pos - next_pos);
							}
							edited_line = edited_line.Replace("%"+param_key, param_val);
						}
						else
						{
							if(next_pos == end_pos + 1)
							{
								edited_line = edited_line.Replace("%"+param_key+"|", string.Empty);
							}
							else
							{
								// A key with no argument and no default logs a warning and ends
								// substitution for this line; later % markers stay as written and
								// the line is still parsed.
								Debug.LogWarning("Error:arg["+param_key+"] is empty.");
								break;
							}
						}
						
						// Searches again from the start, since each replacement shifts positions.
						percent_pos = edited_line.IndexOf("%");
						
					}
					
					// Macro lines carry line index 0; a Call inside a macro returns to the line
					// after the macro call.
					script.ParseLine(edited_line, ref command_list, ref iscript_comm_flag, 0, true);
				}
			}

			/// <summary>
			/// Sets the bare arguments without = to 1 as mp.&lt;name&gt; flags, after all earlier mp.
			/// entries are cleared. It runs as the macro runs, not when it is read ahead, so a later
			/// call does not change the flags an earlier one sees.
			/// </summary>
			private void SetArgFlags(EventScriptParser script)
			{
				// The call text's first token is the macro name, which has no '=', so mp.<macro
				// name> is set too: "[bg fast file=a]" sets mp.bg and mp.fast to 1.
				var params_ = getParamArray(this.orig_str, true);

				List<string> removing_key_list = new List<string>();
				// Keys are collected first because a Dictionary cannot be changed while it is
				// being enumerated.
				foreach(var kv in script.value_list)
				{
					if(kv.Key.IndexOf("mp.") == 0)
					{
						removing_key_list.Add(kv.Key);
					}
				}
				
				foreach(var key in removing_key_list)
				{
					script.value_list.Remove(key);
				}

				foreach(var p in params_)
				{
					int index = p.IndexOf("=");
					if(index == -1)
					{
						if(script.value_list.ContainsKey("mp."+p))
						{
							script.value_list["mp."+p] = 1;
						}
						else
						{
							script.value_list.Add("mp."+p, 1);
						}
					}
				}
			}

			/// <summary>
			/// Passes release on to every expanded command, dropping any asset requests they still
			/// hold.
			/// </summary>
			public override void release(EventScriptParser script)
			{
				foreach(var command in command_list.ToArray())
				{
					command.release(script);
				}
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				// Calls parsed without preload, as in the chapter skip look-ahead, reach here with
				// an empty queue and are expanded now.
				if(command_list.Count == 0)
				{
					preload(script);
				}
				SetArgFlags(script);

				// Runs over a snapshot with the same if-skip rule as MainCoroutine, so If blocks
				// inside a body nest with the script around the call.
				foreach(var command in command_list.ToArray())
				{
					if(!script.IsSkippedByIf)
					{
						yield return command.exec(script);
					}
					else if(command.IsIfControlCommand())
					{
						yield return command.exec(script);
					}
					command.release(script);
					// A chapter skip requested during the macro is carried out here and ends the
					// macro early, since the main loop would not see it until this command
					// finished.
					if(script.chapter_skip_flag_)
					{
						yield return script.ChapterSkipExec();
						yield break;
					}
				}
			}


			/// <summary>
			/// Chapter skip path: same expansion and flags, with every expanded command replayed
			/// through exec_on_skip and nothing waited on.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				if(command_list.Count == 0)
				{
					preload(script);
				}
				SetArgFlags(script);

				foreach(var command in command_list.ToArray())
				{
					if(!script.IsSkippedByIf)
					{
						command.exec_on_skip(script);
					}
					else if(command.IsIfControlCommand())
					{
						command.exec_on_skip(script);
					}
					command.release(script);
				}
			}
		}
		
		/// <summary>
		/// Shows a line from the string table chosen by file and row. exec here is not an iterator,
		/// so its body runs as soon as it is called and the caller then waits one frame.
		/// </summary>
		private class MsgCommand : CommandBase
		{
			private string file;
			private int row;
			public const string tag = "Msg";

			public MsgCommand(string str) 
			{
				file = getParam(str, "file", true);
				getParamInt(ref row, str, "row");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				string text = SingletonMonoBehaviour<NovelStringManager>.Instance.GetString(file, row);
				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().set_centering(false);
				NovelUtil.MessageWindowSetSpeaker(script.speaker_name);
				
				// The speaker header is logged only while the window holds no text.
				if(GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().is_empty_text())
				{
					script.AddSpeakerNameLog();
				}
				NovelUtil.MessageWindowAdd(text);
				return null;
			}
		}

		/// <summary>
		/// Sets the speaker and reserves a header for the log, showing the window first if it is
		/// hidden.
		/// </summary>
		private class SetSpeakerCommand : CommandBase
		{
			private string name;
			public const string tag = "Setspeaker";

			public SetSpeakerCommand(string str) 
			{
				name = getParam(str, "name", false);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.SetSpeaker(name);
				if(!GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().is_disp())
				{
					GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().disp();
				}
				NovelUtil.MessageWindowSetSpeaker(script.speaker_name);
				return null;
			}
		}

		/// <summary>
		/// Opens a conditional block; exp is evaluated against value_list.
		/// </summary>
		private class IfCommand : CommandBase
		{
			public string exp;
			public const string tag = "If";

			public IfCommand(string str) 
			{
				this.exp = getParam(str, "exp", true);
			}

			public override bool IsIfControlCommand()
			{
				return true;
			}
			
			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield return null;
			}
			
			public override void exec_on_skip(EventScriptParser script)
			{
				// Depth grows on every If, even inside a skipped branch, so each Endif can be
				// matched. Example: If false at depth 1 starts skipping; a nested If goes to depth
				// 2 without changing anything; its Endif returns to 1; Else at 1 finds no taken
				// branch and resumes.
				script.IfNestDepth ++;

				// Inside a skipped branch a nested If only counts depth;
				// current_executing_if_nest_depth stays on the outer block.
				if(script.IsSkippedByIf)
				{
				}
				else
				{
					// This block becomes the one whose branches are being chosen;
					// is_current_if_nest_executed records whether a branch has been taken.
					if(EvalFunction.EvalBoolean(exp, ref script.value_list))
					{
						script.current_executing_if_nest_depth = script.IfNestDepth;
						script.is_current_if_nest_executed = true;
						script.IsSkippedByIf = false;
					}
					else
					{
						script.current_executing_if_nest_depth = script.IfNestDepth;
						script.is_current_if_nest_executed = false;
						script.IsSkippedByIf = true;
					}
				}
			}
		}

		private class ElifCommand : CommandBase
		{
			public string exp;
			public const string tag = "Elsif";

			public ElifCommand(string str) 
			{
				this.exp = getParam(str, "exp", true);
			}

			public override bool IsIfControlCommand()
			{
				return true;
			}
			
			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield return null;
			}
			
			/// <summary>
			/// Does nothing for a block nested inside a skipped branch; once a branch was taken,
			/// later branches are skipped; otherwise exp decides.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				if(script.current_executing_if_nest_depth != script.IfNestDepth)
				{
				}
				else if(script.is_current_if_nest_executed)
				{
					script.IsSkippedByIf = true;
				}
				else if(!EvalFunction.EvalBoolean(exp, ref script.value_list))
				{
					script.IsSkippedByIf = true;
				}
				else
				{
					script.is_current_if_nest_executed = true;
					script.IsSkippedByIf = false;
				
				}
			}
		}
		
		private class ElseCommand : CommandBase
		{
			public const string tag = "Else";

			public ElseCommand(string str) 
			{
			}

			public override bool IsIfControlCommand()
			{
				return true;
			}
			
			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield return null;
			}
			
			/// <summary>
			/// Runs its branch only when no earlier branch of the same block was taken.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				if(script.current_executing_if_nest_depth != script.IfNestDepth)
				{
				}
				else if(script.is_current_if_nest_executed)
				{
					script.IsSkippedByIf = true;
				}
				else
				{
					script.is_current_if_nest_executed = true;
					script.IsSkippedByIf = false;
				
				}
			}
		}
		
		private class EndifCommand : CommandBase
		{
			public const string tag = "Endif";

			public EndifCommand(string str) 
			{
			}
			
			public override bool IsIfControlCommand()
			{
				return true;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield return null;
			}
			
			/// <summary>
			/// Depth always drops by one. When this closes the block being chosen, the enclosing
			/// block becomes current and skipping ends; executed is set true because the enclosing
			/// branch was running, so that block's later Elsif or Else is skipped.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				if(script.current_executing_if_nest_depth != script.IfNestDepth)
				{
					script.IfNestDepth --;
				}
				else
				{
					script.IfNestDepth --;
					script.current_executing_if_nest_depth = script.IfNestDepth;
					script.IsSkippedByIf = false;
					script.is_current_if_nest_executed = true;
				}
			}
		}
		
		/// <summary>
		/// Assigns variables in value_list from exp; it does the same during chapter skip.
		/// </summary>
		private class EvalCommand : CommandBase
		{
			public string exp;
			public const string tag = "Eval";

			public EvalCommand(string str) 
			{
				this.exp = getParam(str, "exp", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield return null;
			}
			
			public override void exec_on_skip(EventScriptParser script)
			{
				// Every assigned name starting with "sf." is copied to the user data and the
				// system data is saved at once; other names live only in value_list and the save
				// data.
				EvalFunction.EvalSubstitute(exp, ref script.value_list, (name, value) => 
				{
					if(name.IndexOf("sf.") == 0)
					{
						SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag(name, value);
						SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
					}
				});
			}
		}

		/// <summary>
		/// The P tag, ending a page.
		/// </summary>
		private class PageCommand : CommandBase
		{
			public const string tag = "P";
			
			public PageCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				// Waits for the text to finish and the page to be advanced before resetting
				// centering, closing the log line and stopping the voice.
				yield return NovelUtil.MessageWindowWaitEnd(script);
				script.is_text_centoring = false;
				if(script.his_output_)
				{
					script.AddLogTextNewline();
				}
				SoundManager.Instance.StopVoice();
				// With the voice cleared, ReplayLastVoice does nothing until another voice plays.
				script.last_play_voice = Label.VOICE.INVALID;
				yield return null;
			}
		}

		/// <summary>
		/// Adds ruby text to the message window; text keeps quoted spaces.
		/// </summary>
		private class RubyCommand : CommandBase
		{
			private string text;
			public const string tag = "Ruby";

			public RubyCommand(string str) 
			{
				text = getParam(str, "text", false);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().AddRubyText(text);
				yield return null;
			}
		}

		
		/// <summary>
		/// Clears the message window; the Er tag maps here too. Text color returns to white in the
		/// window, while last_font_color is left as is.
		/// </summary>
		private class CmCommand : CommandBase
		{
			public const string tag = "Cm";

			public CmCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowClear();
				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().set_text_color(new Color(1.0f, 1.0f, 1.0f));
				// A set speaker becomes a single space rather than empty.
				if(script.speaker_name != string.Empty)
				{
					script.speaker_name = " ";
				}
				NovelUtil.MessageWindowSetSpeakerDelayed();
				yield break;
			}
		}
		
		private class HideMessageCommand : CommandBase
		{
			public const string tag = "Hidemessage";

			public HideMessageCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowHide();
				yield return null;
			}
		}
		
		private class LayoptCommand : CommandBase
		{
			private string layer;
			private string page;
			private string visible;
			public const string tag = "Layopt";

			public LayoptCommand(string str) 
			{
				layer = getParam(str, "layer", true);
				page = getParam(str, "page", true);
				visible = getParam(str, "visible", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(layer == "message0" && visible == "false")
				{
					NovelUtil.MessageWindowHide();
				}
				yield return null;
			}
		}

		/// <summary>
		/// Only speed=nowait turns instant text on; any other value, or none, turns it off.
		/// </summary>
		private class DelayCommand : CommandBase
		{
			private string speed;
			public const string tag = "Delay";

			public DelayCommand(string str) 
			{
				speed = getParam(str, "speed", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				bool nowait = speed == "nowait";
				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().set_nowait_flag(nowait);
				yield break;
			}
		}

		/// <summary>
		/// Adds a typing pause of time × TextPut.PUT_INTERVAL into the text stream.
		/// </summary>
		private class WCCommand : CommandBase
		{
			private int time = 8;
			public const string tag = "Wc";

			public WCCommand(string str) 
			{
				int.TryParse( getParam(str, "time", true), out time );
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowAddDelay(time * TextPut.PUT_INTERVAL);
				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().notify_adding_text();
				yield break;
			}
		}

		/// <summary>
		/// Waits until the text has finished typing, then for time milliseconds; canskip=false
		/// prevents cutting the timed part short.
		/// </summary>
		private class WaitCommand : CommandBase
		{
			private int time = 0;
			public const string tag = "Wait";
			bool canskip = true;
			public WaitCommand(string str) 
			{
				int.TryParse( getParam(str, "time", true), out time );
				getParamBool(ref canskip, str, "canskip");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				var mes_win = GameObject.Find("MessageWindow").GetComponent<CommonMesWin>();
				// Exposed as CanSkip while this wait runs.
				script.canskip_flag = canskip;
				while(true)
				{
					if(mes_win.is_textput_end())
					{
						break;
					}
					yield return null;
				}

				float timer = 0;
				while((float)time/1000.0f > timer)
				{
					// After 0.6 s, an enter input ends the wait by adding 100 s to the timer and
					// setting time_scale to 100: with time=2000, pressing at 0.7 s gives about
					// 100.7 > 2 and the loop ends.
					if(NovelUtil.GetEnterInput(script) && canskip && timer > INPUT_STOP_DELAY)
					{
						script.time_scale = 100.0f;
						timer += 100.0f;
					}
					timer += Time.deltaTime;
					yield return null;
				}
				// time_scale and CanSkip return to their normal values however the wait ended.
				script.time_scale = 1.0f;
				script.canskip_flag = true;
			}
		}

		/// <summary>
		/// The L tag: waits for the text to finish and the user to advance.
		/// </summary>
		private class WaitClickCommand : CommandBase
		{
			public const string tag = "L";

			public WaitClickCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield return NovelUtil.MessageWindowWaitEnd(script);
				yield return null;
			}
		}

		/// <summary>
		/// The R tag: a line break in the window, or in choice mode a new choice line entry.
		/// </summary>
		private class LineBreakCommand : CommandBase
		{
			public const string tag = "R";

			public LineBreakCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(script.is_choice_mode)
				{
					SelectionMsgData msg = new SelectionMsgData();
					script.selection_msg_data.Add(msg);
					yield break;
				}
				NovelUtil.MessageWindowAdd("\n");
				if(script.his_output_)
				{
					script.AddSpeakerNameLog();
				}
				
				if(script.his_output_)
				{
					script.AddLogTextNewline();
				}
				yield return null;
			}
		}

		/// <summary>
		/// Evaluates exp as an integer and appends its decimal text to the window.
		/// </summary>
		private class EmbCommand : CommandBase
		{
			private string exp;
			public const string tag = "Emb";

			public EmbCommand(string str) 
			{
				this.exp = getParam(str, "exp", true);
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				NovelUtil.MessageWindowAdd(EvalFunction.EvalInt(exp, ref script.value_list).ToString());
				yield return null;
			}
		}

		/// <summary>
		/// Jumps to a label, optionally in another script file.
		/// </summary>
		private class JumpCommand : CommandBase
		{
			private string target;
			private string storage;
			private bool mes_cont = false;
			public const string tag = "Jump";

			public JumpCommand(string str) 
			{
				target = getParam(str, "target", true);
				storage = getParam(str, "storage", true);
				// mes is read only when given; mes=true keeps the message window shown across the
				// jump.
				if(getParam(str, "mes") != string.Empty)
				{
					getParamBool(ref mes_cont, str, "mes");
				}
			}

			public override String GetTypeStr()
			{
				return tag;
			}
			
			public override IEnumerator exec(EventScriptParser script)
			{
				// A storage jump drops a ".ks" suffix. When it names another script, a target not
				// found there leaves the reader at the new script's first line.
				if(storage != string.Empty)
				{
					script.JumpScript(storage.Replace(".ks",string.Empty), target, !mes_cont, -1);
				}
				else if(script.jump_target_list.ContainsKey(target))
				{
					script.JumpScript(string.Empty, target, !mes_cont, -1);
				}
				yield break;
			}
			
			/// <summary>
			/// Chapter skip stops before a jump.
			/// </summary>
			public override bool SkipStopCommand()
			{
				return true;
			}
		}

		/// <summary>
		/// Calls a label in the same script, to be left again with Return.
		/// </summary>
		private class CallCommand : CommandBase
		{
			private string target;
			private int line_number;
			public const string tag = "Call";

			public CallCommand(string str, EventScriptParser script) 
			{
				target = getParam(str, "target", true);
				line_number = script.script_reader_.reading_line_number + 1;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				// An unknown label does nothing and pushes no return line.
				if(script.jump_target_list.ContainsKey(target))
				{
					// The stored return point is the line after the reader line at parse time, so
					// Return resumes on the line after the Call.
					script.jump_return_target_stack.Add(line_number);
					script.JumpScript(string.Empty, target, true, -1);
				}
				return null;
			}
			
			public override bool SkipStopCommand()
			{
				return true;
			}
		}

		/// <summary>
		/// Returns to the line saved by the latest Call; with no saved line it does nothing.
		/// </summary>
		private class ReturnCommand : CommandBase
		{
			public const string tag = "Return";

			public ReturnCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(script.jump_return_target_stack.Count > 0)
				{
					int target_line = script.jump_return_target_stack.Count-1;
					// The explicit line index overrides any label lookup in JumpScript; the entry
					// is then removed from the end of the list, which serves as the stack top.
					script.JumpScript(string.Empty, string.Empty, true, script.jump_return_target_stack[target_line]);
					script.jump_return_target_stack.RemoveAt(target_line);
				}
				return null;
			}
			
			public override bool SkipStopCommand()
			{
				return true;
			}
		}

		/// <summary>
		/// Shows or hides a still image on a numbered layer (base is -1) and page, with optional
		/// tint, gamma and grayscale.
		/// </summary>
		private class ImageCommand : CommandBase
		{
			private string storage;
			private int layer;
			private int x;
			private int y;
			private string page;
			private bool visible = true; private bool grayscale;
			public const string tag = "Image";
			private float bgamma = 1.0f;
			private float ggamma = 1.0f;
			private float rgamma = 1.0f;
			private int bceil = 255;
			private int gceil = 255;
			private int rceil = 255;

			private AssetBundleRequest res1;
			private AssetBundleRequest res2;
			private AssetBundleRequest res3;

			public ImageCommand(string str) 
			{
				storage = getParam(str, "storage", true);
				if(getParam(str, "layer", true) == "base")
				{
					layer = -1;
				}
				else
				{	
					int.TryParse(getParam(str, "layer", true), out layer);
				}
				
				page = getParam(str, "page", true);
				
				// visible defaults to true and is read only when given.
				if(getParam(str, "visible", true) != string.Empty)
				{
					getParamBool(ref visible, str, "visible");
				}

				getParamInt(ref x, str, "x");
				getParamInt(ref y, str, "y");

				getParamInt(ref bceil, str, "bceil");
				getParamInt(ref gceil, str, "gceil");
				getParamInt(ref rceil, str, "rceil");
				getParamFloat(ref bgamma, str, "bgamma");
				getParamFloat(ref ggamma, str, "ggamma");
				getParamFloat(ref rgamma, str, "rgamma");

				if(getParam(str, "grayscale") != string.Empty)
				{
					getParamBool(ref grayscale, str, "grayscale");
				}
			}

			public override void preload(EventScriptParser script)
			{
				// With the English language flag, the English bundle is tried first and the
				// default bundle used when that returns null.
				if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_EN))
				{
					res2 = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetDataAsync("bgimage_en", storage);
					if(res2 == null)
					{
						res1 = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetDataAsync("bgimage", storage);
					}
				}
				else
				{
					res1 = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetDataAsync("bgimage", storage);
				}
			}

			public override void release(EventScriptParser script)
			{
				res1 = null;
				res2 = null;
				res3 = null;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(visible)
				{
					Vector3 gamma = new Vector3(this.rgamma, this.ggamma, this.bgamma);
					// Gamma counts as set only when it is more than 0.01 from (1,1,1); rgamma
					// 1.005 alone gives a distance of 0.005 and is ignored.
					bool is_gamma = Vector3.Distance(gamma, Vector3.one) > 0.01f;
					Color?	color = null;
					if(rceil != 255 || gceil != 255 || bceil != 255)
					{
						color = new Color(rceil/255.0f, gceil/255.0f, bceil/255.0f);
					}

					NovelUtil.StillDisp(storage, layer, page, new Vector2(x,y));

					// Without tint, gamma or grayscale the layer is reset to white with none of
					// them, so settings from an earlier image on that layer are not kept.
					if(color != null || is_gamma || grayscale)
					{
						NovelUtil.StillSetColor(layer.ToString(), page, "ScriptImage", false, color, is_gamma ? gamma : (Vector3?)null, grayscale);
					}
					else
					{
						NovelUtil.StillSetColor(layer.ToString(), page, "ScriptImage", false, Color.white, null, false);
					}
					// Remembered so ChapterSkipExec can put the last background back on layer 0.
					script.reserved_bg_image = storage;
				}
				else
				{
					NovelUtil.StillHide(layer, page);
					script.reserved_bg_image = string.Empty;
				}
				yield break;
			}

			/// <summary>
			/// Chapter skip only records the background, shown or cleared, for ChapterSkipExec to
			/// restore.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				script.reserved_bg_image = visible ? storage : string.Empty;
			}
		}
		
		/// <summary>
		/// Hides a still image; page defaults to fore and layer base is -1.
		/// </summary>
		private class FreeImageCommand : CommandBase
		{
			private int layer;
			private string page;
			public const string tag = "Freeimage";

			public FreeImageCommand(string str) 
			{
				if(getParam(str, "layer", true) == "base")
				{
					layer = -1;
				}
				else
				{	
					int.TryParse(getParam(str, "layer", true), out layer);
				}
				page = getParam(str, "page", true);
				
				if(page == string.Empty)
				{
					page = "fore";
				}
				
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield break;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				NovelUtil.StillHide(layer, page);
			}
		}

		/// <summary>
		/// Starts a page transition without waiting for it: universal uses a rule texture from
		/// ui_images, crossfade and scroll need none, and any other method does nothing. Times are
		/// in milliseconds.
		/// </summary>
		private class TransCommand : CommandBase
		{
			private string method;
			private int time = 3000;
			private int vague = 500;
			private string rule;
			private string from;
			public const string tag = "Trans";
			public TransCommand(string str) 
			{
				method = getParam(str, "method", true);
				getParamInt(ref time, str, "time");
				getParamInt(ref vague, str, "vague");
				from = getParam(str, "from");
				rule = getParam(str, "rule");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(method == "universal")
				{
					var tex = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetData("ui_images", rule) as Texture;
					NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
					// vague is scaled by 1/512: vague=500 gives about 0.977, and time=3000 gives
					// 3.0 seconds.
					page_manager.RequestUniversalTransition(tex, (float)time / 1000f, (float)vague/256.0f/2.0f);
				}
				else if(method == "crossfade")
				{
					NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
					page_manager.RequestCrossFadeTransition((float)time / 1000f);
				}
				else if(method == "scroll")
				{
					NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
					page_manager.RequestScrollTransition((float)time / 1000f, from);
				}
				yield break;
			}
		}

		/// <summary>
		/// The Wt tag: waits for the running transition to end.
		/// </summary>
		private class TransWaitCommand : CommandBase
		{
			public const string tag = "Wt";
			bool canskip = true;

			public TransWaitCommand(string str) 
			{
				getParamBool(ref canskip, str, "canskip");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.canskip_flag = canskip;
				NovelPageManager page_manager = GameObject.Find("NovelSceneRoot").GetComponent<NovelPageManager>();
				float input_delay = INPUT_STOP_DELAY;
				while(page_manager.IsTransitionState())
				{
					// After 0.6 s, an enter input with canskip on ends the transition and sets
					// time_scale to 10 until the wait ends.
					if(canskip && NovelUtil.GetEnterInput(script) && input_delay < 0.0f)
					{
						script.time_scale = 10.0f;
						page_manager.SkipTrans();
					}
					input_delay -=Time.deltaTime;
					yield return null;
				}
				script.time_scale = 1.0f;
				// One more frame passes before CanSkip returns to true.
				yield return null;
				script.canskip_flag = true;
			}
		}

		/// <summary>
		/// Changes color, italic and size for following text.
		/// </summary>
		private class FontCommand : CommandBase
		{
			private bool set_color = false;
			private Color color;
			private string italic;
			private int size = -1;

			public const string tag = "Font";

			public FontCommand(string str) 
			{
				string color_str = getParam(str, "color", true);
				// Quotes and a 0x prefix are removed before the hex parse.
				if(color_str != string.Empty)
				{
					color_str = color_str.Replace("\"",string.Empty);
					color_str = color_str.Replace("0x",string.Empty);
					try 
					{
						// Color is read as hex RRGGBB, e.g. "0xff8000" gives r=1, g≈0.5, b=0. On a
						// parse error set_color stays false, so the current color is kept.
						int number = System.Convert.ToInt32(color_str, 16);
						color.r = (float)((number >> 16) & 0xFF) / 255.0f; 
						color.g = (float)((number >> 8) & 0xFF) / 255.0f; 
						color.b = (float)(number & 0xFF) / 255.0f; 
						color.a = 1.0f; 
						set_color = true;
					}
					catch(System.FormatException)
					{
						Debug.Log("parse error : " + color_str);
					}
				}

				italic = getParam(str, "italic", true);
				// size=default takes the current default size; otherwise size stays -1 when
				// absent, and only positive sizes are applied.
				if(getParam(str, "size", true) == "default")
				{
					size = MessWinSetting.GetCurrentDefaultFontSize();
				}
				else
				{
					getParamInt(ref size, str, "size");
				}
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(set_color)
				{
					script.SetFontColor(color);
				}

				if(italic != string.Empty)
				{
					// Only "true" opens italics; any other non-empty value closes them, in the
					// window and, when history output is on, in the log.
					if(italic == "true")
					{
						if(script.his_output_)
						{
							script.AddSpeakerNameLog();
							script.AddLogText("<I>");
						}
						GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().addItalicTag(true);
					}
					else
					{
						if(script.his_output_)
						{
							script.AddSpeakerNameLog();
							script.AddLogText("</I>");
						}
						GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().addItalicTag(false);
					}
				}

				if(size > 0)
				{
					// Sizes are given on a base of 18 and scaled to BASE_FONT_SIZE with rounding:
					// size 18 gives BASE_FONT_SIZE and size 36 gives twice it, rounded to an
					// integer.
					GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().addSizeTag((int)((float)size / 18.0f * CommonMesWin.BASE_FONT_SIZE + 0.5f));
				}
				yield break;
			}
		}

		/// <summary>
		/// Sets the font color back to white; SetFontColor has already set last_font_color to
		/// white, so both tags added are white.
		/// </summary>
		private class ResetFontCommand : CommandBase
		{
			public const string tag = "Resetfont";

			public ResetFontCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.SetFontColor(Color.white);
				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().addColorTag(script.last_font_color);
				yield break;
			}
		}

		/// <summary>
		/// Plays a BGM by storage name at volume percent, 100 giving 1.0; a name that does not map
		/// to a label plays nothing.
		/// </summary>
		private class PlayBGMCommand : CommandBase
		{
			private Label.BGM storage;
			private int volume = 100;
			public const string tag = "Playbgm";

			public PlayBGMCommand(string str) 
			{
				storage = BGMLabel.GetLabel(getParam(str, "storage", false));
				getParamInt(ref volume, str, "volume");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				if(storage != Label.BGM.INVALID)
				{					
					SoundManager.Instance.PlayBGM(storage, SoundManager.BGM_LAYER.FIELD_DEFAULT, (float)volume / 100.0f, false, 0.0f, 1.0f);
				}
				// Unused assets are released after every Playbgm.
				Resources.UnloadUnusedAssets();
				return null;
			}

			/// <summary>
			/// Chapter skip only records the BGM; ChapterSkipExec starts it once the skip ends.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				script.reserved_bgm = storage;
			}
		}

		/// <summary>
		/// Fades a BGM in over time milliseconds, 1000 giving 1.0 s.
		/// </summary>
		private class FadeinBGMCommand : CommandBase
		{
			private Label.BGM storage;
			private int time = 1000;
			private int volume = 100;
			public const string tag = "Fadeinbgm";

			public FadeinBGMCommand(string str) 
			{
				storage = BGMLabel.GetLabel(getParam(str, "storage", false));
				getParamInt(ref time, str, "time");
				getParamInt(ref volume, str, "volume");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.PlayBGM(storage, SoundManager.BGM_LAYER.FIELD_DEFAULT, (float)volume / 100.0f, true, (float)time/1000f, 0.0f);

				return null;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				script.reserved_bgm = storage;
			}
		}

		private class XchgBGMCommand : CommandBase
		{
			private Label.BGM storage;
			private int time = 1000;
			private int volume = 100;
			private int overlap = 1000;
			public const string tag = "Xchgbgm";
			
			public XchgBGMCommand(string str) 
			{
				storage = BGMLabel.GetLabel(getParam(str, "storage", false));
				getParamInt(ref time, str, "time");
				getParamInt(ref volume, str, "volume");
				getParamInt(ref overlap, str, "overlap");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				// Overlap is clamped to time and passed as a fraction: time 1000 with overlap 500
				// gives 0.5, and overlap 3000 is cut to 1000, giving 1.0.
				if(overlap > time)
				{
					overlap = time;
				}
				SoundManager.Instance.PlayBGM(storage, SoundManager.BGM_LAYER.FIELD_DEFAULT, (float)volume / 100.0f, true, (float)time/1000f, (float)overlap/(float)time);
				
				return null;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				script.reserved_bgm = storage;
			}
		}
		
		/// <summary>
		/// Changes BGM volume over time; it is not recorded for chapter skip.
		/// </summary>
		private class FadeBGMCommand : CommandBase
		{
			private int time = 1000;
			private int volume = 100;
			public const string tag = "Fadebgm";
			
			public FadeBGMCommand(string str) 
			{
				getParamInt(ref time, str, "time");
				getParamInt(ref volume, str, "volume");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.ChangeBGMVolume((float)volume/100.0f, (float)time/1000f);
				return null;
			}
		}

		/// <summary>
		/// Fades the BGM out; chapter skip records that no BGM plays.
		/// </summary>
		private class FadeOutBGMCommand : CommandBase
		{
			private int time = 1000;
			public const string tag = "Fadeoutbgm";

			public FadeOutBGMCommand(string str) 
			{
				getParamInt(ref time, str, "time");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, (float)time/1000f);
				
				return null;

			}

			public override void exec_on_skip(EventScriptParser script)
			{
				script.reserved_bgm = Label.BGM.INVALID;
			}
		}
		
		/// <summary>
		/// Pause and resume are not recorded for chapter skip.
		/// </summary>
		private class PauseBGMCommand : CommandBase
		{
			public const string tag = "Pausebgm";

			public PauseBGMCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.PauseBGM();
				return null;
			}
		}
		
		private class ResumeBGMCommand : CommandBase
		{
			public const string tag = "Resumebgm";

			public ResumeBGMCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.UnpauseBGM();
				return null;
			}
		}
		
		private class StopBGMCommand : CommandBase
		{
			public const string tag = "Stopbgm";

			public StopBGMCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
				
				return null;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				script.reserved_bgm = Label.BGM.INVALID;
			}
		}
		
		/// <summary>
		/// Plays a voice unless the user has muted its speaker, and records it for replay.
		/// </summary>
		private class VoiceCommand : CommandBase
		{
			private Label.VOICE file;
			public const string tag = "Voice";

			public VoiceCommand(string str) 
			{
				file = VOICELabel.GetLabel(getParam(str, "file", false));
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				bool is_mute = true;
				string voice_file = VOICELabel.GetFileName(file);
				
				// The speaker is chosen by the first code, in this order, that the voice file name
				// contains; a name with none of them uses the setting for others.
				if (voice_file.IndexOf("A000") != -1)
				{
					// This first code is muted only when both of its two flags are set.
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MORGANA) && SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_JACOPO);
				}
				else if (voice_file.IndexOf("A001") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MORGANA);
				}
				else if (voice_file.IndexOf("A002") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_JACOPO);
				}
				else if (voice_file.IndexOf("A003") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MICHEL);
				}
				else if (voice_file.IndexOf("A004") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_GISELLE);
				}
				else if (voice_file.IndexOf("A005") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MELL);
				}
				else if (voice_file.IndexOf("A006") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_NELLIE);
				}
				else if (voice_file.IndexOf("A007") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_YUKIMASA);
				}
				else if (voice_file.IndexOf("A008") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_PAULINE);
				}
				else if (voice_file.IndexOf("A009") != -1)
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_MARIA);
				}
				else
				{
					is_mute = SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.MUTE_OTHER);
				}
				
				if(!is_mute)
				{
					// In skip mode the voice is not played but is still recorded, so
					// ReplayLastVoice can play it.
					if(!script.IsSkipMode)
					{
						SoundManager.Instance.PlayVoice(file);
					}
					script.last_play_voice = file;
				}

				// The log gets a "<V:n>" marker with the label's integer value whether or not the
				// voice was muted.
				script.AddSpeakerNameLog();
				script.AddLogText("<V:"+(int)file+">");
				return null;
			}
		}

		/// <summary>
		/// Plays a sound effect at once; buf stays -1 when absent, volume is a percent and loop
		/// comes from getParamBool.
		/// </summary>
		private class PlaySECommand : CommandBase
		{
			private Label.SE storage;
			private int buf = -1;
			private int volume = 100;
			private bool loop;
			public const string tag = "Playse";

			public PlaySECommand(string str) 
			{
				storage = SELabel.GetLabel(getParam(str, "storage", false));
				getParamInt(ref buf, str, "buf");
				getParamInt(ref volume, str, "volume");
				getParamBool(ref loop, str, "loop");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.PlaySE(storage, 0.0f, (float)volume / 100.0f, buf, loop);

				return null;
			}
		}

		/// <summary>
		/// Like Playse but fades in over time milliseconds; storage here is read with quoted spaces
		/// removed.
		/// </summary>
		private class FadeinSECommand : CommandBase
		{
			private Label.SE storage;
			private int buf = -1;
			private int volume = 100;
			private int time = 1000;
			private bool loop;
			public const string tag = "Fadeinse";

			public FadeinSECommand(string str) 
			{
				storage = SELabel.GetLabel(getParam(str, "storage", true));
				getParamInt(ref buf, str, "buf");
				getParamInt(ref volume, str, "volume");
				getParamInt(ref time, str, "time");
				getParamBool(ref loop, str, "loop");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.PlaySE(storage, (float)time / 1000.0f, (float)volume / 100.0f, buf, loop);

				return null;
			}
		}

		/// <summary>
		/// Stops the sound effect in buf at once; buf keeps -1 when absent.
		/// </summary>
		private class StopSECommand : CommandBase
		{
			private int buf = -1;
			public const string tag = "Stopse";

			public StopSECommand(string str) 
			{
				getParamInt(ref buf, str, "buf");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.StopSE(0.0f, buf);
				
				return null;
			}
		}
		
		private class FadeoutSECommand : CommandBase
		{
			private int buf = -1;
			private int time = 1000;
			public const string tag = "Fadeoutse";

			public FadeoutSECommand(string str) 
			{
				getParamInt(ref buf, str, "buf");
				getParamInt(ref time, str, "time");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.StopSE((float)time / 1000.0f, buf);
				
				return null;
			}
		}
		
		private class SEFadeCommand : CommandBase
		{
			private int buf = -1;
			private int time = 1000;
			private int volume = 100;
			public const string tag = "Sefade";

			public SEFadeCommand(string str) 
			{
				getParamInt(ref buf, str, "buf");
				getParamInt(ref time, str, "time");
				getParamInt(ref volume, str, "volume");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.ChangeSEVolume((float)time / 1000.0f, (float)volume / 100.0f, buf);
				
				return null;
			}
		}

		/// <summary>
		/// Starts a video with fade times given in milliseconds; a looping video is recorded in
		/// PlayingLoopVideo.
		/// </summary>
		private class PlayVideoCommand : CommandBase
		{
			private string storage;
			private bool is_loop;
			private int fade_time;
			private int fadeout_time;
			public const string tag = "Playvideo";

			public PlayVideoCommand(string str) 
			{
				storage = getParam(str, "storage", true);
				getParamBool(ref is_loop, str, "loop");
				getParamInt(ref fade_time, str, "fade_time");
				getParamInt(ref fadeout_time, str, "fadeout_time");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				VideoPlayerControl player = GameObject.Find("Video Player").GetComponent<VideoPlayerControl>();
				player.PlayMovie(storage, is_loop, (float)fade_time/1000.0f, 1.0f);
				
				// The fade-out duration is set only when fadeout_time is non-zero.
				if(fadeout_time != 0)
				{
					player.SetFadeoutDurartion((float)fadeout_time/1000.0f);
				}

				if(is_loop)
				{
					script.PlayingLoopVideo = storage;
				}
				yield break;
			}
		}

		/// <summary>
		/// Waits for the video to end while input is disabled.
		/// </summary>
		private class WaitVideoCommand : CommandBase
		{
			private bool skippable = true;
			public const string tag = "Waitvideo";

			public WaitVideoCommand(string str) 
			{
				if( getParam(str, "skippable", true) != string.Empty)
				{
					getParamBool(ref skippable, str, "skippable");
				}
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield return null;
				VideoPlayerControl video_player = GameObject.Find("Video Player").GetComponent<VideoPlayerControl>();
				float input_delay = INPUT_STOP_DELAY;
				script.input_disabled = true;
				
				UI_Playback playback_ui = GameObject.Find("UI_Playback_Root").GetComponent<UI_Playback>();
				if(playback_ui.IsActive())
				{
					playback_ui.Close();
				}

				while(video_player.IsPlaying())
				{
					// The user can cut a video short only if skippable and the current label is
					// already marked as read; a pending chapter skip stops it regardless, since &&
					// binds tighter than || in the test below.
					bool skippable_and_read = skippable && SingletonMonoBehaviour<UserData>.Instance.IsAlreadyRead(script.CurrentTag);

					if(skippable_and_read && NovelUtil.GetEnterInput(script) && input_delay < 0.0f || script.chapter_skip_flag_)
					{
						video_player.StopMovie(0.0f);
						break;
					}
					input_delay -= Time.deltaTime;
					yield return null;
				}
				script.input_disabled = false;
				script.canskip_flag = true;
			}
		}

		/// <summary>
		/// Stops the video over fade_time ms, re-enables input and clears PlayingLoopVideo; chapter
		/// skip does the same at once.
		/// </summary>
		private class StopVideoCommand : CommandBase
		{
			private int fade_time;
			public const string tag = "Stopvideo";

			public StopVideoCommand(string str) 
			{
				getParamInt(ref fade_time, str, "fade_time");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				VideoPlayerControl player = GameObject.Find("Video Player").GetComponent<VideoPlayerControl>();
				player.StopMovie((float)fade_time/1000.0f);
				
				script.input_disabled = false;
				script.PlayingLoopVideo = string.Empty;
				yield break;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				VideoPlayerControl player = GameObject.Find("Video Player").GetComponent<VideoPlayerControl>();
				player.StopMovie(0.0f);
				
				script.input_disabled = false;
				script.PlayingLoopVideo = string.Empty;
			}
		}

		/// <summary>
		/// Clones the PetalEffect object under the same parent with the same local position and
		/// scale, names it PetalEffectClone, and plays its Petal particle system.
		/// </summary>
		private class LeafInitCommand : CommandBase
		{
			public const string tag = "Leafinit";

			public LeafInitCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				GameObject petal = GameObject.Find("PetalEffect");

				GameObject instance = GameObject.Instantiate(petal);
				instance.transform.parent = petal.transform.parent;
				instance.transform.localPosition = petal.transform.localPosition;
				instance.transform.localScale = petal.transform.localScale;

				instance.name = "PetalEffectClone";

				instance.transform.Find("Petal").GetComponent<ParticleSystem>().Play(true);
				
				yield break;
			}
		}

		/// <summary>
		/// Fades out the object named PetalEffectClone if one exists; ChapterSkipExec does the same
		/// on a chapter skip.
		/// </summary>
		private class LeafUnInitCommand : CommandBase
		{
			public const string tag = "Leafuninit";

			public LeafUnInitCommand(string str) 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				GameObject instance = GameObject.Find("PetalEffectClone");
				if(instance)
				{
					instance.GetComponent<EffectAlpha>().RequestFadeOut(false);
				}
				yield break;
			}
		}

		/// <summary>
		/// Sets the chapter title and may auto-save; chapter skip stops before it.
		/// </summary>
		private class TitleCommand : CommandBase
		{
			private string name;
			public const string tag = "Title";

			public TitleCommand(string str) 
			{
				name = getParam(str, "name", false);
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.Title = name;
				if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.ENABLE_AUTO_SAVE_TITLE) && !script.autosave_disabled)
				{
					NovelSceneMain novel_scene_main = GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>();
					// An auto-save first waits for any save already in progress.
					while(novel_scene_main.IsSaving)
					{
						yield return null;
					}
					yield return NovelUtil.RequestAutoSaveAsync();
				}
				Resources.UnloadUnusedAssets();
				yield break;
			}

			public override bool SkipStopCommand()
			{
				return true;
			}
		}
		
		/// <summary>
		/// Writes txt to the log only, after a pending speaker header.
		/// </summary>
		private class HisoutCommand : CommandBase
		{
			private string txt;
			public const string tag = "Hisout";

			public HisoutCommand(string str) 
			{
				txt = getParam(str, "txt", false);
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.AddSpeakerNameLog();
				script.AddLogText(txt);
				yield break;
			}
		}
		
		
		/// <summary>
		/// Writes a name header to the log: name if given, else the current speaker. A name equal
		/// to the current speaker writes nothing beyond a pending header.
		/// </summary>
		private class HisnameCommand : CommandBase
		{
			private string name;
			public const string tag = "Hisname";

			public HisnameCommand(string str) 
			{
				name = getParam(str, "name", false);
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				var current_name = script.speaker_name;
				script.AddSpeakerNameLog();
				if(name != string.Empty)
				{
					if(name == current_name)
					{
						yield break;
					}
					else
					{
						current_name = name;
					}
				}
				
				// Japanese uses full-width dashes around the name, other languages ASCII hyphens;
				// AddLogTextNewline checks for these trailing dashes.
				if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_JP))
				{
					script.AddLogText("－ "+current_name+" －");
				}
				else
				{
					script.AddLogText("- "+current_name+" -");
				}
				yield break;
			}
		}

		/// <summary>
		/// Writes an empty line to the log after a pending speaker header.
		/// </summary>
		private class HrCommand : CommandBase
		{
			private string txt;
			public const string tag = "Hr";

			public HrCommand(string str) 
			{
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.AddSpeakerNameLog();
				script.AddLogTextNewline();
				yield break;
			}
		}
		
		/// <summary>
		/// Turns history output on or off; without output= nothing changes, and chapter skip
		/// applies it too.
		/// </summary>
		private class HistoryCommand : CommandBase
		{
			private bool is_exist_output;
			private bool output;
			public const string tag = "History";

			public HistoryCommand(string str) 
			{
				if(getParam(str, "output", true) != string.Empty)
				{
					is_exist_output = true;
					getParamBool(ref output, str, "output");
				}
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield break;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				if(is_exist_output)
				{
					script.his_output_ = output;
				}
			}
		}

		/// <summary>
		/// Turns auto-saves at choices and titles off or on; without enabled= nothing changes.
		/// </summary>
		private class UnityAutoSaveCommand : CommandBase
		{
			private bool is_exist_enabled;
			private bool enabled;
			public const string tag = "Unityautosave";

			public UnityAutoSaveCommand(string str) 
			{
				if(getParam(str, "enabled", true) != string.Empty)
				{
					is_exist_enabled = true;
					getParamBool(ref enabled, str, "enabled");
				}
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				exec_on_skip(script);
				yield break;
			}

			public override void exec_on_skip(EventScriptParser script)
			{
				if(is_exist_enabled)
				{
					script.autosave_disabled = !enabled;
				}
			}
		}

		/// <summary>
		/// Leaves the novel scene for a Unity scene by name after fading to black or crossfading;
		/// stop_bgm defaults to true.
		/// </summary>
		private class LoadSceneCommand : CommandBase
		{
			private string name;
			private bool is_crossfade;
			bool stop_bgm = true;
			public const string tag = "Loadscene";

			public LoadSceneCommand(string str) 
			{
				name = getParam(str, "name", true);
				getParamBool(ref is_crossfade, str, "is_crossfade");
				getParamBool(ref stop_bgm, str, "stop_bgm");
			}

			public override String GetTypeStr()
			{
				return tag;
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				script.input_disabled = true;
				if(stop_bgm)
				{
					SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
				}
				if(is_crossfade)
				{
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_CROSS, 0.5f);
				}
				else
				{
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
				}
				while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
				{
					yield return null;
				}
				
				SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
				yield return new WaitForSecondsRealtime(0.5f);
				SoundManager.Instance.StopSE(0.5f, -1);
				// The current script name is stored in the transition init data before the load.
				SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name = script.active_event_script.name;
				UnityEngine.SceneManagement.SceneManager.LoadScene(name);
			}

			/// <summary>
			/// Chapter skip requests the fade and loads the scene at once without waiting;
			/// reserved_bgm is cleared when BGM is stopped.
			/// </summary>
			public override void exec_on_skip(EventScriptParser script)
			{
				SoundManager.Instance.StopSE(0.5f, -1);
				if(stop_bgm)
				{
					SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
					script.reserved_bgm = Label.BGM.INVALID;
				}

				if(is_crossfade)
				{
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_CROSS, 0.5f);
				}
				else
				{
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_BLACK, 0.5f);
				}
				
				SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name = script.active_event_script.name;
				SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
				UnityEngine.SceneManagement.SceneManager.LoadScene(name);
			}
		}

		/// <summary>
		/// Shows a face image in the message window frame.
		/// </summary>
		private class MesWinFaceCommand : CommandBase
		{
			private string frame;
			private AssetBundleRequest res;
			public const string tag = "Meswinface";

			public MesWinFaceCommand(string str) 
			{
				frame = getParam(str, "frame", true);
			}

			public override void preload(EventScriptParser script)
			{
				// The pack name is the part of frame before the first '_': frame "abc_01" loads
				// pack "abc". frame must contain '_'.
				res = SingletonMonoBehaviour<MyAssetBundleManager>.Instance.GetDataAsync("fgimage_pack", frame.Substring(0, frame.IndexOf("_")));
			}

			public override void release(EventScriptParser script)
			{
				res = null;
			}
			
			public override IEnumerator exec(EventScriptParser script)
			{
				yield return null; 
				yield return null; 

				bool is_fade = false;
				// Outside skip mode the change happens under a 0.3 s crossfade that is waited on.
				if(!script.IsSkipMode)
				{
					is_fade = true;
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeIn(FadeManager.FadeTypeEnum.FADE_CROSS, 0.3f);
				}
				yield return null; 

				GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().GetFaceImageCtrl().Disp(frame); 

				while(true) 
				{
					if(!GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().GetFaceImageCtrl().IsMoving()) break; 

					yield return null; 
				}
				if(is_fade)
				{
					SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.3f);
					while(SingletonMonoBehaviour<FadeManager>.Instance.isChanging())
					{
						yield return null;
					}
				}
			}
		}
		
		/// <summary>
		/// Shakes the screen for time milliseconds; amplitudes are scaled by
		/// NovelUtil.target_image_scale and passed vertical first, then horizontal.
		/// </summary>
		private class QuakeCommand : CommandBase
		{
			int time = 1000;
			int hmax;
			int vmax;
			public const string tag = "Quake";
			
			public QuakeCommand(string str) 
			{
				getParamInt(ref time, str, "time");
				getParamInt(ref hmax, str, "hmax");
				getParamInt(ref vmax, str, "vmax");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SingletonMonoBehaviour<QuakeControlManager>.Instance.Play((float)time/1000.0f, vmax * NovelUtil.target_image_scale, hmax * NovelUtil.target_image_scale); 
				yield break;
			}
		}
		
		/// <summary>
		/// Changes BGM volume to volume percent over 2 seconds.
		/// </summary>
		private class BGMOptCommand : CommandBase
		{
			private int volume = 100;
			public const string tag = "Bgmopt";

			public BGMOptCommand(string str) 
			{
				getParamInt(ref volume, str, "volume");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				SoundManager.Instance.ChangeBGMVolume((float)volume/100.0f, 2.0f);
				yield break;
			}
		}

		private class VibrateCommand : CommandBase
		{
			private int largeMotor;
			private int smallMotor;
			private float duration;
			public const string tag = "Vibrate";

			public VibrateCommand(string str) 
			{
				getParamInt(ref largeMotor, str, "largeMotor");
				getParamInt(ref smallMotor, str, "smallMotor");
				getParamFloat(ref duration, str, "duration");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield break;
			}
		}

		private class LightbarCommand : CommandBase
		{
			private int r;
			private int g;
			private int b;
			public const string tag = "Lightbar";

			public LightbarCommand(string str) 
			{
				getParamInt(ref r, str, "r");
				getParamInt(ref g, str, "g");
				getParamInt(ref b, str, "b");
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield break;
			}
		}

		private class ResetLightbarCommand : CommandBase
		{
			public const string tag = "Resetlightbar";

			public ResetLightbarCommand() 
			{
			}

			public override IEnumerator exec(EventScriptParser script)
			{
				yield break;
			}
		}
		
		/// <summary>
		/// Speed factor set to 100 or 10 while a wait is being cut short and back to 1 afterwards.
		/// </summary>
		internal float time_scale = 1.0f;
		/// <summary>
		/// False while a Wait or Wt with canskip=false runs; exposed as CanSkip.
		/// </summary>
		private bool canskip_flag = true;

		/// <summary>
		/// Number of If blocks open now, counted even inside skipped branches; JumpScript resets it
		/// on a script change.
		/// </summary>
		private int if_nest_depth = 0;
		/// <summary>
		/// Log lines kept; AddLogTextNewline drops the oldest once this many exist.
		/// </summary>
		const int MAX_LOG_LINE = 200;
		
		/// <summary>
		/// History log, one entry per line; the last entry is the line being written to.
		/// </summary>
		private List<string> message_log_ = new List<string>();
		
		/// <summary>
		/// Script variables for If, Elsif, Eval and Emb. mp. names hold the current macro's bare
		/// arguments and sf. names are mirrored to the user data; MainCoroutine fills it from the
		/// user data at start.
		/// </summary>
		private Dictionary<string, int> value_list = new Dictionary<string, int>();
		
		/// <summary>
		/// Return lines pushed by Call and popped by Return; the last element is the top.
		/// </summary>
		private List<int> jump_return_target_stack = new List<int>();
		/// <summary>
		/// Full label line to its 0-based line index in the active script; built by OnChangeScript,
		/// cleared by JumpScript on a script change.
		/// </summary>
		private Dictionary<string, int> jump_target_list = new Dictionary<string, int>();

		/// <summary>
		/// Number of lines to skip from the top of the script before reading again; -1 means no
		/// jump is pending. Set by JumpScript and consumed by MainCoroutine.
		/// </summary>
		public int jump_reserved_line_index = -1;
		
		/// <summary>
		/// Character registry and display state; Update ticks it every frame.
		/// </summary>
		CharacterLayersManager chara_layers = new CharacterLayersManager();

		/// <summary>
		/// State gathered while chapter skip replays commands: the BGM and background image to
		/// restore when it ends.
		/// </summary>
		Label.BGM reserved_bgm = Label.BGM.INVALID;
		string reserved_bg_image = string.Empty;

		/// <summary>
		/// Name of the macro being recorded while is_macro_mode is set.
		/// </summary>
		string making_macro_name = string.Empty;
		
		private float auto_wait_time = 0.3f;

		/// <summary>
		/// Set by Unityautosave; when true, choices and titles take no auto-save. Saved and loaded
		/// with the script state.
		/// </summary>
		private bool autosave_disabled;

		string title = string.Empty;

		/// <summary>
		/// Full text of the last label passed; used as the save point tag and restored on load.
		/// </summary>
		string current_tag = string.Empty;

		/// <summary>
		/// Back save asked for before any save data existed; the next CheckPointCommand carries it
		/// out.
		/// </summary>
		private bool reserved_back_save = false;
		
		/// <summary>
		/// Whether a save exists for the current position; BackSave uses it to choose between
		/// saving now and deferring.
		/// </summary>
		private bool savedata_created;
		
		/// <summary>
		/// Takes a back save if back skip is on and none has been taken since the flag was last
		/// reset; with no save data yet it only reserves one for the next label.
		/// </summary>
		private void BackSave()
		{
			if(!defs.ENABLE_BACK_SKIP ||
				SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_)
			{
				return;
			}
			if(!savedata_created)
			{
				reserved_back_save = true;
			}
			else
			{
				reserved_back_save = false;
				GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>().RequestBackSave(false);
			}
		}
		
		/// <summary>
		/// Current speaker, set by Setspeaker and cleared by a small window margin.
		/// </summary>
		string speaker_name = string.Empty;
		
		/// <summary>
		/// True between Macro and endmacro: ParseCommand records tags and text instead of building
		/// commands.
		/// </summary>
		private bool is_macro_mode = false;
		private bool is_skip_mode = false;
		private bool is_auto_mode = false;
		/// <summary>
		/// Set by SetSpeaker so the next log write starts with a speaker header; AddSpeakerNameLog
		/// clears it.
		/// </summary>
		private bool speaker_name_log_reserve_flag = false;
		/// <summary>
		/// True from Choice until Choice_Exec finishes; text and [r] feed the choice lines
		/// meanwhile.
		/// </summary>
		private bool is_choice_mode = false;
		private bool is_text_centoring = false;
		private bool pause_flag = false;
		/// <summary>
		/// Set while a video is waited on or a scene load starts; exposed as IsInputDisabled.
		/// </summary>
		private bool input_disabled = false;

		/// <summary>
		/// Returns the live list, not a copy, so callers see later additions.
		/// </summary>
		internal List<string> GetLogText()
		{
			return message_log_;
		}

		/// <summary>
		/// Color of the current text; each new log line opens with it.
		/// </summary>
		Color last_font_color = new Color(1, 1, 1);
		/// <summary>
		/// Sets the window color tag and writes a matching RGB tag to the log: (1, 0.5, 0) gives
		/// "&lt;color=#ff7f00&gt;", since 255 × 0.5 = 127.5 truncates to 127.
		/// </summary>
		private void SetFontColor(Color color)
		{
			last_font_color = color;
			GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().addColorTag(color);
			AddLogText("<color=#"+((int)(255.0f * color.r)).ToString("x2")+((int)(255.0f * color.g)).ToString("x2")+((int)(255.0f * color.b)).ToString("x2")+">");
		}

		Label.VOICE last_play_voice = Label.VOICE.INVALID;
		/// <summary>
		/// Restarts the last voice played by Voice; nothing happens after a Page tag or before any
		/// voice.
		/// </summary>
		internal void ReplayLastVoice()
		{
			if(last_play_voice == Label.VOICE.INVALID)
			{
				return;
			}
			SoundManager.Instance.StopVoice();
			SoundManager.Instance.PlayVoice(last_play_voice);
		}

		/// <summary>
		/// Current frame and margin from SetMesWinSetting, kept so Serialize can save and restore
		/// them.
		/// </summary>
		string meswin_frame_ = string.Empty;
		/// <summary>
		/// When false, text and most message tags are not written to the log; Voice, Hisout,
		/// Hisname and Hr log regardless.
		/// </summary>
		bool his_output_ = true;

		/// <summary>
		/// Scratch map passed to the hyphenation formatter; cleared before each use.
		/// </summary>
		Dictionary<int, int> inserted_linebreak_info = new Dictionary<int, int>();

		/// <summary>
		/// Appends text to the current log line. Text with '\n' is split and each piece logged on
		/// its own line, with a line break after every piece, the last one included.
		/// </summary>
		private void AddLogText(String mes, bool white = false)
		{
			if(mes.IndexOf("\n") != -1)
			{
				var splited_text = mes.Split('\n');
				foreach(var t in splited_text)
				{
					AddLogText(t);
					AddLogTextNewline(false);
				}
				return;
			}
			// Opens the first line when the log is empty, so there is always a last entry to
			// append to.
			if(message_log_.Count == 0)
			{
				AddLogTextNewline(false);
			}
			inserted_linebreak_info.Clear();
			message_log_[message_log_.Count-1] += mes;
			// The whole line is re-formatted by the LogText object's hyphenation component, which
			// may insert line breaks.
			message_log_[message_log_.Count-1] = GameObject.Find("LogText").GetComponent<HyphenationJpnTMPro>().GetFormatedText(message_log_[message_log_.Count-1], ref inserted_linebreak_info);

			// If formatting produced breaks, the line is replaced by its pieces, each started on a
			// fresh line through AddLogTextNewline.
			if(message_log_[message_log_.Count-1].IndexOf('\n') != -1)
			{
				var splited_text = message_log_[message_log_.Count-1].Split('\n');
				message_log_.RemoveAt(message_log_.Count-1);
				foreach(var t in splited_text)
				{
					AddLogTextNewline();
					AddLogText(t);
				}
			}
		}
		
		/// <summary>
		/// Starts a new log line opening with a color tag: white for speaker headers, otherwise
		/// last_font_color with alpha, such as "&lt;color=#ff7f00ff&gt;".
		/// </summary>
		private void AddLogTextNewline(bool white = false)
		{
			if(message_log_.Count >= MAX_LOG_LINE)
			{
				bool hyphen = false;
				// When the oldest line ends in a dash, as speaker headers do, the line after it is
				// dropped along with it.
				if(message_log_[0].LastIndexOf("－") == message_log_[0].Length - 1 ||
					message_log_[0].LastIndexOf("-") == message_log_[0].Length - 1 )
				{
					hyphen = true;
				}
				message_log_.RemoveAt(0);
				if(hyphen)
				{
					message_log_.RemoveAt(0);
				}
			}
			message_log_.Add(string.Empty);
			if(!white)
			{
				AddLogText("<color=#"+((int)(255.0f * last_font_color.r)).ToString("x2")+((int)(255.0f * last_font_color.g)).ToString("x2")+((int)(255.0f * last_font_color.b)).ToString("x2")+((int)(255.0f * last_font_color.a)).ToString("x2")+">");

			}
			else
			{
				AddLogText("<color=#ffffffff>");
			}
		}
		
		/// <summary>
		/// Lines and buttons of the choice block being built; see ChoiceCommand and
		/// ChoiceExecCommand.
		/// </summary>
		private List<SelectionMsgData> selection_msg_data = new List<SelectionMsgData>();
		private List<SelectionButtonData> selection_button_data = new List<SelectionButtonData>();
		private int selection_msg_line = 0;
		private int selection_button_locate_y = 0;
		private TimerData timer_data = new TimerData();
		/// <summary>
		/// True while commands are inside an If branch not taken; the main loop then runs only
		/// if-control commands.
		/// </summary>
		private bool is_skipped_by_if = false;
		/// <summary>
		/// Whether a branch of the block at current_executing_if_nest_depth has already been taken.
		/// </summary>
		private bool is_current_if_nest_executed = false;
		
		/// <summary>
		/// Storage of the looping video started by Playvideo; cleared by Stopvideo.
		/// </summary>
		public string PlayingLoopVideo
		{
			get{return playing_video_;}
			set{playing_video_ = value;}
		}
		private string playing_video_ = string.Empty;
		
		/// <summary>
		/// True while Choice_Exec runs; exposed as Selecting.
		/// </summary>
		private bool selecting_flag = false;

		public bool IsSkipMode
		{
			get{return is_skip_mode;}
			set{is_skip_mode = value;}
		}
		public bool IsAutoMode
		{
			get{return is_auto_mode;}
			set{is_auto_mode = value;}
		}
		public float AutoWaitTime
		{
			get{return auto_wait_time;}
			set{auto_wait_time = value;}
		}

		public int IfNestDepth
		{
			get{return if_nest_depth;}
			set{if_nest_depth = value;}
		}

		public bool IsSkippedByIf
		{
			get{return is_skipped_by_if;}
			set{is_skipped_by_if = value;}
		}
		public bool Selecting
		{
			get{return selecting_flag;}
		}
		public bool CanSkip
		{
			get{return canskip_flag;}
		}

		/// <summary>
		/// Returns the value of the first key= token whose key matches exactly, or an empty string
		/// when absent, so an empty and a missing value look the same; isExistParam tells them
		/// apart. Tokens without '=' are skipped.
		/// </summary>
		private static string getParam(string str, string param_name, bool clear_space = true)
		{
			var params_ = getParamArray(str, clear_space);
			foreach(var p in params_)
			{
				if(p.IndexOf('=') == -1)
				{
					continue;
				}
				var key = p.Substring(0, p.IndexOf('='));
				var val = p.Substring(p.IndexOf('=') + 1, p.Length - p.IndexOf('=') - 1);
				if(param_name == key)
				{
					// getParamArray turned quoted spaces into '@'; they are turned back here, so a
					// literal '@' in a quoted value also becomes a space.
					if(!clear_space)
					{
						val = val.Replace("@", " ");
					}
					return val;
				}
			}

			return string.Empty;
		}


		/// <summary>
		/// True when the key appears with '=', even with an empty value: frame="" counts as
		/// present.
		/// </summary>
		private static bool isExistParam(string str, string param_name, bool clear_space = true)
		{
			var params_ = getParamArray(str, clear_space);
			foreach(var p in params_)
			{
				if(p.IndexOf('=') == -1)
				{
					continue;
				}
				var key = p.Substring(0, p.IndexOf('='));
				var val = p.Substring(p.IndexOf('=') + 1, p.Length - p.IndexOf('=') - 1);
				if(param_name == key)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Splits tag text into space-separated tokens. Quoted parts lose their quotes and their
		/// spaces are removed, or turned into '@' when clear_space is false: image storage="a b"
		/// layer=1 gives image, storage=ab and layer=1.
		/// </summary>
		private static string[] getParamArray(string str, bool clear_space = true)
		{
			if(str.IndexOf("\"") != -1)
			{
				string[] array = str.Split('"');
				str = string.Empty;
				for(int i=0;i<array.Length;i++)
				{
					if(i%2 == 1)
					{
						if(!clear_space)
						{
							array[i] = array[i].Replace(" ", "@");
						}
						else
						{
							array[i] = array[i].Replace(" ", string.Empty);
						}
					}
					// Empty pieces, such as those around "", are written as two spaces so
					// neighboring tokens stay apart.
					if(array[i] == string.Empty)
					{
						str += "  ";
					}
					else
					{
						str += array[i];
					}
				}
			}
			// Single spaces around '=' are removed so key = value still forms one token.
			str = str.Replace(" =", "=");
			str = str.Replace("= ", "=");
			string[] params_ = str.Split(' ');

			return params_;
		}

		internal void OnGUI()
		{
		}
		/// <summary>
		/// Advances the character layers once per frame.
		/// </summary>
		internal void Update()
		{
			chara_layers.Update();
		}

		public bool PauseFlag
		{
			get{ return pause_flag; }
			set{ pause_flag = value; }
		}

		public string CurrentTag
		{
			get{ return current_tag;}
		}
		
		public string Title
		{
			get{ return title;}
			set{ title = value;}
		}
		public bool IsInputDisabled
		{
			get{ return input_disabled; }
		}
		
		/// <summary>
		/// Saves or loads the script state with one method: the same calls run in both directions,
		/// so every field must be read in the order it was written, and version checks skip fields
		/// that older saves lack.
		/// </summary>
		internal void Serialize(BinarySerializer serializer)
		{
			NovelUtil.Serialize(serializer, true);
			NovelUtil.Serialize(serializer, false);

			// The variable count is written here but the pairs only after the version-gated
			// fields, so the count must stay in this position.
			int size = value_list.Count;
			serializer.Serialize(ref size);
			
			serializer.Serialize(ref his_output_);

			// Saves older than these versions lack these fields; on load the current values stay.
			if(EventScriptSaveData.GAMEDATA_VER_DEV_02 > serializer.VersionCode)
			{
			}
			else
			{
				serializer.Serialize(ref current_tag);
			}
			if(serializer.VersionCode >= EventScriptSaveData.GAMEDATA_VER_DEV_01)
			{
				serializer.Serialize(ref title);
			}
			if(serializer.VersionCode >= EventScriptSaveData.GAMEDATA_VER_DEV_03)
			{
				serializer.Serialize(ref current_executing_if_nest_depth);
				serializer.Serialize(ref if_nest_depth);
				serializer.Serialize(ref is_skipped_by_if);
				serializer.Serialize(ref is_current_if_nest_executed);
			}

			if(serializer.IsLoad)
			{
				// On load, a jump to the saved label is reserved first, so play resumes from that
				// label line.
				JumpScript(string.Empty, current_tag, true);
				for(int i=0;i<size;i++)
				{
					string key = string.Empty;

					int value = 0;
					serializer.Serialize(ref key);
					serializer.Serialize(ref value);
					// Loaded variables are merged into the existing ones; keys not in the save
					// keep their values.
					if(!value_list.ContainsKey(key))
					{
						value_list.Add(key, value);
					}
					else
					{
						value_list[key] = value;
					}
				}
			}
			else
			{
				foreach(var kv in value_list)
				{
					string key = kv.Key;
					int value = kv.Value;
					serializer.Serialize(ref key);
					serializer.Serialize(ref value);
				}
			}

			chara_layers.Serialize(serializer);
			// BGM is stored as its label's integer value; on load -1 stops the BGM and any other
			// value starts it at full volume.
			int playing_bgm = 0;
			if(serializer.IsLoad)
			{
				serializer.Serialize(ref playing_bgm);
				if(playing_bgm != -1)
				{
					SoundManager.Instance.PlayBGM((Label.BGM)playing_bgm, SoundManager.BGM_LAYER.FIELD_DEFAULT, 1.0f, false, 0.0f, 1.0f);
				}
				else
				{
					SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
				}
			}
			else
			{
				playing_bgm = (int)SoundManager.Instance.GetPlayingBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);
				serializer.Serialize(ref playing_bgm);
			}

			if(serializer.VersionCode >= EventScriptSaveData.GAMEDATA_VER_DEV_00)
			{
				serializer.Serialize(ref meswin_frame_);
				serializer.Serialize(ref meswin_margint_);

				if(serializer.IsLoad)
				{
					// The frame and margin are applied right after loading.
					SetMesWinSetting(meswin_frame_, meswin_margint_);
				}
				
			}
			if(serializer.VersionCode >= EventScriptSaveData.GAMEDATA_VER_DEV_05)
			{
				serializer.Serialize(ref autosave_disabled);
			}
		}

		/// <summary>
		/// Copies every sf. variable to the user data and saves the system data once.
		/// </summary>
		public void SyncSystemFlags()
		{
			foreach(var kv in value_list)
			{
				if(kv.Key.IndexOf("sf.") == 0)
				{
					SingletonMonoBehaviour<UserData>.Instance.SetNovelFlag(kv.Key, kv.Value);
				}
			}
			SingletonMonoBehaviour<UserData>.Instance.SaveSystemData();
		}
		
		/// <summary>
		/// The skip runs at the start of the next main-loop pass, or after the current command
		/// inside a macro.
		/// </summary>
		public void RequestChapterSkip()
		{
			chapter_skip_flag_ = true;
		}
		
		/// <summary>
		/// chapter_back_flag_ turns the pending skip into a back skip, which clears the screen
		/// without reading ahead.
		/// </summary>
		public bool chapter_skip_flag_ = false;
		public bool chapter_back_flag_ = false;
		int meswin_margint_;

		/// <summary>
		/// Clears the screen and, for a forward skip, replays commands through exec_on_skip up to
		/// the next command that stops chapter skip, then restores BGM and background and saves if
		/// it ended on a label.
		/// </summary>
		private IEnumerator ChapterSkipExec()
		{
			// The BGM playing now is the starting point; BGM commands replayed below overwrite it.
			reserved_bgm = SoundManager.Instance.GetPlayingBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT);

			// 選択肢上だったら戻す必要がない
			if(is_choice_mode && !chapter_back_flag_)
			{
				// On a choice a forward skip does not read ahead: it only resets the BGM and
				// requests the fade-out.
				if(reserved_bgm == Label.BGM.INVALID)
				{
					SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
				}
				else
				{
					SoundManager.Instance.PlayBGM(reserved_bgm, SoundManager.BGM_LAYER.FIELD_DEFAULT, 1.0f, false, 0.0f, 1.0f);
				}
				SingletonMonoBehaviour<FadeManager>.Instance.RequestFadeOut(0.5f);
				chapter_skip_flag_ = false;
				yield break;
			}
			
			// Characters are erased with both argument values, then stills, text and the window.
			chara_layers.CharaEraseAll(true);
			chara_layers.CharaEraseAll(false);
			NovelUtil.StillHideAll();
			NovelUtil.MessageWindowClear();
			NovelUtil.MessageWindowHide();
			yield return null;
			
			FaceImageControl face_image = GameObject.Find("MessageWindow").GetComponent<CommonMesWin>().GetFaceImageCtrl();
			if(face_image.IsDisp())
			{
				face_image.Hide();
			}
			
			GameObject petal_effect = GameObject.Find("PetalEffectClone");
			
			if(petal_effect)
			{
				petal_effect.GetComponent<EffectAlpha>().RequestFadeOut(true);
			}
			
			// Waits 0.5 s of real time before stopping all sound effects and reading ahead.
			yield return new WaitForSecondsRealtime(0.5f);
			SoundManager.Instance.StopSE(0.5f, -1);
			
			bool safety_label_found = false;
			
			// 順方向スキップ
			if(!chapter_back_flag_)
			{
				while(true)
				{
					// Reads ahead without preload, so no assets are requested for skipped
					// commands.
					script_reader_.ParseCommand(this, ref command_list_, PRELOAD_COMMAND_NUM, false);
					if(command_list_.Count == 0)
					{
						break;
					}
					// Peeked, not dequeued: a stopping command is left at the front for
					// MainCoroutine to run normally.
					CommandBase command = command_list_.Peek();
					
					if(!IsSkippedByIf)
					{
						if(command.SkipStopCommand())
						{
							break;
						}
						command.exec_on_skip(this);
					}
					else if(command.IsIfControlCommand())
					{
						command.exec_on_skip(this);
					}
					// Reflects only the last command consumed, so the skip counts as ending on a
					// label only when the last skipped command was one.
					safety_label_found = command is CheckPointCommand;
					command_list_.Dequeue();
				}
				
				// BGM and background are restored from what the replayed commands recorded; the
				// background goes on layer 0 of both pages.
				if(reserved_bgm == Label.BGM.INVALID)
				{
					SoundManager.Instance.StopBGM(SoundManager.BGM_LAYER.FIELD_DEFAULT, 0.5f);
				}
				else
				{
					SoundManager.Instance.PlayBGM(reserved_bgm, SoundManager.BGM_LAYER.FIELD_DEFAULT, 1.0f, false, 0.0f, 1.0f);
				}
				if(reserved_bg_image != string.Empty)
				{
					NovelUtil.StillDisp(reserved_bg_image, 0, "fore", new Vector2());
					NovelUtil.StillDisp(reserved_bg_image, 0, "back", new Vector2());
				}
			}
			
			// With the back-save flag reset, a skip that ended on a label serializes at that label
			// and takes a back save, retrying each frame until accepted; otherwise BackSave defers
			// until the next label.
			SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = false;
			if(safety_label_found)
			{
				savedata_created = true;
				while(true)
				{
					if(GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>().RequestSerialize(current_tag))
					{
						BackSave();
						SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = true;
						break;
					}
					yield return null;
				}
			}
			else
			{
				savedata_created = false;
			}
			
			chapter_skip_flag_ = false;
			chapter_back_flag_ = false;
		}
		
		/// <summary>
		/// Requests a back skip, carried out by the same ChapterSkipExec.
		/// </summary>
		public void RequestChapterBack()
		{
			chapter_skip_flag_ = true;
			chapter_back_flag_ = true;
		}
		
		/// <summary>
		/// Reserves a jump instead of performing it: changes scripts if needed and sets
		/// jump_reserved_line_index, which MainCoroutine applies on its next pass. A
		/// jump_target_line_index other than -1 overrides the label lookup.
		/// </summary>
		private void JumpScript(string script_name, string jump_target, bool hide_meswin, int jump_target_line_index = -1)
		{
			// An empty name or the current script's name counts as the same script.
			var script_changed = 
				!(script_name == SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name || script_name == string.Empty);
			if(script_changed)
			{
				// A new script starts with no labels and no open If blocks.
				jump_target_list.Clear();
				
				current_executing_if_nest_depth = 0;
				if_nest_depth = 0;
				
				// The script is loaded from Resources at data/ + script root + language path +
				// name.
				string language_extend = "data/" + NovelUtil.script_root_path + NovelUtil.get_language_path();
				
				TextAsset next_script =  Resources.Load<TextAsset>(language_extend + script_name);
				SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name = script_name;
				active_event_script = next_script;
				
				OnChangeScript(active_event_script);
			}
			else 
			{
				// Within the same script only the look-ahead is dropped; the reader is rewound
				// later from jump_reserved_line_index.
				command_list_.Clear();
			}
			
			if(hide_meswin)
			{
				NovelUtil.MessageWindowHide();
			}
			
			// A label not in the table leaves any earlier reservation as it is.
			if(jump_target_list.ContainsKey(jump_target))
			{
				jump_reserved_line_index = jump_target_list[jump_target];
			}
			
			if(jump_target_line_index != -1)
			{
				jump_reserved_line_index = jump_target_line_index;
			}
			// Unused assets are released after every jump.
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Enter input stored by SetEnterInput.
		/// </summary>
		bool is_enter_input = false;

		internal void SetEnterInput(bool is_enter)
		{
			is_enter_input = is_enter;
		}

		internal bool GetEnterInput()
		{
			return is_enter_input;
		}

		/// <summary>
		/// Applies a window frame and margin and remembers them for Serialize. An empty frame keeps
		/// the current texture; a margin of 280 or less clears the speaker in both the parser and
		/// the window. StartEvent relies on the default 420.
		/// </summary>
		private void SetMesWinSetting(string frame, int margint = 420)
		{
			meswin_frame_ = frame;
			meswin_margint_ = margint;
			GameObject mes_win_object = GameObject.Find("MessageWindow");
			if(frame != string.Empty)
			{
				mes_win_object.GetComponent<CommonMesWin>().SetTexture(frame);
			}
	    	MessWinSetting.MessageWindowSetSize(margint);
	    	if(margint <= 280)
	    	{
	    		SetSpeaker(string.Empty);
				NovelUtil.MessageWindowSetSpeaker(string.Empty);
	    	}
		}
		
		/// <summary>
		/// Appends to the last choice line; Choice always creates one before choice mode starts, so
		/// the list is never empty here.
		/// </summary>
		private void AddChoiceMsg(string message)
		{
			selection_msg_data[selection_msg_data.Count-1].message += message;
			selection_msg_data[selection_msg_data.Count-1].line = selection_msg_data.Count-1;
		}

		private void AddChoiceJumpTarget(int button_y, string jump_target, string storage)
		{
			SelectionButtonData sdata = new SelectionButtonData();
			sdata.orig_y = button_y;
			sdata.target = jump_target;
			sdata.target_storage = storage;
			selection_button_data.Add(sdata);
		}

		/// <summary>
		/// Returns the text up to the first space or tab, the tag name as written: "image
		/// storage=a" gives "image".
		/// </summary>
		private static string GetCommandName(string str)
		{
			str = str.Replace('\t',' ');
			int space_pos = str.IndexOf(" ");
			if(space_pos != -1)
			{
				return str.Substring(0, str.IndexOf(" "));
			}
			else
			{
				return str;	
			}
		}
		
		bool iscript_comment = false;
		// TAGの読取りからiscript除外処理まで
		private void ParseLine(string line, ref Queue<CommandBase> list, ref bool iscript_comment_flag, int line_index, bool preload_exec)
		{
			// Lines from one starting with @iscript through one starting with @endscript are
			// dropped, the end marker included.
			int index = line.IndexOf("@iscript");
			if(index == 0)
			{
				iscript_comment_flag = true;
			}
			if(iscript_comment_flag)
			{
				if(line.IndexOf("@endscript") == 0)
				{
					iscript_comment_flag = false;
				}
				return;
			}
			
			// Everything from "//" on is cut, wherever it appears in the line, quoted or not.
			index = line.IndexOf("//");
			if(index != -1)
			{
				line = line.Substring(0, index);
			}
			
			// Everything from [del] on is cut.
			index = line.IndexOf("[del]");
			if(index != -1)
			{
				line = line.Substring(0, index);
			}
			
			// ';' starts a comment only when it is the first character or preceded by a single
			// tab.
			index = line.IndexOf(";");
			if(index != -1)
			{
				var before_semicolon = line.Substring(0, index);
				if(before_semicolon == string.Empty || before_semicolon == "\t")
				{
					line = line.Substring(0, index);
				}
				
			}
			
			// Any other line starting with '@' is dropped entirely.
			index = line.IndexOf("@");
			if(index == 0)
			{
				line = line.Substring(0, index);
			}
			// A line starting with '*' is a label and becomes one CheckPointCommand, with no
			// further parsing.
			if(line.IndexOf("*") == 0)
			{
				list.Enqueue(new CheckPointCommand(line));
				return;
			}
			
			// Brackets inside quotes are hidden as @r and @l so that splitting on [ and ] below
			// cannot break a quoted value; the quotes themselves are kept.
			string[] pair_split_str = line.Split('"');
			string line_for_params = string.Empty;
			for(int i=0;i<pair_split_str.Length;i++)
			{
				if(i%2 == 1)
				{
					pair_split_str[i] = pair_split_str[i].Replace("]","@r");
					pair_split_str[i] = pair_split_str[i].Replace("[","@l");
				}
				if(i == 0)
				{
					line_for_params += pair_split_str[i];
				}
				else
				{
					line_for_params += "\"" + pair_split_str[i];
				}
			}
			
			// Splitting on both brackets alternates text and tags: "Hi[r]there" gives text "Hi",
			// tag "r", text "there".
			string[] bracket_split_str = line_for_params.Split('[',']');
			
			bool is_command = true;
			foreach(var raw_str in bracket_split_str)
			{
				var raw_command = raw_str.Replace("@r", "]");
				raw_command = raw_command.Replace("@l", "[");
				// The flag flips for every piece, empty ones included, so piece 0 is text and odd
				// pieces are tags.
				is_command = !is_command;
				
				if(raw_command.Length == 0)
				{
					continue;
				}
				ParseCommand(raw_command, is_command, ref list, line_index, preload_exec);
			}
		}


		/// <summary>
		/// Turns one text run or tag into a command and queues it, or records it while a macro is
		/// being defined. Unknown tag names produce nothing.
		/// </summary>
		private void ParseCommand(string command, bool is_command, ref Queue<CommandBase> list, int line_index, bool preload_exec)
		{
			// Tabs become spaces inside tags and are removed from text.
			if(is_command)
			{
				command = command.Replace("\t", " ");
			}
			else
			{
				command = command.Replace("\t", string.Empty);
			}

			// While recording, text is appended as is and tags are re-wrapped in brackets, up to
			// endmacro, which is not recorded.
			if(is_macro_mode)
			{
				if(!is_command)
				{
					macro_list_[making_macro_name] += command;
				}
				else
				{
					String command_str = GetCommandName(command);
					if(GetCommandName(command) == "endmacro")
					{
						is_macro_mode = false;
						return;
					}
					macro_list_[making_macro_name] += "[" +command + "]";
				}
				return;
			}

			// Empty text makes no command.
			if(!is_command)
			{
				if(command != string.Empty)
				{
					list.Enqueue(new MessageCommand(command));
				}
				return;
			}
      		else
			{
				CommandBase cbase = null;
				var culture_info = CultureInfo.CurrentCulture;
				var text_info = culture_info.TextInfo;
				var raw_command_name = GetCommandName(command);
				// Tag names are matched title-cased with the current culture, so "jump", "JUMP"
				// and "Jump" all map to "Jump", and "char_reg" to "Char_Reg"; the tag constants must be in this form.
				var command_name = text_info.ToTitleCase(raw_command_name);
				
				// Macro starts recording under its name= value; redefining a name empties the
				// earlier body.
				if(command_name == "Macro")
				{
					is_macro_mode = true;
					making_macro_name = getParam(command, "name");
					if(!macro_list_.ContainsKey(making_macro_name)) 
					{
						macro_list_.Add(making_macro_name, string.Empty);
					}
					else
					{
						macro_list_[making_macro_name] = string.Empty;
					}
					return;
				}				
	
				
				switch(command_name)
				{
				case MessageCenterCommand.tag:
					cbase = new MessageCenterCommand(command);
					break;
				case HcBeginCommand.tag:
					cbase = new HcBeginCommand(command);
					break;
				case HcEndCommand.tag:
					cbase = new HcEndCommand(command);
					break;
				case StyleCommand.tag:
					cbase = new StyleCommand(command);
					break;
				case ChoiceCommand.tag:
					cbase = new ChoiceCommand(command);
					break;
				case ButtonCommand.tag:
					cbase = new ButtonCommand(command);
					break;
				case LocateCommand.tag:
					cbase = new LocateCommand(command);
					break;
				case PositionCommand.tag:
					cbase = new PositionCommand(command);
					break;
				case AddChoiceTimerCommand.tag:
					cbase = new AddChoiceTimerCommand(command);
					break;
				case ChoiceExecCommand.tag:
					cbase = new ChoiceExecCommand(command);
					break;
				case Motion_DefineCommand.tag:
					cbase = new Motion_DefineCommand(command, this);
					break;
				case Char_motion_startCommand.tag:
					cbase = new Char_motion_startCommand(command, this);
					break;
				case Char_motion_stopCommand.tag:
					cbase = new Char_motion_stopCommand(command, this);
					break;
				case Motion_stopCommand.tag:
					cbase = new Motion_stopCommand(command, this);
					break;
				case Char_alignCommand.tag:
					cbase = new Char_alignCommand(command, this);
					break;
				case Char_PopdownCommand.tag:
					cbase = new Char_PopdownCommand(command);
					break;
				case Char_SetOptCommand.tag:
					cbase = new Char_SetOptCommand(command, this);
					break;
				case Char_RegCommand.tag:
					cbase = new Char_RegCommand(command, this);
					break;
				case Char_EraseCommand.tag:
					cbase = new Char_EraseCommand(command);
					break;
				case Char_TransCommand.tag:
					cbase = new Char_TransCommand(command);
					break;
				case BackLayCommand.tag:
					cbase = new BackLayCommand(command);
					break;
				case IfCommand.tag:
					cbase = new IfCommand(command);
					break;
				case ElifCommand.tag:
					cbase = new ElifCommand(command);
					break;
				case ElseCommand.tag:
					cbase = new ElseCommand(command);
					break;
				case EndifCommand.tag:
					cbase = new EndifCommand(command);
					break;
				case EvalCommand.tag:
					cbase = new EvalCommand(command);
					break;
				case PageCommand.tag:
					cbase = new PageCommand(command);
					break;
				case HideMessageCommand.tag:
					cbase = new HideMessageCommand(command);
					break;
				case LayoptCommand.tag:
					cbase = new LayoptCommand(command);
					break;
				case RubyCommand.tag:
					cbase = new RubyCommand(command);
					break;
				case CmCommand.tag:
				// Er is handled the same as Cm.
				case "Er":
					cbase = new CmCommand(command);
					break;
				case WaitCommand.tag:
					cbase = new WaitCommand(command);
					break;
				case DelayCommand.tag:
					cbase = new DelayCommand(command);
					break;
				case WCCommand.tag:
					cbase = new WCCommand(command);
					break;
				case WaitClickCommand.tag:
					cbase = new WaitClickCommand(command);
					break;
				case LineBreakCommand.tag:
					cbase = new LineBreakCommand(command);
					break;
				case EmbCommand.tag:
					cbase = new EmbCommand(command);
					break;
				case JumpCommand.tag:
					cbase = new JumpCommand(command);
					break;
				case CallCommand.tag:
					cbase = new CallCommand(command, this);
					break;
				case ReturnCommand.tag:
					cbase = new ReturnCommand(command);
					break;
				case ImageCommand.tag:
					cbase = new ImageCommand(command);
					break;
				case FreeImageCommand.tag:
					cbase = new FreeImageCommand(command);
					break;
				case TransCommand.tag:
					cbase = new TransCommand(command);
					break;
				case TransWaitCommand.tag:
					cbase = new TransWaitCommand(command);
					break;
				case FontCommand.tag:
					cbase = new FontCommand(command);
					break;
				case ResetFontCommand.tag:
					cbase = new ResetFontCommand(command);
					break;
				case PlayBGMCommand.tag:
					cbase = new PlayBGMCommand(command);
					break;
				case FadeinBGMCommand.tag:
					cbase = new FadeinBGMCommand(command);
					break;
				case XchgBGMCommand.tag:
					cbase = new XchgBGMCommand(command);
					break;
				case FadeBGMCommand.tag:
					cbase = new FadeBGMCommand(command);
					break;
				case FadeOutBGMCommand.tag:
					cbase = new FadeOutBGMCommand(command);
					break;
				case PauseBGMCommand.tag:
					cbase = new PauseBGMCommand(command);
					break;
				case ResumeBGMCommand.tag:
					cbase = new ResumeBGMCommand(command);
					break;
				case StopBGMCommand.tag:
					cbase = new StopBGMCommand(command);
					break;
				case VoiceCommand.tag:
					cbase = new VoiceCommand(command);
					break;
				case PlaySECommand.tag:
					cbase = new PlaySECommand(command);
					break;
				case FadeinSECommand.tag:
					cbase = new FadeinSECommand(command);
					break;
				case StopSECommand.tag:
					cbase = new StopSECommand(command);
					break;
				case FadeoutSECommand.tag:
					cbase = new FadeoutSECommand(command);
					break;
				case SEFadeCommand.tag:
					cbase = new SEFadeCommand(command);
					break;
				case SetSpeakerCommand.tag:
					cbase = new SetSpeakerCommand(command);
					break;
				case MsgCommand.tag:
					cbase = new MsgCommand(command);
					break;
				case PlayVideoCommand.tag:
					cbase = new PlayVideoCommand(command);
					break;
				case StopVideoCommand.tag:
					cbase = new StopVideoCommand(command);
					break;
				case WaitVideoCommand.tag:
					cbase = new WaitVideoCommand(command);
					break;
				case LeafInitCommand.tag:
					cbase = new LeafInitCommand(command);
					break;
				case LeafUnInitCommand.tag:
					cbase = new LeafUnInitCommand(command);
					break;
				case TitleCommand.tag:
					cbase = new TitleCommand(command);
					break;
				case UnityAutoSaveCommand.tag:
					cbase = new UnityAutoSaveCommand(command);
					break;
				case LoadSceneCommand.tag:
					cbase = new LoadSceneCommand(command);
					break;
				case MesWinFaceCommand.tag:
					cbase = new MesWinFaceCommand(command);
					break;
				case QuakeCommand.tag:
					cbase = new QuakeCommand(command);
					break;
				case BGMOptCommand.tag:
					cbase = new BGMOptCommand(command);
					break;
				case HisoutCommand.tag:
					cbase = new HisoutCommand(command);
					break;
				case HisnameCommand.tag:
					cbase = new HisnameCommand(command);
					break;
				case HrCommand.tag:
					cbase = new HrCommand(command);
					break;
				case HistoryCommand.tag:
					cbase = new HistoryCommand(command);
					break;
				case VibrateCommand.tag:
					cbase = new VibrateCommand(command);
					break;
				case LightbarCommand.tag:
					cbase = new LightbarCommand(command);
					break;
				case ResetLightbarCommand.tag:
					cbase = new ResetLightbarCommand();
					break;

				// A raw name, case as written, that is a registered character takes precedence
				// over a macro of the same name; anything else is dropped.
				default:
					if(chara_layers.IsContainsChar(raw_command_name))
					{
						cbase = new CharacterDispCommand(raw_command_name, command);
					}
					else if(macro_list_.ContainsKey(raw_command_name))
					{
						cbase= new MacroCommand(raw_command_name, command);
					}
					break;
				}

				// preload runs at parse time, up to PRELOAD_COMMAND_NUM commands before the
				// command runs.
				if(cbase != null)
				{
					if(preload_exec)
					{
						cbase.preload(this);
					}
					list.Enqueue(cbase);
				}
			}
		}
		
		/// <summary>
		/// Starts a script: records its name, sets the window to the default 420 size with no
		/// frame, and starts MainCoroutine at jump_target.
		/// </summary>
		public void StartEvent(TextAsset text, TextAsset macro_common, TextAsset macro_common2, string jump_target)
		{
			SingletonMonoBehaviour<TransitionManager>.Instance.novelscene_init_data_.script_name = text.name;

			active_event_script = text;
			common_macro_script = macro_common;
			common_macro_script_2 = macro_common2;
			MessWinSetting.MessageWindowSetSize(420);
			SetMesWinSetting(string.Empty);
			StartCoroutine(MainCoroutine(jump_target));
		}
		
		/// <summary>
		/// Resets the queue and the reader to the first line and adds the script's label lines to
		/// jump_target_list.
		/// </summary>
		protected void OnChangeScript(TextAsset text)
		{
			command_list_.Clear();
			
			var string_reader_ = new StringReader(text.text);
			script_reader_.string_reader = new StringReader(text.text);
			script_reader_.reading_line_number = 0;
			
			int line_number = 0;
			
			// ラベルの場所テーブルのストア
			while(string_reader_.Peek() > -1)
			{
				string line = string_reader_.ReadLine();
				// Keys are whole lines starting with '*'; with duplicates the first one wins. The
				// table is not cleared here; JumpScript clears it before a script change.
				if(line.IndexOf("*") == 0 && !jump_target_list.ContainsKey(line))
				{
					jump_target_list.Add(line, line_number);
				}
				
				line_number++;
			}
		}

		/// <summary>
		/// Parses a macro file with preload off. Only Macro blocks and constructor side effects,
		/// such as Char_Reg and Motion_Define registration, remain: commands queued from outside
		/// blocks are cleared by the next ParseMacro or OnChangeScript.
		/// </summary>
		protected void ParseMacro(TextAsset text)
		{
			command_list_.Clear();

			var string_reader_ = new StringReader(text.text);
			
			bool iscript_comm_flag = false;
			int line_number = 1;
			while(string_reader_.Peek() > -1)
			{
				string line = string_reader_.ReadLine();
				
				ParseLine(line, ref command_list_, ref iscript_comm_flag, line_number, false);
				line_number++;
			}
		}
		
		/// <summary>
		/// Main loop: runs one command at a time, applying reserved jumps and chapter skips between
		/// commands, until the script text runs out.
		/// </summary>
		protected IEnumerator MainCoroutine(string jump_target, bool parse_macro = true)
		{
			if(parse_macro)
			{
				ParseMacro(common_macro_script);
				ParseMacro(common_macro_script_2);
			}

			OnChangeScript(active_event_script);
			NovelUtil.MessageWindowHide();
			
			// Variables start from the novel flags kept in the user data.
			SingletonMonoBehaviour<UserData>.Instance.CopyNovelFlag(ref value_list);
			
			// An unknown start label leaves play at the first line.
			if(jump_target_list.ContainsKey(jump_target))
			{
				JumpScript(string.Empty, jump_target, true, -1);
			}
			yield return null;
			
			// Requests a save with an empty tag once the first frame has passed.
			GameObject.Find("NovelSceneRoot").GetComponent<NovelSceneMain>().RequestSerialize(string.Empty);
			
			// A back save is taken at start only when the back-target stack is empty.
			if(SingletonMonoBehaviour<TransitionManager>.Instance.back_target_stack_.Count == 0)
			{
				BackSave();
			}
			
			while(true)
			{
				// A reserved index rewinds the reader to the start of the script and skips that
				// many lines, so a jump re-parses from the label line. -1 means no jump is
				// pending.
				if(jump_reserved_line_index != -1)
				{
					// The reader is recreated and skips jump_reserved_line_index lines, so the
					// line at that index, the label line for a label jump, is read next.
					script_reader_.reading_line_number = 0;
					script_reader_.string_reader = new StringReader(active_event_script.text);
					command_list_.Clear();
					for(int i=0;i<jump_reserved_line_index;i++)
					{
						script_reader_.string_reader.ReadLine();
						script_reader_.reading_line_number ++;
					}
					jump_reserved_line_index = -1;
				}
				
				if(chapter_skip_flag_)
				{
					yield return ChapterSkipExec();
					yield return null;
				}
				
				// Tops the queue up, with preload, before each command.
				script_reader_.ParseCommand(this, ref command_list_, PRELOAD_COMMAND_NUM);
				// An empty queue after a refill means the script text has ended.
				if(command_list_.Count == 0)
				{
					break;
				}
				CommandBase command = command_list_.Dequeue();
				current_command_ = command;
				
				if(!IsSkippedByIf)
				{
					// A stopping command also gets a back save just before it runs.
					if(command.SkipStopCommand() && defs.ENABLE_BACK_SKIP)
					{
						BackSave();
						SingletonMonoBehaviour<TransitionManager>.Instance.back_jump_saved_flag_ = true;
					}
					// Unity runs the yielded IEnumerator as a nested coroutine and resumes here
					// when it ends; an exec that returns null costs one frame.
					yield return command.exec(this);
				}
				else if(command.IsIfControlCommand())
				{
					command.exec_on_skip(this);
				}
				
				command.release(this);
				current_command_ = null;
			}
			yield return null;
		}

		/// <summary>
		/// Also reserves a speaker header for the next log write.
		/// </summary>
		private void SetSpeaker(string name)
		{
			speaker_name = name;
			speaker_name_log_reserve_flag = true;
		}

		private void MessageWindowAdd(string str)
		{
		}

		/// <summary>
		/// Writes the reserved header once: a new white line holding the name between dashes, then
		/// a new line. With an empty speaker only the final new line is written.
		/// </summary>
		private void AddSpeakerNameLog()
		{
			if(speaker_name_log_reserve_flag)
			{
				speaker_name_log_reserve_flag = false;
				if(speaker_name != string.Empty)
				{
					AddLogTextNewline(true);
					if(SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_JP))
					{
						AddLogText("－ " + speaker_name + " －");
					}
					else
					{
						AddLogText("- " + speaker_name + " -");
					}
				}
				AddLogTextNewline();
			}
		}
	}
}
