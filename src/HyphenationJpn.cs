using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Line breaking for the Text on the same object: inserts "\n" where a line would pass the
/// Text's width. A break never falls inside a tag, a line does not start with closing punctuation
/// or small kana nor end with an opening bracket, and a Latin word moves whole to the next line.
/// Widths follow the plain layout: the font size for a wide character, half of it for a narrow
/// one. Each insertion is reported as position (in characters shown, tags left out) → count.
/// </summary>
public class HyphenationJpn : MonoBehaviour
{
    const string NOT_AT_LINE_START = ",.:;?!)]}、。，．：；？！・ー―‐～〜…‥」』）］｝〉》】〕ゝゞヽヾぁぃぅぇぉっゃゅょゎァィゥェォッャュョヮヵヶ";
    const string NOT_AT_LINE_END = "([{「『（［｛〈《【〔";
    static readonly Regex tag_re = new Regex(@"\G<(/?[A-Za-z][\w-]*|#[0-9A-Fa-f]+)([ =][^>]*)?>");

    public string GetFormatedText(string text, ref Dictionary<int, int> inserted)
    {
        Text ui_text = GetComponent<Text>();
        return Format(text, ui_text.rectTransform.rect.width, ui_text.fontSize, 0.0f, inserted);
    }

    /// <summary>
    /// The text with its line breaks; spacing is in hundredths of the font size, as TMP's.
    /// </summary>
    public static string Format(string text, float width, float font_size, float spacing, Dictionary<int, int> inserted)
    {
        if (string.IsNullOrEmpty(text) || width <= 0.0f) { return text; }

        // The characters shown: each one's place in the text and its advance.
        var chars = new List<char>();
        var places = new List<int>();
        var advances = new List<float>();
        var sizes = new Stack<float>();
        float size = font_size;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            Match tag = c == '<' ? tag_re.Match(text, i) : Match.Empty;
            if (tag.Success)
            {
                string name = tag.Groups[1].Value.ToLowerInvariant();
                i += tag.Length - 1;
                if (name == "size") { sizes.Push(size); size = ParseSize(tag.Groups[2].Value.TrimStart(' ', '=').Trim('"'), font_size, size); }
                else if (name == "/size" && sizes.Count > 0) { size = sizes.Pop(); }
                if (name != "br") { continue; }
                c = '\n';
            }
            chars.Add(c);
            places.Add(tag.Success ? tag.Index : i);
            advances.Add(c == '\n' ? 0.0f : ((c < 0x1100 || (0xFF61 <= c && c <= 0xFFDC)) ? 0.5f : 1.0f) * size + spacing * size * 0.01f);
        }

        var breaks = new List<int>();
        int line_start = 0;
        float x = 0.0f;
        for (int k = 0; k < chars.Count; k++)
        {
            if (chars[k] == '\n') { line_start = k + 1; x = 0.0f; continue; }
            if (k > line_start && chars[k] != ' ' && x + advances[k] > width + 0.01f)
            {
                int b = BreakPoint(chars, line_start, k);
                breaks.Add(b);
                line_start = b;
                x = 0.0f;
                for (int j = b; j <= k; j++) { x += advances[j]; }
                continue;
            }
            x += advances[k];
        }
        if (breaks.Count == 0) { return text; }

        var result = new StringBuilder(text.Length + breaks.Count);
        int copied = 0;
        foreach (int b in breaks)
        {
            // After the character before the break and any closing tags; opening tags go with
            // the next line.
            int at = places[b - 1] + 1;
            Match tag;
            while (at < places[b] && (tag = tag_re.Match(text, at)).Success && text[at + 1] == '/') { at += tag.Length; }
            result.Append(text, copied, at - copied).Append('\n');
            copied = at;
            int count;
            inserted.TryGetValue(b, out count);
            inserted[b] = count + 1;
        }
        return result.Append(text, copied, text.Length - copied).ToString();
    }

    /// <summary>
    /// Where the line that overflows at k ends: moved back over the line-start and line-end
    /// rules, then to the space before a Latin word; the line keeps at least one character.
    /// </summary>
    static int BreakPoint(List<char> chars, int line_start, int k)
    {
        int b = k;
        while (b > line_start + 1 && (NOT_AT_LINE_START.IndexOf(chars[b]) >= 0 || NOT_AT_LINE_END.IndexOf(chars[b - 1]) >= 0)) { b--; }
        if (IsWordChar(chars[b]) && IsWordChar(chars[b - 1]))
        {
            int space = chars.LastIndexOf(' ', b - 1, b - line_start);
            if (space >= line_start) { b = space + 1; }
        }
        return b;
    }

    static bool IsWordChar(char c)
    {
        return c < 0x0250 && (char.IsLetterOrDigit(c) || c == '\'' || c == '-');
    }

    /// <summary>
    /// "N" sets the size, "N%" scales the font size, "+N" and "-N" add to the current one.
    /// </summary>
    static float ParseSize(string value, float font_size, float current)
    {
        float f;
        if (!float.TryParse(value.TrimEnd('%', 'p', 'x'), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) { return current; }
        if (value.EndsWith("%")) { return font_size * f / 100.0f; }
        return (value.StartsWith("+") || value.StartsWith("-")) ? current + f : f;
    }
}
