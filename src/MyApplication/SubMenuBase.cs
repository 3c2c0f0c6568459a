/*
 * A button menu built on ButtonGroup that shows itself with a fade, lets only its first item_num
 * buttons respond, and records either the clicked button or a Cancel press. Callers show it with
 * disp, fill labels with settext and may lay the buttons out with centering. They then poll
 * IsDecided and IsCanceled or yield on WaitForInput, read LastSelected, and call ClearInputState
 * before waiting again. hide deactivates the group and plays the fade backwards.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using uTools;
using System.Collections;
using System.Collections.Generic;

namespace MyApplication
{
	public class SubMenuBase : ButtonGroup
	{
		/// <summary>
		/// Position in button_list_ of the last clicked button; it stays 0 until a click, and
		/// becomes -1 if the clicked button is not in the list.
		/// </summary>
		private int				last_selected		= 0;
		private bool			is_decided_			= false;
		private bool			is_canceled_		= false;
		/// <summary>
		/// Number of usable buttons, set by disp; -1 means every button is usable.
		/// </summary>
		private int				item_num			= -1;

		public	SubMenuBase()
		{
		}

		public int LastSelected { get { return last_selected; } }

		virtual public  void	Update()
		{
			base.Update();

			// Cancel is latched only while the group is active, so a hidden menu never records a
			// cancel.
			if( !IsActive() ) { return; }

			if( MyInput.GetButtonDown( MyInput.Label.Cancel ) ) {
				is_canceled_ = true;
			}
		}

		/// <summary>
		/// Labels are blanked, both flags reset, the show tween started and item_num stored before
		/// Activate, so no decision from an earlier showing carries over.
		/// </summary>
		virtual public	void	disp( int item_num = -1 )
		{
			Init( true );

			// #mod コード上で表示するテキストを編集している為、
			// 			初めに文字を空にしておく
			foreach( SelectableInterface button in button_list_ ) {
				Transform child;
				child = button.GetObject().transform.Find( "Text" );
				if( child ) {
					if( child.GetComponent<Text>() ) {
						child.GetComponent<Text>().text = string.Empty;
					}
					else if( child.GetComponent<TextMeshProUGUI>() ) {
						child.GetComponent<TextMeshProUGUI>().text = string.Empty;
					}
				}
				child = button.GetObject().transform.Find( "Text2" );
				if( child ) {
					if( child.GetComponent<Text>() ) {
						child.GetComponent<Text>().text = string.Empty;
					}
					else if( child.GetComponent<TextMeshProUGUI>() ) {
						child.GetComponent<TextMeshProUGUI>().text = string.Empty;
					}
				}
			}

			// アニメーションを始めに再生させる
			is_decided_ = false;
			is_canceled_ = false;
			TweenDispControl	tween_disp_control = GetComponent<TweenDispControl>();
			if( tween_disp_control ) {	tween_disp_control.disp();	}
			// CheckButtonState and centering read this count.
			this.item_num = item_num;
			Activate(true);
		}

		public	void	centering( int space, int offset = 0 )
		{
			int j = 0;
			foreach( SelectableInterface button in button_list_ )
			{
				// Button j sits at (item_num-1)*space/2 - space*j, which centres the first
				// item_num buttons on 0; for example, item_num 3 and space 40 give 40, 0 and -40.
				// Every listed button is placed, including any past item_num.
				float	position = (float)(item_num-1) * (float) (space) / 2.0f - ((float)space * (float)j);

				RectTransform	rect_transform = button.GetObject().GetComponent<RectTransform>();
				rect_transform.anchoredPosition	= new Vector2( 0, position + offset );
				++j;
			}
		}

		public	bool	is_fade_moving()
		{
			uTweenAlpha	tween_alpha = GetComponent<uTweenAlpha>();
			if( tween_alpha ) {
				// The fade counts as moving only while alpha is strictly between 0.001 and 0.999;
				// without a uTweenAlpha the result is false.
				if( tween_alpha.alpha > 0.999f || 0.001f > tween_alpha.alpha ) {
					return false;
				}
				return true;
			}
			return false;
		}

		public	void	skip_fade()
		{
			uTweenAlpha	tween_alpha = GetComponent<uTweenAlpha>();
			// Puts the alpha tween's factor at its end value of 1; skip_fade_out sets it to 0
			// instead.
			if( tween_alpha ) { tween_alpha.factor = 1.0f; }
		}
		public	void	skip_fade_out()
		{
			uTweenAlpha	tween_alpha = GetComponent<uTweenAlpha>();
			if( tween_alpha ) { tween_alpha.factor = 0.0f; }
		}

		virtual public	void	hide()
		{
			Deactivate(true);

			// アニメーションを始めに再生させる
			TweenDispControl	tween_disp_control = GetComponent<TweenDispControl>();
			if( tween_disp_control ) {
				GetComponent<TweenDispControl>().hide();
				// Playing the alpha tween in reverse fades the menu out.
				GetComponent<uTweenAlpha>().Play(PlayDirection.Reverse);
			}
		}

		public	void	settext( int index, string str )
		{
			// The same string goes to both the "Text" and the "Text2" child; index must be within
			// button_list_.
			Transform child = button_list_[ index ].GetObject().transform.Find( "Text" );
			if( child ) {
				if( child.GetComponent<Text>() ) {
					child.GetComponent<Text>().text = str;
				}
				else if( child.GetComponent<TextMeshProUGUI>() ) {
					child.GetComponent<TextMeshProUGUI>().text = str;
				}
			}
			child = button_list_[ index ].GetObject().transform.Find( "Text2" );
			if( child ) {
				if( child.GetComponent<Text>() ) {
					child.GetComponent<Text>().text = str;
				}
				else if( child.GetComponent<TextMeshProUGUI>() ) {
					child.GetComponent<TextMeshProUGUI>().text = str;
				}
			}
		}

		override public void	OnClick( SelectableInterface button )
		{
			base.OnClick( button );
			// IndexOf returns -1 for a button not in the list.
			int	button_number = button_list_.IndexOf( button );
			last_selected = button_number;
			is_decided_ = true;
		}

		protected override bool	CheckButtonState( SelectableInterface button )
		{
			int	button_number = button_list_.IndexOf( button );
			if( 0 <= button_number ) {
				// With item_num 2, buttons 0 and 1 pass and button 2 fails; a button not in the
				// list (-1) always fails.
				if( button_number < item_num || item_num == -1 ) {
					return true;
				}
			}
			return false;
		}

		public	GameObject	GetButtonObject( int index )
		{
			return button_list_[ index ].GetObject();
		}
		public	bool		IsDecided()
		{
			return is_decided_;
		}
		public	bool		IsCanceled()
		{
			return is_canceled_;
		}

		/// <summary>
		/// Coroutine that yields once per frame until a decision or cancel is recorded; it leaves
		/// the flags set.
		/// </summary>
		public	IEnumerator	WaitForInput()
		{
			while( true ) {
				if( IsDecided() || IsCanceled() ) { break; }
				yield return null;
			}
		}
		public	void	ClearInputState()
		{
			is_canceled_ = false;
			is_decided_ = false;
		}
	}
}
