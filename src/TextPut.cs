/*
 * Reveals a UI Text letter by letter by scaling each glyph's vertex alpha against a running timer.
 * Colour, size, italic and pause calls are keyed to the message length at the moment of the call,
 * so each one applies from the next character added. Update advances the timer, capped at the
 * reveal's total time, and marks the Text dirty every frame so ModifyMesh runs again. When the
 * message has changed, GenerateNewText rebuilds the rich-text string with opening and closing
 * tags, adds Japanese line breaks if LANG_JP is set, and moves recorded pauses to their positions
 * in the final string. modify then fades the glyphs and places ruby Text objects through
 * callbacks.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MyApplication;

public class TextPut : UIBehaviour, IMeshModifier
{
	public delegate void SetPositionFunc( Vector2 position, Color color );

	public		float		timer		= 0;
	/// <summary>
	/// Seconds between the start of one character's fade and the next.
	/// </summary>
	static	public	float		PUT_INTERVAL = 0.031f;
	/// <summary>
	/// A letter takes this many intervals to fade in; GetMaxTime adds the same number so the last
	/// letter finishes.
	/// </summary>
	private	const	float		FADE_TEXT_NUM = 5;
	private	bool		need_update = false;

	private	List<UIVertex>			stream					= new List<UIVertex>();
	/// <summary>
	/// Pauses keyed by character index in the final displayed string, rebuilt by GenerateNewText;
	/// the _ext map holds AddDelay pauses keyed by index in original_message.
	/// </summary>
	private	Dictionary<int, float>	timer_delay_data		= new Dictionary<int, float>();
	private	Dictionary<int, float>	timer_delay_data_ext	= new Dictionary<int, float>();

	/// <summary>
	/// Style starts keyed by their position in original_message.
	/// </summary>
	private	Dictionary<int, bool>		italic_info	= new Dictionary<int, bool>();
	private	Dictionary<int, int>		fontsize_info = new Dictionary<int, int>();
	private	Dictionary<int, Color>	color_info	= new Dictionary<int, Color>();
	private	Dictionary<int, SetPositionFunc>	ruby_position_callback	= new Dictionary<int, SetPositionFunc>();
	private	string								original_message = string.Empty;

	public	void	AddRubyPositionCallBack( int index, Text text )
	{
		// Only the first callback registered for a character index is kept.
		if( ruby_position_callback.ContainsKey( index ) ) { return; }
		ruby_position_callback.Add( index, (position , color)=> {
			text.GetComponent<RectTransform>().localPosition = position;
			text.GetComponent<TextUpdater>().SetColor( color );
		});
	}

	protected override void	Start()
	{
		base.Start();
		timer	= 0;
		GetComponent<Text>().text = string.Empty;
	}

	public	void	Update()
	{
		timer = timer + Time.deltaTime;
		// The cap keeps the timer from running ahead while idle, so text appended later still
		// reveals gradually instead of showing at once.
		timer = Mathf.Min( GetMaxTime(), timer );
		GetComponent<Text>().SetAllDirty();

		if( need_update ) {
			GenerateNewText();
			need_update = false;
		}
	}

	/// <summary>
	/// Ruby callbacks are not cleared here; SetText and ClearText clear them themselves.
	/// </summary>
	private	void	OnSetText()
	{
		timer	= 0;
		timer_delay_data.Clear();
		timer_delay_data_ext.Clear();
		italic_info.Clear();
		fontsize_info.Clear();
		color_info.Clear();
	}
	public	void	SetText( string str )
	{
		ruby_position_callback.Clear();
		original_message = str;
		OnSetText();
		need_update = true;
	}
	public	void	AddText( string str )
	{
		// Timer, styles and pauses are kept, so the appended text continues the current reveal.
		BeforeAddText();
		original_message += str;
		need_update = true;
	}
	public	void	ClearText()
	{
		ruby_position_callback.Clear();
		original_message = string.Empty;
		OnSetText();
		need_update = true;
	}
	public int GetOrigMessageLength()
	{
		return original_message.Length;
	}

	/// <summary>
	/// Finds, for every style, the latest start before index; an italic entry of false ends italic
	/// and resets it to -1. It then closes every open style and, unless force_close is set, reopens
	/// those that index does not change.
	/// </summary>
	private	void	AddCloseTag( int index, ref Dictionary<int, string> tag_list, bool force_close )
	{
		int last_italic		= -1;
		int last_fontsize	= -1;
		int last_color		= -1;
		foreach( var value in italic_info ) {
			if( value.Key < index ) {
				if( value.Value ) {
					last_italic = value.Key;
				}
				else {
					last_italic = -1;
				}
			}
		}
		foreach( var value in fontsize_info ) {
			if( value.Key < index ) {
				last_fontsize = value.Key;
			}
		}
		foreach( var value in color_info ) {
			if( value.Key < index ) {
				last_color = value.Key;
			}
		}

		// Ensures an entry exists at the end of the message even when nothing starts there.
		if( force_close ) {
			if( !tag_list.ContainsKey( index ) ) {
				tag_list[ index ] = string.Empty;
			}
		}

		Dictionary<int, string> add_tag = new Dictionary<int, string>();

		if( 0 <= last_italic ) {
			// Tag keys encode their order. Closing tags use (start+1)*100 plus 0 to 2, which sorts
			// above every opening key. Opening tags use -(start+1)*10 plus 0 to 2. Sorting by
			// descending key therefore writes all closes, the latest style first, before the
			// reopens, the earliest style first and, at one start, in the order colour, size, italic.
			add_tag.Add( (last_italic+1)*100 + 2, "</I>" );
			if( !force_close ) {
				if( !italic_info.ContainsKey( index ) || italic_info[ index ]) {
					add_tag.Add( -(last_italic+1)*10, "<I>" );
				}
			}
		}
		if( 0 <= last_fontsize ) {
			add_tag.Add( (last_fontsize+1)*100 + 1, "</size>" );
			// The size is not reopened when index sets a new size, because AddTag writes the new
			// one.
			if( !fontsize_info.ContainsKey( index ) && !force_close ) {
				add_tag.Add( -(last_fontsize+1)*10 + 1, "<size=" + fontsize_info[ last_fontsize ] + ">" );
			}
		}
		if( 0 <= last_color ) {
			add_tag.Add( (last_color+1)*100 + 0, "</color>" );
			if( !color_info.ContainsKey( index ) && !force_close ) {
				var color = color_info[ last_color ];
				// Colour is written as #rrggbbaa with truncation; for example, g = 0.5 gives
				// (int)127.5 = 127, written "7f".
				add_tag.Add( -(last_color+1)*10 + 2, "<color=#"
					+((int)(color.r*255)).ToString("x2")
					+((int)(color.g*255)).ToString("x2")
					+((int)(color.b*255)).ToString("x2")
					+((int)(color.a*255)).ToString("x2") + ">" );
			}
		}

		var result = add_tag.OrderByDescending(pair => pair.Key);
		foreach( var value_pair in result ) {
			tag_list[ index ] += value_pair.Value;
		}
	}

	/// <summary>
	/// Only indices where some style starts get an entry: first the closes and reopens, then the
	/// new styles in the order colour, size, italic.
	/// </summary>
	private	void	AddTag( int index, ref Dictionary<int, string> tag_list )
	{
		if( italic_info.ContainsKey( index ) || fontsize_info.ContainsKey( index ) || color_info.ContainsKey( index ) ) {
			tag_list[ index ] = string.Empty;
		}
		else { return; }

		AddCloseTag( index, ref tag_list, false );

		if( color_info.ContainsKey( index ) ) {
			var color = color_info[ index ];
			tag_list[ index ] = tag_list[ index ] + "<color=#"
				+((int)(color.r*255)).ToString("x2")
				+((int)(color.g*255)).ToString("x2")
				+((int)(color.b*255)).ToString("x2")
				+((int)(color.a*255)).ToString("x2")
				+">";
		}
		if( fontsize_info.ContainsKey( index ) ) {
			tag_list[ index ] = tag_list[ index ] + "<size=" + fontsize_info[ index ].ToString( string.Empty ) + ">";
		}
		if( italic_info.ContainsKey( index ) && italic_info[ index ] ) {
			tag_list[ index ] += "<I>";
		}
	}

	public	void	GenerateNewText()
	{
		timer_delay_data.Clear();
		string	message = original_message;

		Dictionary<int, string> add_tag = new Dictionary<int, string>();

		for( int i = 0; i < original_message.Length; i++ )
		{
			AddTag( i, ref add_tag );
		}
		// Closes everything still open after the last character.
		AddCloseTag( original_message.Length, ref add_tag, true );

		var result = add_tag.OrderBy(pair => pair.Key);
		int count = 0;
		foreach( var value_pair in result ) {
			// Keys are positions in original_message, so each insert is shifted by the length of
			// the text already inserted; for example, a 17-character colour tag at 0 moves a close
			// at 5 to 22.
			message = message.Insert( value_pair.Key + count, value_pair.Value );
			count += value_pair.Value.Length;
		}

		var inserted_breaks = new Dictionary<int, int>();
		if( UserData.Instance.GetFlag( UserData.Flags.LANG_JP ) ) {
			// inserted_breaks is read below as a position mapped to the number of characters added
			// there.
			message = GetComponent<HyphenationJpn>().GetFormatedText( message, ref inserted_breaks );
		}

		// Each pause index is moved past all tag text with a smaller key and all earlier inserted
		// breaks; for example, a pause at 5 after a 17-character tag at 0 lands at 22, before any
		// tag that starts at 5 itself.
		foreach( var value_pair in timer_delay_data_ext ) {
			int index = value_pair.Key;
			int target_key = value_pair.Key;
			foreach( var value in result ) {
				if( value.Key < target_key ) {
					index += value.Value.Length;
				}
			}
			foreach( var value in inserted_breaks ) {
				if( value.Key < target_key ) {
					index += value.Value;
				}
			}

			if( timer_delay_data.ContainsKey( index ) ) {
				timer_delay_data[ index ] += value_pair.Value;
			}
			else {
				timer_delay_data.Add( index, value_pair.Value );
			}
		}

		MatchCollection results = Regex.Matches( message, @"<.*?>" );
		for( int i = 0; i < results.Count; i++ ) {
			// Each tag's entry gets minus its length times PUT_INTERVAL, which cancels the put time
			// of the tag's own characters so that markup adds no reveal delay. A pause recorded at
			// the same index is kept.
			if( timer_delay_data.ContainsKey( results[ i ].Index ) ) {
				timer_delay_data[ results[ i ].Index ] += (-results[ i ].Length) * PUT_INTERVAL;
			}
			else {
				timer_delay_data.Add( results[ i ].Index, (-results[ i ].Length) * PUT_INTERVAL );
			}
		}

		GetComponent<Text>().text = message;
	}

	public	void		AddDelay( float delay )
	{
		// Keyed to the current length, so the pause comes before the next added character;
		// repeated calls at one length add together.
		if( timer_delay_data_ext.ContainsKey( original_message.Length ) ) {
			timer_delay_data_ext[ original_message.Length ] += delay;
		}
		else {
			timer_delay_data_ext[ original_message.Length ] = delay;
		}
	}

	public	void	SetColorInfo( Color color )
	{
		// The style applies from the next appended character; a later call at the same length
		// replaces it.
		if( color_info.ContainsKey( original_message.Length ) ) {
			color_info[ original_message.Length ] = color;
		}
		else {
			color_info[ original_message.Length ] = color;
		}
	}
	public	void	SetItalicInfo( bool is_on )
	{
		if( italic_info.ContainsKey( original_message.Length ) ) {
			italic_info[ original_message.Length ] = is_on;
		}
		else {
			italic_info[ original_message.Length ] = is_on;
		}
	}
	public	void	SetSizeInfo( int size )
	{
		if( fontsize_info.ContainsKey( original_message.Length ) ) {
			fontsize_info[ original_message.Length ] = size;
		}
		else {
			fontsize_info[ original_message.Length ] = size;
		}
	}

	public void BeforeAddText()
	{
		timer = Mathf.Min( timer, GetMaxTime() );
	}
	public void SetTimerEnd()
	{
		timer = GetMaxTime();
	}
	/// <summary>
	/// Total time is PUT_INTERVAL*(length+FADE_TEXT_NUM) plus the pauses inside the text, with
	/// length counting tag characters; for example, 20 plain characters give 0.031*25 = 0.775
	/// seconds.
	/// </summary>
	public float GetMaxTime()
	{
		float add_timer = 0;
		foreach( var val in timer_delay_data ) {
			if( val.Key < GetComponent<Text>().text.Length ) {
				add_timer += val.Value;
			}
		}
		return PUT_INTERVAL * (GetComponent<Text>().text.Length + FADE_TEXT_NUM) + add_timer;
	}
	public	bool		IsTextPutEnd()
	{
		// The small tolerance lets a timer capped at the maximum count as finished despite float
		// rounding.
		return timer >= GetMaxTime() - 0.00001f;
	}

	public void	ModifyMesh( Mesh mesh )
	{
		if( !IsActive() ) { return; }

		// Reads the mesh as a triangle stream, fades it and writes it back.
		using (var helper = new VertexHelper(mesh)) {
			helper.GetUIVertexStream( stream );
		}

		modify( ref stream );
		
		using (var helper = new VertexHelper()) {
			helper.AddUIVertexTriangleStream( stream );
			helper.FillMesh( mesh );
		}
	}
	public void ModifyMesh( VertexHelper verts )
	{
		if( !IsActive() ) { return; }

		verts.GetUIVertexStream( stream );

		modify( ref stream );
		
		verts.Clear();
		verts.AddUIVertexTriangleStream( stream );
		// The shared list is emptied for the next call.
		stream.Clear();
	}

	private	void	modify( ref List<UIVertex> stream )
	{
		float add_timer = 0;
		for( int i = 0; i < stream.Count; i++ ) {
			var	vec = stream[ i ];

			// Each glyph is two triangles, six vertices, so i/6 is the character index that the
			// keys of timer_delay_data use.
			int index = i/ 6;
			// A glyph's pause is added once, at its first vertex, and applies to it and every
			// later glyph.
			if( timer_delay_data.ContainsKey( index ) && i % 6 == 0 ) {
				add_timer += timer_delay_data[ index ];
			}

			// A letter starts at index*PUT_INTERVAL plus the delays before it, and goes from clear
			// to its own alpha over FADE_TEXT_NUM intervals.
			var gain = (timer - add_timer - PUT_INTERVAL * index) / PUT_INTERVAL / FADE_TEXT_NUM;
			if( gain <= 0.0f ) {
				vec.color.a = 0;
			}
			else if( gain < 1.0f ) {
				vec.color.a = (byte)(vec.color.a * gain);
			}

			if( i % 6 == 0 && ruby_position_callback.ContainsKey( index ) ) {
				// The ruby text goes 1.1 font sizes above the midpoint of the glyph's fourth and
				// fifth vertices, with the glyph's faded colour so it fades in with the glyph.
				var diff_y = GetComponent<Text>().fontSize * 1.1f;
				var vertex_pos = (stream[ i+3 ].position + stream[ i+4 ].position) / 2;
				vertex_pos.y += diff_y;
				ruby_position_callback[ index ].Invoke( vertex_pos, vec.color );
			}

			stream[ i ] = vec;
		}
	}
	public int get_text_putted()
	{
		// Elapsed timer in whole intervals; pauses and tag delays make this differ from the number
		// of shown characters.
		return (int)(timer/PUT_INTERVAL);
	}
}
