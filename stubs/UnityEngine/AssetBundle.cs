// Stand-in for UnityEngine.AssetBundle: a bundle is a folder (under StreamingAssets), its files
// are its assets, read as Resources reads its folder, and a sub-folder is a sprite atlas whose
// image files are its sprites.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.U2D;

namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return m_asset; } }
	}

	public class AssetBundle : Object
	{
		static Dictionary<string, SpriteAtlas> atlases = new Dictionary<string, SpriteAtlas>();
		string m_folder;

		/// <summary>The folder at the path, or null when there is none.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!Directory.Exists(path)) return null;
			return new AssetBundle { m_folder = Path.GetFullPath(path), name = Path.GetFileName(path.TrimEnd('/', '\\')) };
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest { m_asset = LoadAsset(name) }; }
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest { m_asset = LoadAsset<T>(name) }; }
		public void Unload(bool unloadAllLoadedObjects) { m_destroyed = true; }

		Object LoadAsset(string name, Type type)
		{
			if (m_destroyed || string.IsNullOrEmpty(name)) return null;
			var o = Resources.LoadFile(m_folder, name, type, "bundle:");
			if (o != null || !type.IsAssignableFrom(typeof(SpriteAtlas))) return o;
			string dir = Path.Combine(m_folder, name);
			if (!Directory.Exists(dir)) return null;
			SpriteAtlas atlas;
			if (!atlases.TryGetValue(dir, out atlas)) atlases[dir] = atlas = new SpriteAtlas(dir) { name = Path.GetFileName(name) };
			return atlas;
		}
	}
}
