// Stand-in for Unity's rendering types: textures, render textures, cameras, renderers, materials
// and the splash screen. Nothing is drawn; each keeps the values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Bilinear }
	public enum RenderTextureFormat { ARGB32 }

	public partial class Texture
	{
		public FilterMode filterMode { get; set; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
		/// <summary>The texture that Texture2D.ReadPixels copies from.</summary>
		public static RenderTexture active { get; set; }
	}

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
		/// <summary>Renders nothing: rendering is not done.</summary>
		public void Render() { }

		/// <summary>The enabled cameras on active objects, in hierarchy order.</summary>
		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (var o in Engine.FindObjects(typeof(Camera)))
					if (((Camera)o).enabled) list.Add((Camera)o);
				return list.ToArray();
			}
		}
		public static int allCamerasCount { get { return allCameras.Length; } }
	}

	public partial class Renderer : Component
	{
		public Material sharedMaterial { get; set; }
	}

	public partial class Material
	{
		internal Dictionary<string, object> m_properties = new Dictionary<string, object>();
		public void SetTexture(string name, Texture value) { m_properties[name] = value; }
		public void SetFloat(string name, float value) { m_properties[name] = value; }
	}
}

namespace UnityEngine.Rendering
{
	/// <summary>The engine's splash screen: it finishes one second (unscaled) after Begin.</summary>
	public static class SplashScreen
	{
		static float end_time = -1;
		public static void Begin() { end_time = Time.unscaledTime + 1f; }
		public static bool isFinished { get { return Time.unscaledTime >= end_time; } }
		public static void Draw() { }
	}
}
