// Stand-in for UnityEngine.Object: the base of every engine object. A destroyed object compares
// equal to null and is false as a bool, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61, DontSave = 52 }

	public class Object
	{
		static int next_id = 1;
		internal int m_id = next_id++;
		internal bool m_destroyed;
		string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_id; }

		internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && IsNull(this)); }
		public override int GetHashCode() { return m_id; }
		public override string ToString() { return name; }

		internal Object CloneRaw()
		{
			var o = (Object)MemberwiseClone();
			o.m_id = next_id++;
			o.m_destroyed = false;
			return o;
		}

		public static void Destroy(Object obj) { Engine.Destroy(obj, false); }
		/// <summary>
		/// The delay t is ignored, so the object is destroyed at once in this stub, unlike Unity,
		/// which destroys it after t seconds.
		/// </summary>
		public static void Destroy(Object obj, float t) { Engine.Destroy(obj, false); }
		public static void DestroyImmediate(Object obj) { Engine.Destroy(obj, true); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.Destroy(obj, true); }
		public static void DontDestroyOnLoad(Object target) { Engine.DontDestroyOnLoad(target); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Engine.Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object { return (T)Engine.Instantiate(original, parent, instantiateInWorldSpace); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var o = (T)Engine.Instantiate(original, null, false);
			var go = Engine.GameObjectOf(o);
			if (go != null) { go.transform.position = position; go.transform.rotation = rotation; }
			return o;
		}
		public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, false); }
		public static Object Instantiate(Object original, Transform parent) { return Engine.Instantiate(original, parent, false); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (var o in Engine.FindObjects(type)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (var o in Engine.FindObjects(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
	}
}
