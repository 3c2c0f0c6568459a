// Stand-in for UnityEngine.U2D.SpriteAtlas: a folder of an asset bundle whose image files are
// its sprites, each named after its file.
namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		readonly string m_folder;
		internal SpriteAtlas(string folder) { m_folder = folder; }

		/// <summary>The sprite of the file of that name, or null.</summary>
		public Sprite GetSprite(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			return Resources.LoadFile(m_folder, name, typeof(Sprite), "bundle:") as Sprite;
		}
	}
}
