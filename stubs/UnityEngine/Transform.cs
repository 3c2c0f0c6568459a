// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy (parent, children in
// order, Find by name or path including inactive ones) and positions and sizes kept as values.
// World positions add up the local ones; rotation and scale are stored, not applied.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		Vector3 m_local_position;

		public Vector3 localPosition { get { return m_local_position; } set { m_local_position = value; } }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
		public Vector3 eulerAngles { get { return localEulerAngles; } set { localEulerAngles = value; } }
		public Vector3 position
		{
			get { return m_parent == null ? m_local_position : m_parent.position + m_local_position; }
			set { m_local_position = m_parent == null ? value : value - m_parent.position; }
		}
		public Vector3 lossyScale { get { return localScale; } }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return new List<Transform>(m_children).GetEnumerator(); }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			bool was = m_go.activeInHierarchy;
			Vector3 world = position;
			if (m_parent != null) m_parent.m_children.Remove(this);
			else Engine.RemoveRoot(m_go);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
			else Engine.AddRoot(m_go);
			if (worldPositionStays) position = world;
			Engine.OnActiveChanged(m_go, was);
		}

		public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null); }

		public int GetSiblingIndex() { return m_parent == null ? Engine.RootIndex(m_go) : m_parent.m_children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place in this stub, unlike Unity, which reorders the scene's
			// root objects.
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		/// <summary>Finds a child by name, or a descendant by path ("a/b"), inactive ones included.</summary>
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part == "") continue;
				Transform found = null;
				foreach (var c in t.m_children)
					if (!c.m_go.m_destroyed && c.m_go.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.m_parent) if (t == p) return true;
			return false;
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

		Vector2 ParentSize()
		{
			var p = m_parent as RectTransform;
			return p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
		}
		/// <summary>The size comes from the parent's size over the anchors, plus sizeDelta.</summary>
		public Rect rect
		{
			get
			{
				Vector2 ps = ParentSize();
				float w = ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
				float h = ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
		public Vector2 offsetMin
		{
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set
			{
				Vector2 max = offsetMax;
				sizeDelta = new Vector2(max.x - value.x, max.y - value.y);
				anchoredPosition = new Vector2(value.x + sizeDelta.x * pivot.x, value.y + sizeDelta.y * pivot.y);
			}
		}
		public Vector2 offsetMax
		{
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
			set
			{
				Vector2 min = offsetMin;
				sizeDelta = new Vector2(value.x - min.x, value.y - min.y);
				anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 ps = ParentSize();
			var d = sizeDelta;
			if (axis == Axis.Horizontal) d.x = size - ps.x * (anchorMax.x - anchorMin.x);
			else d.y = size - ps.y * (anchorMax.y - anchorMin.y);
			sizeDelta = d;
		}
	}
}
