/*
 * Reveals a TextMeshPro text character by character with a per-character alpha fade. Callers build
 * the message with SetText or AddText, recording color, size, italic and pauses at the current
 * message length beforehand. Update waits a couple of frames, then GenerateNewText turns those
 * records into rich-text tags, passes the result through HyphenationJpnTMPro and assigns it. Each
 * frame, and whenever TextMeshPro dirties the vertices, AnimateVertexColors derives each
 * character's alpha from timer, put_interval and the pauses, and moves registered ruby text along
 * with its base character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using uTools;
using UnityEngine.EventSystems;
using MyApplication;

public class TextPutTMPro : UIBehaviour
{
	public float timer;
	/// <summary>
	/// Number of put intervals one character takes to fade from transparent to opaque; GetMaxTime
	/// also adds this many intervals after the last character.
	/// </summary>
	const float FADE_TEXT_NUM = 5f;
	public bool nowait_flag_;

	/// <summary>
	/// Frames Update waits after SetText, AddText or NotifyAddingText before regenerating, so
	/// several appends in quick succession are rebuilt once.
	/// </summary>
	const int UPDATE_MESSAGE_DELAY_PARAM = 2;
	int update_message_delay = 0;
	private TMPro.TMP_Text _textMesh;
	private Color32 _textColor;
	private TMPro.TMP_TextInfo _textInfo;
	private TMPro.TMP_CharacterInfo[] _characterInfo;
	private Mesh _mesh;
	private Color32[] _vertexColors;
	private List<UIVertex> stream = new List<UIVertex>();

	public float PUT_INTERVAL_DEFAULT = 0.031f;
	/// <summary>
	/// Seconds between the fade starts of consecutive characters, computed as (TextPutDelay + 1) /
	/// 1000; e.g. 30 gives 0.031.
	/// </summary>
	float put_interval = 0.031f;

	/// <summary>
	/// Pause seconds keyed by rendered character index, rebuilt in GenerateNewText from
	/// timer_delay_data_ext, whose keys are positions in the message without center-align tags.
	/// </summary>
	Dictionary<int, float> timer_delay_data = new Dictionary<int, float>();
	Dictionary<int, float> timer_delay_data_ext = new Dictionary<int, float>();
	/// <summary>
	/// Style changes keyed by the position in original_message from which they apply;
	/// GenerateNewText turns them into tags inserted at those positions.
	/// </summary>
	Dictionary<int, bool> italic_info = new Dictionary<int, bool>();
	Dictionary<int, int> fontsize_info = new Dictionary<int, int>();
	Dictionary<int, Color> color_info = new Dictionary<int, Color>();

	bool need_update = false;
	bool need_clear = false;

	public delegate void SetPositionFunc(Vector2 position, Color color);
	Dictionary<int, SetPositionFunc> ruby_position_callback = new Dictionary<int, SetPositionFunc>();

	string original_message = string.Empty;
	public string OriginalMessage
	{
		get { return original_message; }
	}

	/// <summary>
	/// Only the first callback registered for an index is kept; it moves the given text to the
	/// position AnimateVertexColors computes and passes the character's color through its
	/// TextUpdater, which that object must have. SetText and ClearText drop all callbacks.
	/// </summary>
	public void AddRubyPositionCallBack(int index, TMPro.TextMeshProUGUI text)
	{
		if (ruby_position_callback.ContainsKey(index))
		{
			return;
		}
		ruby_position_callback.Add(
			index,
			(position, color) =>
			{
				text.GetComponent<RectTransform>().localPosition = position;
				text.GetComponent<TextUpdater>().SetColor(color);
			}
		);
	}

	protected override void Start()
	{
		base.Start();
		timer = 0f;
		GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;

		_textMesh = GetComponent<TMPro.TextMeshProUGUI>();
		_textInfo = _textMesh.textInfo;
		// TextMeshPro resets vertex colors when it rebuilds the mesh, so the fade is reapplied
		// from this callback as well as from Update.
		_textMesh.RegisterDirtyVerticesCallback(() => { AnimateVertexColors(); });
		put_interval = (SingletonMonoBehaviour<UserData>.Instance.TextPutDelay + 1) / 1000f;
	}

	public void Update()
	{
		timer += Time.deltaTime;
		// Clamping stops timer from running past the current reveal, so text appended after an
		// idle period is revealed from that point instead of showing at once.
		timer = Mathf.Min(GetMaxTime(), timer);

		if (update_message_delay > 0)
		{
			update_message_delay--;
		}
		else
		{
			// need_update is handled before need_clear: after SetText the text is generated, then
			// OnSetText resets timer and sets need_update again, so the next frame generates once
			// more against the reset timer.
			if (need_update)
			{
				GenerateNewText();
				need_update = false;
			}
			if (need_clear)
			{
				OnSetText();
				need_clear = false;
			}
		}

		AnimateVertexColors();
	}

	/// <summary>
	/// Restarts the reveal from zero, refreshes the cached text info and requests a regeneration.
	/// </summary>
	void OnSetText()
	{
		timer = 0f;
		_textInfo = _textMesh.textInfo;
		_characterInfo = _textInfo.characterInfo;
		need_update = true;
	}

	void ClearTTagInfo()
	{
		timer_delay_data.Clear();
		timer_delay_data_ext.Clear();
		italic_info.Clear();
		fontsize_info.Clear();
		color_info.Clear();
	}

	/// <summary>
	/// Replaces the message and drops all recorded styles, pauses and ruby callbacks; the visible
	/// text changes only after Update's frame countdown. With nowait_flag_ the interval drops to
	/// one microsecond, so the whole text appears almost at once.
	/// </summary>
	public void SetText(string str)
	{
		ClearTTagInfo();
		put_interval = (SingletonMonoBehaviour<UserData>.Instance.TextPutDelay + 1) / 1000f;
		if (nowait_flag_)
		{
			put_interval = 1.0f / 1000000f;
		}

		ruby_position_callback.Clear();
		original_message = str;
		need_clear = true;
		need_update = true;
		update_message_delay = UPDATE_MESSAGE_DELAY_PARAM;
	}

	//指定文字列を追加
	public void AddText(string str)
	{
		// Unlike SetText, styles and pauses are kept and put_interval is changed only for
		// nowait_flag_, so records made before this call apply to the appended part.
		if (nowait_flag_)
		{
			put_interval = 1.0f / 1000000f;
		}

		BeforeAddText();
		original_message += str;
		need_update = true;
		update_message_delay = UPDATE_MESSAGE_DELAY_PARAM;

	}
	/// <summary>
	/// Restarts the frame countdown without touching the message, postponing any pending
	/// regeneration.
	/// </summary>
	public void NotifyAddingText(){
		update_message_delay = UPDATE_MESSAGE_DELAY_PARAM;
	}
	// テキストクリア
	public void ClearText()
	{
		// Takes effect at once rather than deferred; since OnSetText sets need_update, the empty
		// message is later generated and shown as a single space.
		ruby_position_callback.Clear();
		original_message = string.Empty;
		OnSetText();
		ClearTTagInfo();
	}

	public int GetOrigMessageLength()
	{
		return original_message.Length;
	}

	/// <summary>
	/// Appends to tag_list[index] closers for the italic, size and color styles open before index
	/// and, unless force_close, reopeners for those not overridden at index. The open style is the
	/// last enumerated entry with a key below index; an italic entry set to off counts as closed.
	/// </summary>
	void AddCloseTag(int index, ref Dictionary<int, string> tag_list, bool force_close)
	{
		int italic_index = -1;
		int fontsize_index = -1;
		int color_index = -1;

		foreach (var info in italic_info)
		{
			if (info.Key < index)
			{
				if (info.Value)
				{
					italic_index = info.Key;
				}
				else
				{
					italic_index = -1;
				}
			}
		}
		foreach (var info in fontsize_info)
		{
			if (info.Key < index)
			{
				fontsize_index = info.Key;
			}
		}
		foreach (var info in color_info)
		{
			if (info.Key < index)
			{
				color_index = info.Key;
			}
		}

        // At the message end an entry has to exist before the closers can be appended to it.
        if (force_close)
        {
            if (!tag_list.ContainsKey(index))
            {
                tag_list[index] = string.Empty;
            }
        }

        // Keys only order the tags. Closers sort by (start+1)*100 plus a slot; reopeners by
        // -(start+1)*10 plus a slot, so they never meet a closer. E.g. italic from 4 closes with
        // key 502 and reopens with -50.
        var tags = new Dictionary<int, string>();
		if (italic_index >= 0)
		{
			tags.Add((italic_index + 1) * 100 + 2, "</I>");

            if (!force_close)
            {
                // Italic is reopened unless the entry at index turns it off.
                if (!italic_info.ContainsKey(index) || italic_info[index])
                {
                    tags.Add(-(italic_index+1)*10, "<I>");
                }
            }

        }

		if (fontsize_index >= 0)
		{
			tags.Add((fontsize_index + 1) * 100 + 1, "</size>");
            if (!fontsize_info.ContainsKey(index) && !force_close)
            {
                tags.Add(-(fontsize_index+1)*10+1, "<size=" + fontsize_info[fontsize_index] + ">");
            }
		}

		if (color_index >= 0)
		{
			tags.Add((color_index + 1) * 100, "</color>");

            if (!color_info.ContainsKey(index) && !force_close)
            {
                Color c = color_info[color_index];
                tags.Add(-(color_index + 1) * 10 + 2, "<color=#"
                    + ((int)(255 * c.r)).ToString("x2")
                    + ((int)(255 * c.g)).ToString("x2")
                    + ((int)(255 * c.b)).ToString("x2")
                    + ((int)(255 * c.a)).ToString("x2")
                    + ">"
                );
            }
		}

        // Highest key first: the closes, the latest style first, then the reopens, the earliest
        // first.
        foreach (var tag in tags.OrderByDescending(pair => pair.Key))
        {
            tag_list[index] += tag.Value;
        }
    }

    /// <summary>
    /// Runs only at indices with a recorded change: open styles are closed and the unchanged ones
    /// reopened, then the new color, size and italic state are appended in that order.
    /// </summary>
    void AddTag(int index, ref Dictionary<int, string> tag_list)
	{
		if (italic_info.ContainsKey(index) || fontsize_info.ContainsKey(index) || color_info.ContainsKey(index))
		{
			tag_list[index] = string.Empty;
		}
		else
		{
			return;
		}

		AddCloseTag(index, ref tag_list, false);

        if (color_info.ContainsKey(index))
        {
            Color c = color_info[index];
            tag_list[index] +=
                  "<color=#"
                + ((int)(255 * c.r)).ToString("x2")
                + ((int)(255 * c.g)).ToString("x2")
                + ((int)(255 * c.b)).ToString("x2")
                + ((int)(255 * c.a)).ToString("x2")
                + ">";
        }

        if (fontsize_info.ContainsKey(index))
        {
            tag_list[index] +=
                  "<size="
                + fontsize_info[index].ToString(string.Empty)
                + ">";
        }

        if (italic_info.ContainsKey(index))
        {
            if (italic_info[index])
            {
                tag_list[index] += "<I>";
            }
            else
            {
                tag_list[index] += "</I>";
            }
        }
    }

    /// <summary>
    /// Builds the displayed string from original_message: a tag run per style change plus final
    /// closers, inserted in ascending key order while diff shifts each key by the length already
    /// inserted. E.g. "&lt;I&gt;" at 2 and "&lt;/I&gt;" at 6 in "abcdef" give "ab&lt;I&gt;cdef",
    /// then insertion at 9 gives "ab&lt;I&gt;cdef&lt;/I&gt;".
    /// </summary>
    public void GenerateNewText()
    {
        timer_delay_data.Clear();
        var text = original_message;
        var tag_list = new Dictionary<int, string>();
        for (int i = 0; i < original_message.Length; i++)
        {
            AddTag(i, ref tag_list);
        }
        AddCloseTag(original_message.Length, ref tag_list, true);

        var sorted_tag_list = new Dictionary<int, string>();
        int diff = 0;
        {
            // Finds the largest key, then copies entries in ascending key order so each insertion
            // lands after the earlier ones.
            int index = 0;
            foreach (var tag in tag_list)
            {
                if (index < tag.Key)
                {
                    index = tag.Key;
                }
            }
            for (int i = 0; i <= index; i++)
            {
                foreach (var tag in tag_list)
                {
                    if (tag.Key == i)
                    {
                        sorted_tag_list.Add(tag.Key, tag.Value);
                    }
                }
            }
        }
        foreach (var tag in sorted_tag_list)
        {
            text = text.Insert(tag.Key + diff, tag.Value);
            diff += tag.Value.Length;
        }

        var hiph_data = new Dictionary<int, int>();
        // GetFormatedText fills hiph_data with counts keyed by position; each pause key is raised
        // by the counts whose keys lie below it, and pauses landing on one index add up.
        text = GetComponent<HyphenationJpnTMPro>().GetFormatedText(text, ref hiph_data);

        foreach (var info in timer_delay_data_ext)
        {
            var index = info.Key;
            foreach (var count in hiph_data)
            {
                if (count.Key < info.Key)
                {
                    index += count.Value;
                }
            }
            if (timer_delay_data.ContainsKey(index))
            {
                timer_delay_data[index] += info.Value;
            }
            else
            {
                timer_delay_data.Add(index, info.Value);
            }
        }
        if (text == string.Empty)
        {
            text = " ";
        }

        //こうしないとプロパティアニメーションで全部見えてしまうバグを回避できない。
        GetComponent<TMPro.TextMeshProUGUI>().text = " ";
        GetComponent<TMPro.TextMeshProUGUI>().ForceMeshUpdate();
        //実際のテキスト上書きセット
        GetComponent<TMPro.TextMeshProUGUI>().text = text;
        GetComponent<TMPro.TextMeshProUGUI>().ForceMeshUpdate();
        GetComponent<TMPro.TextMeshProUGUI>().SetAllDirty();
    }

    /// <summary>
    /// Records a pause of delay seconds that holds back the next appended character and all after
    /// it, keyed by the message length without center-align tags; calls at the same length add up,
    /// and nothing is recorded with nowait_flag_.
    /// </summary>
    public void AddDelay(float delay)
    {
        var replacedText = original_message.Replace("<align=\"center\">", string.Empty);
        replacedText = replacedText.Replace("</align>", string.Empty);
        int length = replacedText.Length;
        if (nowait_flag_)
        {
            return;
        }

        if (timer_delay_data_ext.ContainsKey(length))
        {
            timer_delay_data_ext[length] += delay;
        }
        else
        {
            timer_delay_data_ext[length] = delay;
        }
    }

    /// <summary>
    /// Recorded at the current message length, so the color applies from the next appended
    /// character; a second call before appending replaces the first.
    /// </summary>
    public void SetColorInfo(Color color)
    {
        if (color_info.ContainsKey(original_message.Length))
        {
            color_info[original_message.Length] = color;
        }
        else
        {
            color_info[original_message.Length] = color;
        }
    }
    public void SetItalicInfo(bool is_on)
    {
        if (italic_info.ContainsKey(original_message.Length))
        {
            italic_info[original_message.Length] = is_on;
        }
        else
        {
            italic_info[original_message.Length] = is_on;
        }
    }
    public void SetSizeInfo(int size)
    {
        if (fontsize_info.ContainsKey(original_message.Length))
        {
            fontsize_info[original_message.Length] = size;
        }
        else
        {
            fontsize_info[original_message.Length] = size;
        }
    }
    public void BeforeAddText()
    {
        timer = Mathf.Min(timer, GetMaxTime());
    }
    public void SetTimerEnd()
    {
        timer = GetMaxTime();
    }

    /// <summary>
    /// Total reveal time: one interval per character, FADE_TEXT_NUM more for the last fade, plus
    /// pauses at indices below the assigned text's length; e.g. 20 characters at 0.031 with no
    /// pause give 0.031 * 25 = 0.775 seconds.
    /// </summary>
    public float GetMaxTime()
    {
        float delay = 0f;
        foreach (var info in timer_delay_data)
        {
            if (info.Key < GetComponent<TMPro.TextMeshProUGUI>().text.Length)
            {
                delay += info.Value;
            }
        }

        return put_interval * (_textInfo.characterCount + FADE_TEXT_NUM)  + delay;
    }
    public bool IsTextPutEnd()
    {
        // The small tolerance absorbs float rounding; a pending regeneration or clear keeps the
        // result false.
        return timer >= GetMaxTime()-0.00001f && !need_update && !need_clear;
    }


    /// <summary>
    /// Sets all four vertex alphas of each visible character from timer. Pauses accumulate in delay
    /// as the loop passes their indices, so a pause holds back every later character; whitespace
    /// keeps alpha 0 yet still adds its pause.
    /// </summary>
    void AnimateVertexColors()
	{
		_textInfo = _textMesh.textInfo;
		_characterInfo = _textInfo.characterInfo;
		int characterCount = _textInfo.characterCount;

		Color32[] newVertexColors;
		float delay = 0;
		for (int i = 0; i < characterCount; i++)
		{
			int vAddr = _characterInfo[i].vertexIndex;
			int matIdx = _characterInfo[i].materialReferenceIndex;
			newVertexColors = _textInfo.meshInfo[matIdx].colors32;
			if (newVertexColors == null)
            {
                return;
            }
			// Characters with no vertices in this mesh's color array are skipped.
			if (newVertexColors.Length <= vAddr) continue;
			Color32 color = newVertexColors[vAddr];
			if (timer_delay_data.ContainsKey(i))
			{
				delay += timer_delay_data[i];
			}
			//空白文字対策
			if (_characterInfo[i].character == ' '
				|| _characterInfo[i].character == '\n'
				|| _characterInfo[i].character == '　'
			)
			{
                //Alphaは0のままにしておく
				continue;
			}


			

			// Fraction of the fade done: the character starts at delay + put_interval * i and ends
			// FADE_TEXT_NUM intervals later. E.g. i = 10, interval 0.031, no pause, timer 0.372:
			// (0.372 - 0.31) / 0.031 / 5 = 0.4, alpha 102.
			float add = (timer - delay - put_interval * i) / put_interval / FADE_TEXT_NUM;
			if (add >= 1f)
			{
				color.a = 255;
			}
			else if (add > 0f)
			{
				color.a = (byte)(255 * add);
			}
			else
			{
				color.a = 0;
			}

			//ルビの位置更新
			if (ruby_position_callback.ContainsKey(i))
			{
				var vertices = _textInfo.meshInfo[matIdx].vertices;
				float ratio = 0f;
				// With the LANG_JP flag the ruby sits half a font size below the baseline,
				// otherwise on it; x is the midpoint of the character's first and fourth vertices.
				if (SingletonMonoBehaviour<UserData>.Instance.GetFlag(UserData.Flags.LANG_JP))
				{
					ratio = -0.5f;
				}
				var offset_y = (GetComponent<TMPro.TextMeshProUGUI>().fontSize) * ratio;

				var position = (vertices[vAddr] + vertices[vAddr + 3]) / 2;
				position.y = _characterInfo[i].baseLine + offset_y;
				ruby_position_callback[i](position, color);
			}

			newVertexColors[vAddr] = color;
			newVertexColors[vAddr + 1] = color;
			newVertexColors[vAddr + 2] = color;
			newVertexColors[vAddr + 3] = color;
		}

		_textMesh.UpdateVertexData(TMPro.TMP_VertexDataUpdateFlags.Colors32);
	}

	/// <summary>
	/// Whole intervals elapsed, e.g. timer 0.31 at 0.031 gives 10; pauses are not subtracted.
	/// </summary>
	public int get_text_putted()
	{
		return (int)(timer / put_interval);
	}
}
