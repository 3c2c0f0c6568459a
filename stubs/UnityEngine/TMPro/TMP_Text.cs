// Stand-in for the TMPro text components (TMP_Text, TextMeshProUGUI, TextMeshPro), laid out plainly.
// The text and its settings are kept; each character gets a fixed advance, lines break only at "\n"
// and <br>, and rich-text tags are no characters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : MaskableGraphic
	{
		static readonly Regex tag_re = new Regex(@"^(/?[A-Za-z][\w-]*|#[0-9A-Fa-f]+)([ =].*)?$");
		static TMP_FontAsset default_font;

		/// <summary>The mesh state; a copy made by Instantiate starts its own, with no callbacks.</summary>
		class State : ICloneOnInstantiate
		{
			public TMP_TextInfo info = new TMP_TextInfo();
			public Action dirty_verts;
			public bool dirty = true;
			public float width;
			public Rect rect;
			public object CloneOnInstantiate() { return new State(); }
		}

		State m_state = new State();
		string m_text = "";
		TMP_FontAsset m_font;
		Material m_shared_material;
		float m_font_size = 36, m_line_spacing, m_character_spacing;
		TextAlignmentOptions m_alignment = TextAlignmentOptions.TopLeft;

		public string text { get { return m_text; } set { if (m_text != value) { m_text = value; SetDirty(); } } }
		public void SetText(string sourceText) { text = sourceText; }
		public override Color color { get { return base.color; } set { if (base.color != value) { base.color = value; SetDirty(); } } }
		public float fontSize { get { return m_font_size; } set { if (m_font_size != value) { m_font_size = value; SetDirty(); } } }
		public float lineSpacing { get { return m_line_spacing; } set { if (m_line_spacing != value) { m_line_spacing = value; SetDirty(); } } }
		public float characterSpacing { get { return m_character_spacing; } set { if (m_character_spacing != value) { m_character_spacing = value; SetDirty(); } } }
		public TextAlignmentOptions alignment { get { return m_alignment; } set { if (m_alignment != value) { m_alignment = value; SetDirty(); } } }

		/// <summary>A new text has a default font asset, as in Unity; setting a font takes its material.</summary>
		public TMP_FontAsset font
		{
			get { return m_font ?? (m_font = default_font ?? (default_font = new TMP_FontAsset { name = "Default SDF" })); }
			set { if (m_font != value) { m_font = value; m_shared_material = null; SetDirty(); } }
		}
		public Material fontSharedMaterial
		{
			get { return m_shared_material ?? (font != null ? font.material : null); }
			set { m_shared_material = value; }
		}

		/// <summary>The layout of the current text, rebuilt first if something changed.</summary>
		public TMP_TextInfo textInfo { get { if (m_state.dirty) Rebuild(); return m_state.info; } }
		/// <summary>The width of the longest line.</summary>
		public float preferredWidth { get { if (m_state.dirty) Rebuild(); return m_state.width; } }

		public void ForceMeshUpdate() { Rebuild(); }
		/// <summary>The mesh is textInfo.meshInfo itself, so what the caller wrote there is kept as it is.</summary>
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
		public void RegisterDirtyVerticesCallback(Action action) { m_state.dirty_verts += action; }

		public override void SetAllDirty()
		{
			base.SetAllDirty();
			SetDirty();
		}

		/// <summary>Marks the mesh for a rebuild and, while active, calls the dirty-vertices callbacks.</summary>
		void SetDirty()
		{
			m_state.dirty = true;
			if (m_state.dirty_verts != null && isActiveAndEnabled) m_state.dirty_verts();
		}

		/// <summary>The rebuild that Unity does before drawing: after a change, or when the rect's size changed.</summary>
		void LateUpdate()
		{
			Rect r = rectTransform.rect, b = m_state.rect;
			if (!m_state.dirty && (r.x != b.x || r.y != b.y || r.width != b.width || r.height != b.height)) SetDirty();
			if (m_state.dirty) Rebuild();
		}

		struct Glyph { public char c; public int index, line; public float x, width, advance, size; public Color32 color; }

		/// <summary>Half the size for narrow characters, the whole size for wide ones.</summary>
		static float Width(char c) { return c == '\n' ? 0 : c < 0x1100 || (c >= 0xFF61 && c <= 0xFFDC) ? 0.5f : 1f; }

		void Rebuild()
		{
			var s = m_state;
			s.dirty = false;
			Rect r = s.rect = rectTransform.rect;
			string t = m_text ?? "";
			var glyphs = new List<Glyph>();
			var widths = new List<float> { 0 };
			var sizes = new Stack<float>();
			var colors = new Stack<Color32>();
			Color32 base_color = color, col = base_color;
			float size = m_font_size, x = 0;
			for (int i = 0; i < t.Length; i++)
			{
				char c = t[i];
				int at = i, end = c == '<' ? t.IndexOf('>', i) : -1;
				if (end > i && tag_re.IsMatch(t.Substring(i + 1, end - i - 1)))
				{
					string tag = t.Substring(i + 1, end - i - 1);
					int eq = tag.IndexOf('=');
					string name = (eq < 0 ? tag : tag.Substring(0, eq)).Trim().ToLowerInvariant();
					string value = eq < 0 ? name : tag.Substring(eq + 1).Trim().Trim('"');
					if (name[0] == '#') name = "color";
					i = end;
					if (name == "size") { sizes.Push(size); size = ParseSize(value, size); }
					else if (name == "/size" && sizes.Count > 0) size = sizes.Pop();
					else if (name == "color") { colors.Push(col); col = ParseColor(value, col, base_color.a); }
					else if (name == "/color" && colors.Count > 0) col = colors.Pop();
					if (name != "br") continue;
					c = '\n';
				}
				float w = Width(c) * size, adv = c == '\n' ? 0 : w + m_character_spacing * size * 0.01f;
				glyphs.Add(new Glyph { c = c, index = at, line = widths.Count - 1, x = x, width = w, advance = adv, size = size, color = col });
				x += adv;
				widths[widths.Count - 1] = x;
				if (c == '\n') { widths.Add(0); x = 0; }
			}

			float fs = m_font_size, pitch = fs * 1.2f + fs * 0.01f * m_line_spacing;
			float h = m_alignment == TextAlignmentOptions.TopLeft ? 0 : 0.5f;
			float top = m_alignment == TextAlignmentOptions.Center ? r.center.y + (fs * 1.2f + (widths.Count - 1) * pitch) / 2 : r.yMax;
			var info = s.info;
			int n = glyphs.Count;
			info.characterCount = n;
			info.characterInfo = new TMP_CharacterInfo[n];
			info.meshInfo = new TMP_MeshInfo[] { new TMP_MeshInfo { vertices = new Vector3[4 * n], colors32 = new Color32[4 * n] } };
			s.width = 0;
			foreach (var w in widths) s.width = Mathf.Max(s.width, w);
			for (int i = 0; i < n; i++)
			{
				var g = glyphs[i];
				float left = r.xMin + (r.width - widths[g.line]) * h + g.x, base_line = top - g.line * pitch - fs;
				float right = left + g.width;
				var ci = new TMP_CharacterInfo
				{
					character = g.c, index = g.index, vertexIndex = 4 * i, materialReferenceIndex = 0,
					isVisible = !char.IsWhiteSpace(g.c), lineNumber = g.line,
					baseLine = base_line, ascender = base_line + 0.8f * g.size, descender = base_line - 0.2f * g.size,
					origin = left, xAdvance = left + g.advance,
				};
				ci.bottomLeft = new Vector3(left, ci.descender, 0);
				ci.topLeft = new Vector3(left, ci.ascender, 0);
				ci.topRight = new Vector3(right, ci.ascender, 0);
				ci.bottomRight = new Vector3(right, ci.descender, 0);
				info.characterInfo[i] = ci;
				var m = info.meshInfo[0];
				m.vertices[4 * i] = ci.bottomLeft;
				m.vertices[4 * i + 1] = ci.topLeft;
				m.vertices[4 * i + 2] = ci.topRight;
				m.vertices[4 * i + 3] = ci.bottomRight;
				for (int k = 0; k < 4; k++) m.colors32[4 * i + k] = g.color;
			}
		}

		/// <summary>"N" sets the size, "N%" scales the text's size, "+N"/"-N" add to the current one.</summary>
		float ParseSize(string v, float current)
		{
			float f;
			bool pct = v.EndsWith("%"), rel = v.StartsWith("+") || v.StartsWith("-");
			if (!float.TryParse(v.TrimEnd('%', 'p', 'x'), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return current;
			return pct ? m_font_size * f / 100 : rel ? current + f : f;
		}

		/// <summary>#rgb, #rgba, #rrggbb or #rrggbbaa; the alpha is scaled by the text's alpha.</summary>
		static Color32 ParseColor(string v, Color32 current, byte alpha)
		{
			v = v.TrimStart('#');
			if (v.Length == 3 || v.Length == 4)
			{
				string l = "";
				foreach (char ch in v) l += new string(ch, 2);
				v = l;
			}
			uint u;
			if ((v.Length != 6 && v.Length != 8) || !uint.TryParse(v, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out u)) return current;
			if (v.Length == 6) u = u << 8 | 0xFF;
			return new Color32((byte)(u >> 24), (byte)(u >> 16), (byte)(u >> 8), (byte)((u & 0xFF) * alpha / 255));
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	/// <summary>The text placed in the scene rather than on a canvas; it behaves the same here.</summary>
	public class TextMeshPro : TMP_Text { }
}
