// Stand-in for UnityEngine.GameObject: active flags, tag, components (found also by interface)
// and the static finds over the loaded scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal Transform m_transform;
		internal bool m_active = true;
		internal bool m_asset;
		internal bool m_dontDestroy;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool withTransform)
		{
			this.name = name;
			m_asset = Engine.building_asset > 0;
			if (withTransform)
			{
				// Every object gets a RectTransform here, while Unity gives a new GameObject a
				// plain Transform.
				m_transform = new RectTransform();
				m_transform.m_go = this;
				m_components.Add(m_transform);
			}
			Engine.Register(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		/// <summary>
		/// Any string is kept as a tag here; Unity's setter rejects a tag that is not defined in
		/// the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_asset || m_destroyed) return false;
				for (var t = m_transform; t != null; t = t.m_parent)
					if (!t.m_go.m_active) return false;
				return true;
			}
		}
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (m_active == value) return;
			bool was = activeInHierarchy;
			m_active = value;
			Engine.OnActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return m_transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_go = this;
			m_components.Add(c);
			Engine.OnComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (var c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in m_components)
				if (!c.m_destroyed && c is T) list.Add((T)(object)c);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			if (includeInactive || m_asset || activeInHierarchy) Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.m_active) return;
			foreach (var c in go.m_components)
				if (!c.m_destroyed && c is T) list.Add((T)(object)c);
			foreach (var child in go.m_transform.m_children) Collect(child.m_go, includeInactive, list);
		}
		/// <summary>
		/// Inactive objects are searched too here; Unity's GetComponentInParent without
		/// includeInactive returns components on active objects only.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (var t = m_transform; t != null; t = t.m_parent)
			{
				var c = t.m_go.GetComponent<T>();
				if (c != null && !(c is Object && !(Object)(object)c)) return c;
			}
			return default(T);
		}

		/// <summary>Finds an active object by name, or by a path from a root ("a/b").</summary>
		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string root = path.Substring(0, slash);
				foreach (var go in Engine.Roots())
				{
					if (go.name != root || !go.activeInHierarchy) continue;
					var t = go.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (var go in Engine.Hierarchy())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
		/// <summary>
		/// An undefined tag simply matches nothing here, while Unity throws a UnityException for
		/// it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in Engine.Hierarchy())
				if (go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}
		public static GameObject FindWithTag(string tag)
		{
			var all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}
	}
}
