// Stand-in for UnityEngine.Resources: Load reads src/Resources/<path>.* (a TextAsset for text
// files, a blank texture, sprite, audio clip, font or material named after the file otherwise),
// prefabs come from the Player's builders, and null is returned when nothing is there.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;
		public Object asset { get { return m_asset; } }
	}

	public static class Resources
	{
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] text_ext = { ".txt", ".csv", ".bytes", ".json", ".xml", ".ks", ".tsv" };
		static readonly string[] image_ext = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };
		static readonly string[] audio_ext = { ".wav", ".ogg", ".mp3" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type type)
		{
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				var prefab = Engine.LoadPrefab(path);
				if (prefab != null) return prefab;
			}
			return LoadFile(Path.Combine(Application.dataPath, "Resources"), path, type, "res:");
		}

		/// <summary>
		/// The asset is loaded in full before this returns in this stub, unlike Unity, which loads
		/// it in the background.
		/// </summary>
		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { m_asset = Load(path) }; }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { m_asset = Load<T>(path) }; }
		/// <summary>
		/// Unloads nothing in this stub, unlike Unity, which frees assets that are no longer
		/// referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		/// <summary>Reads the asset file <paramref name="name"/>.* under a folder, as Resources and
		/// asset bundles do; the same file gives the same object each time.</summary>
		internal static Object LoadFile(string folder, string name, Type type, string key_prefix)
		{
			string dir = Path.GetDirectoryName(Path.Combine(folder, name));
			string file = Path.GetFileName(name);
			if (!Directory.Exists(dir)) return null;
			foreach (var f in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(f) != file) continue;
				string ext = Path.GetExtension(f).ToLowerInvariant();
				string key = key_prefix + f + ":" + type.Name;
				Object o;
				if (cache.TryGetValue(key, out o)) return o;
				o = MakeAsset(f, ext, type);
				if (o == null) continue;
				o.name = file;
				cache[key] = o;
				return o;
			}
			return null;
		}

		static Object MakeAsset(string f, string ext, Type type)
		{
			if (Array.IndexOf(text_ext, ext) >= 0)
				return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(f)) : null;
			if (Array.IndexOf(image_ext, ext) >= 0)
			{
				// Gives a blank 2×2 texture in this stub, whatever the image file holds, unlike
				// Unity, which loads the image's real size and pixels.
				if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
				return type.IsAssignableFrom(typeof(Texture2D)) ? new Texture2D(2, 2) : null;
			}
			if (Array.IndexOf(audio_ext, ext) >= 0)
				return type.IsAssignableFrom(typeof(AudioClip)) ? new AudioClip() : null;
			if (ext == ".ttf" || ext == ".otf")
				return type.IsAssignableFrom(typeof(Font)) ? new Font() : null;
			if (ext == ".asset")
				return type.IsAssignableFrom(typeof(TMPro.TMP_FontAsset)) ? new TMPro.TMP_FontAsset() : null;
			if (ext == ".mat")
				return type.IsAssignableFrom(typeof(Material)) ? new Material((Shader)null) : null;
			return null;
		}
	}

	public partial class TextAsset : Object
	{
		byte[] m_bytes;
		public TextAsset(byte[] bytes) { m_bytes = bytes; }
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		public byte[] bytes { get { return m_bytes; } }
		public string text
		{
			get
			{
				var t = System.Text.Encoding.UTF8.GetString(m_bytes);
				return t.Length > 0 && t[0] == '\uFEFF' ? t.Substring(1) : t;
			}
		}
	}
}
