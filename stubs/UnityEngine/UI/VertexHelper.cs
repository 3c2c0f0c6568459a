// Stand-in for uGUI's mesh helpers: UIVertex, VertexHelper (vertices kept as a triangle stream) and
// IMeshModifier. Meshes are not built, so a helper made from a mesh starts empty and filling a mesh
// stores nothing; the mesh is taken as object as its type belongs to the rendering stand-in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}
}

namespace UnityEngine.UI
{
	public interface IMeshModifier
	{
		void ModifyMesh(VertexHelper verts);
	}

	public class VertexHelper : IDisposable
	{
		readonly List<UIVertex> m_stream = new List<UIVertex>();

		public VertexHelper() { }
		public VertexHelper(object mesh) { }
		public void Clear() { m_stream.Clear(); }
		public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(m_stream); }
		public void AddUIVertexTriangleStream(List<UIVertex> verts) { m_stream.AddRange(verts); }
		public void FillMesh(object mesh) { }
		public void Dispose() { m_stream.Clear(); }
	}
}
