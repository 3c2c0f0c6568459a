// Stand-in for UnityEngine.TextMesh (the legacy 3D text) and the Font members it uses; it keeps its values.
namespace UnityEngine
{
	public enum TextAnchor { MiddleCenter = 4 }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public TextAnchor anchor { get; set; }
		public int fontSize { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public partial class Font
	{
		public Material material { get; set; }
	}
}
