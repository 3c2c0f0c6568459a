/*
 * Drives one shared dialog object named "CommonDialog". Static helpers find it by name, show a
 * message with zero, one or two buttons, and wait on it. Disp opens the dialog and clears
 * is_finished. A yes/no click, a submit or click while the group is inactive, Close, or the
 * auto-hide timer in Update sets it again. The Start* coroutines poll IsFinished each frame, then
 * Close and wait 0.2 real-time seconds, after which callers read the answer through GetIsYes or
 * GetIsLeft.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PushButtonMenuFramework;
using MyApplication;
using MyApplication.Label;
using MyApplication.Event;

namespace MyApplication
{
	public class CommonDialog : SubMenuBase
	{
		/// <summary>
		/// X the No button returns to when two buttons are shown. In single-choice mode it is
		/// placed at 0 instead.
		/// </summary>
		static float noButtonOriginalPosX = 215.0f;

		bool is_finished = false;
		/// <summary>
		/// Set only by OnClick, and Disp does not reset it, so it holds the last clicked answer.
		/// </summary>
		bool is_yes;
		/// <summary>
		/// Update closes the dialog after this many seconds. A value of 0.1 or less never
		/// auto-closes.
		/// </summary>
		float auto_hide_time = 0.0f;
		float disp_time = 0.0f;

		public static IEnumerator StartYesNoDialog(string message)
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			common_dialog.Disp(message, SystemMessageDataManager.GetMessage(SystemMessage.COMMON_YES), SystemMessageDataManager.GetMessage(SystemMessage.COMMON_NO), true);

			while (common_dialog.IsFinished == false)
			{
				yield return null;
			}

			common_dialog.Close();

			yield return new WaitForSecondsRealtime(0.2f);
		}

		/// <summary>
		/// Shows one button labelled with buttonMessage, which defaults to the common confirm text.
		/// The "Yes" passed as message_l is not shown in single-choice mode.
		/// </summary>
		public static IEnumerator StartConfirmDialog(string message, string buttonMessage = "")
		{
			if (buttonMessage == string.Empty) buttonMessage = SystemMessageDataManager.GetMessage(SystemMessage.COMMON_CONFIRM);
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			common_dialog.Disp(message, "Yes", buttonMessage, true, 0.0f, true);

			while (common_dialog.IsFinished == false)
			{
				yield return null;
			}

			common_dialog.Close();

			yield return new WaitForSecondsRealtime(0.2f);
		}

		public static IEnumerator StartQuestionDialog(string message, string selection_l, string selection_r)
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			common_dialog.Disp(message, selection_l, selection_r, true);

			while (common_dialog.IsFinished == false)
			{
				yield return null;
			}

			common_dialog.Close();

			yield return new WaitForSecondsRealtime(0.2f);
		}

		public static bool GetIsYes()
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			return common_dialog.IsYes;
		}

		/// <summary>
		/// IsLeft returns the same is_yes flag that IsYes reads.
		/// </summary>
		public static bool GetIsLeft()
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			return common_dialog.IsLeft;
		}

		/// <summary>
		/// With auto_close_time 0 the dialog stays until a submit or click. Update accepts those
		/// because Disp deactivates the group when no buttons are shown.
		/// </summary>
		public static IEnumerator StartMessageDialog(string message, float auto_close_time = 0.0f)
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			common_dialog.Disp(message, "", "", false, auto_close_time);

			while (common_dialog.IsFinished == false)
			{
				yield return null;
			}

			common_dialog.Close();

			yield return new WaitForSecondsRealtime(0.2f);
		}

		/// <summary>
		/// Shows the message without waiting; HideMessageDialog or auto_close_time closes it.
		/// </summary>
		public static void DispMessageDialog(string message, float auto_close_time = 0.0f)
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			common_dialog.Disp(message, "", "", false, auto_close_time);
		}

		public static void HideMessageDialog()
		{
			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			common_dialog.Close();
		}

		public bool IsFinished
		{
			get
			{
				return is_finished;
			}
		}

		public bool IsYes
		{
			get
			{
				return is_yes;
			}
		}

		public bool IsLeft
		{
			get
			{
				return is_yes;
			}
		}


		public override void Start()
		{
			base.Start();
			GetComponent<TweenDispControl>().hide();
			GetComponent<CanvasGroup>().interactable = false;
			GetComponent<CanvasGroup>().blocksRaycasts = false;
		}

		/// <summary>
		/// Resets the timer and is_finished so state from a previous dialog does not carry over,
		/// and makes the CanvasGroup take input again.
		/// </summary>
		public void Disp(string message, string message_l, string message_r, bool needs_yesno, float auto_hide_time = 0.0f, bool single_choice=false)
		{
			GetComponent<CanvasGroup>().interactable = true;
			GetComponent<CanvasGroup>().blocksRaycasts = true;

			disp_time = 0.0f;
			this.auto_hide_time = auto_hide_time;

			is_finished = false;

			GameObject dispObj = gameObject.FindChildObjectRecursive("text");
			dispObj.GetComponent<TextMeshProUGUI>().text = message;

			GetComponent<TweenDispControl>().disp();

			CommonDialog common_dialog = GameObject.Find("CommonDialog").GetComponent<CommonDialog>();
			GameObject noButton = common_dialog.gameObject.FindChildObjectRecursive("ButtonNo");

			// single_choice takes precedence over needs_yesno. It shows one button at x 0 with
			// message_r. Two buttons restore the No button's x and put message_r on index 0 and
			// message_l on index 1. Otherwise no buttons are shown and the group is deactivated.
			if (single_choice)
			{
				noButton.GetComponent<RectTransform>().SetLocalPositionX(0);
				disp(1);
				settext(0, message_r);
			}
			else if (needs_yesno)
			{
				noButton.GetComponent<RectTransform>().SetLocalPositionX(noButtonOriginalPosX);
				disp(2);
				settext(0, message_r);
				settext(1, message_l);
			}
			else
			{
				disp(0);
				Deactivate(false);
			}
		}

		/// <summary>
		/// Also sets is_finished, so closing from outside, through HideMessageDialog or auto-hide,
		/// ends any Start* coroutine still waiting.
		/// </summary>
		public void Close()
		{
			GetComponent<CanvasGroup>().interactable = false;
			GetComponent<CanvasGroup>().blocksRaycasts = false;
			this.auto_hide_time = 0.0f;
			disp_time = 0.0f;

			is_finished = true;

			Deactivate(true);
			GetComponent<TweenDispControl>().hide();
		}

		public override void Update()
		{
			// While deactivated, either as a message-only dialog or after Close, a submit or left
			// click finishes the dialog.
			if (IsActive() == false)
			{
				if (MyInput.GetButtonDown(MyInput.Label.Submit) || Input.GetMouseButtonDown(0))
				{
					is_finished = true;
				}
			}

			EventSystem currEventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
			if (IsActive())
			{
				// When nothing is selected, or the selected Selectable is inactive, Right selects
				// index 0 and Left selects index 1 to restore focus.
				if (!currEventSystem.currentSelectedGameObject || !currEventSystem.currentSelectedGameObject.GetComponent<Selectable>().IsActive()){
					if (MyInput.GetButtonDown(MyInput.Label.Right))
					{
						SelectItem(0, true);
					}
					else if (MyInput.GetButtonDown(MyInput.Label.Left))
					{
						SelectItem(1, true);
					}
				}
				
			}
			// unscaledDeltaTime keeps counting when Time.timeScale is 0. For example,
			// auto_hide_time 2 closes the dialog after about 2 real seconds.
			disp_time += Time.unscaledDeltaTime;
			if (auto_hide_time > 0.1f && disp_time > auto_hide_time)
			{
				this.Close();
			}
		}

		//Selection Event
		public override void OnClick(SelectableInterface button)
		{
			// This local hides the component's own gameObject; it is the clicked button's object.
			var gameObject = button.GetObject();

			if (gameObject.name == "ButtonYes")
			{
				is_yes = true;
				is_finished = true;
			}
			if (gameObject.name == "ButtonNo")
			{
				is_yes = false;
				is_finished = true;
			}
		}
	}
}
