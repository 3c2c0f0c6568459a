// Stand-in for the TMPro layout results (text, character and mesh info), font asset and enums.
using UnityEngine;

namespace TMPro
{
	/// <summary>Where the lines sit in the rect: at its top or middle, starting at its left or centred.</summary>
	public enum TextAlignmentOptions { TopLeft, Top, Center }

	public enum TMP_VertexDataUpdateFlags { Colors32 = 1 }

	public class TMP_TextInfo
	{
		public int characterCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index, vertexIndex, materialReferenceIndex, lineNumber;
		public bool isVisible;
		public float baseLine, ascender, descender, origin, xAdvance;
		public Vector3 topLeft, bottomLeft, topRight, bottomRight;
	}

	/// <summary>Four vertices and colours per character, in the order bottom-left, top-left,
	/// top-right, bottom-right.</summary>
	public struct TMP_MeshInfo
	{
		public Vector3[] vertices;
		public Color32[] colors32;
	}

	public class TMP_FontAsset : Object
	{
		Material m_material;
		/// <summary>The font's own material, named after it.</summary>
		public Material material { get { return m_material ?? (m_material = new Material((Shader)null) { name = name + " Material" }); } }
	}
}
