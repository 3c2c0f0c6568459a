// Stand-ins for Unity's asset types: blank textures, sprites, audio clips, fonts, materials and
// shaders that keep the values set on them. Nothing is rendered or played.
namespace UnityEngine
{
	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public partial class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	/// <summary>A blank clip; its length is one second unless set.</summary>
	public partial class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public partial class Font : Object { }

	public partial class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public partial class Material : Object
	{
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; }
	}
}

namespace UnityEngine
{
	/// <summary>Stand-in for the immediate-mode GUI's text style; nothing is drawn.</summary>
	public class GUIStyle { }
}
