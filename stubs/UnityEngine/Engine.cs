// The engine stand-in's runtime, in the place of Unity's player loop: it keeps the loaded objects,
// calls Unity's messages by name on each script's runtime type, runs coroutines, destroys at the
// end of the frame and loads scenes through the builders that the Player registers. Not a Unity
// type; the Player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public const float FrameStep = 1f / 60f;

		static List<GameObject> roots = new List<GameObject>();
		static List<Behaviour> behaviours = new List<Behaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Object> destroy_queue = new List<Object>();
		static List<Component> awake_queue;
		static Dictionary<string, Action> scene_builders = new Dictionary<string, Action>();
		static Dictionary<string, Func<GameObject>> prefab_builders = new Dictionary<string, Func<GameObject>>();
		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static Dictionary<Object, Object> remap_table;
		static string pending_scene;
		static bool pending_additive;
		internal static int building_asset;

		/// <summary>The name of the scene loaded last (not additively).</summary>
		public static string ActiveScene { get; private set; } = "";
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }
		/// <summary>Exceptions thrown by scripts; Unity logs them and goes on, and so does the stand-in.</summary>
		public static List<Exception> Errors { get; } = new List<Exception>();

		public static void RegisterScene(string name, Action build) { scene_builders[name] = build; }
		public static void RegisterPrefab(string path, Func<GameObject> build) { prefab_builders[path] = build; }
		public static bool HasScene(string name) { return scene_builders.ContainsKey(name); }

		/// <summary>Drops every object, coroutine and pending load, and sets the clocks back to zero.</summary>
		public static void Reset()
		{
			foreach (var go in new List<GameObject>(roots)) DestroyNow(go);
			roots.Clear(); behaviours.Clear(); coroutines.Clear(); destroy_queue.Clear();
			prefabs.Clear();
			awake_queue = null; pending_scene = null; ActiveScene = ""; QuitRequested = false;
			Errors.Clear();
			Time.Reset();
			Input.Reset();
		}

		/// <summary>Loads a scene at once, as the player does with the first scene.</summary>
		public static void LoadScene(string name) { LoadSceneNow(name, false); }

		// ---------------------------------------------------------------- frame loop
		public static void Frame()
		{
			// A frame runs only Start, Update, LateUpdate, coroutines, destruction and scene
			// loads; unlike Unity's player loop there is no FixedUpdate, physics step, OnGUI or
			// rendering.
			Time.Advance();
			Input.BeginFrame();
			RunStarts();
			foreach (var b in behaviours.ToArray())
				if (b.isActiveAndEnabled && b.m_started) Send(b, "Update");
			ResumeCoroutines(false);
			foreach (var b in behaviours.ToArray())
				if (b.isActiveAndEnabled && b.m_started) Send(b, "LateUpdate");
			ResumeCoroutines(true);
			FlushDestroyQueue();
			if (pending_scene != null)
			{
				string s = pending_scene; pending_scene = null;
				LoadSceneNow(s, pending_additive);
			}
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (var b in behaviours.ToArray())
				{
					if (b.m_started || !b.m_awoken || !b.isActiveAndEnabled) continue;
					b.m_started = true;
					any = true;
					object r = Send(b, "Start");
					if (r is IEnumerator) StartCoroutine((MonoBehaviour)b, (IEnumerator)r);
				}
			}
		}

		// ---------------------------------------------------------------- messages
		internal static object Send(Component c, string message)
		{
			var mi = FindMessage(c.GetType(), message);
			if (mi == null) return null;
			try { return mi.Invoke(c, null); }
			catch (TargetInvocationException e) { Report(e.InnerException); }
			return null;
		}

		static MethodInfo FindMessage(Type type, string message)
		{
			string key = type.FullName + ":" + message;
			MethodInfo mi;
			if (messages.TryGetValue(key, out mi)) return mi;
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				// Only methods without parameters are looked up, so messages that Unity sends with
				// an argument, such as OnCollisionEnter or OnApplicationPause, are never found and
				// never sent.
				mi = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, Type.EmptyTypes, null);
				if (mi != null) break;
			}
			messages[key] = mi;
			return mi;
		}

		internal static void Report(Exception e)
		{
			Errors.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		// ---------------------------------------------------------------- objects
		internal static void Register(GameObject go)
		{
			if (!go.m_asset) roots.Add(go);
		}
		internal static void AddRoot(GameObject go) { if (!go.m_asset && !roots.Contains(go)) roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
		internal static int RootIndex(GameObject go) { return roots.IndexOf(go); }
		public static IEnumerable<GameObject> Roots() { return roots.ToArray(); }

		/// <summary>Every loaded object, roots in load order and children in sibling order.</summary>
		public static IEnumerable<GameObject> Hierarchy()
		{
			var list = new List<GameObject>();
			foreach (var r in roots) Walk(r.transform, list);
			return list;
		}
		static void Walk(Transform t, List<GameObject> list)
		{
			if (t.m_go.m_destroyed) return;
			list.Add(t.m_go);
			foreach (var c in t.m_children) Walk(c, list);
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (typeof(GameObject) == type)
			{
				foreach (var go in Hierarchy()) if (go.activeInHierarchy) yield return go;
				yield break;
			}
			foreach (var go in Hierarchy())
			{
				if (!go.activeInHierarchy) continue;
				foreach (var c in go.m_components)
					if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
			}
		}

		internal static GameObject GameObjectOf(Object o)
		{
			if (o is GameObject) return (GameObject)o;
			if (o is Component) return ((Component)o).m_go;
			return null;
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var go = GameObjectOf(target);
			if (go != null) go.transform.root.m_go.m_dontDestroy = true;
		}

		internal static void OnComponentAdded(Component c)
		{
			if (c is Behaviour) behaviours.Add((Behaviour)c);
			if (!c.m_go.activeInHierarchy) return;
			if (awake_queue != null) awake_queue.Add(c);
			else Wake(c);
		}

		static void Wake(Component c)
		{
			if (c.m_destroyed || !c.m_go.activeInHierarchy) return;
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				Send(c, "Awake");
			}
			var b = c as Behaviour;
			if (b != null && b.enabled && !c.m_enable_called && !c.m_destroyed && c.m_go.activeInHierarchy)
			{
				c.m_enable_called = true;
				Send(c, "OnEnable");
			}
		}

		static void Sleep(Component c)
		{
			if (!c.m_enable_called) return;
			c.m_enable_called = false;
			Send(c, "OnDisable");
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (!b.m_go.activeInHierarchy) return;
			if (b.enabled) Wake(b);
			else Sleep(b);
		}

		internal static void OnActiveChanged(GameObject go, bool was_active)
		{
			bool now = go.activeInHierarchy;
			if (now == was_active) return;
			var list = new List<GameObject>();
			Walk(go.transform, list);
			foreach (var g in list)
			{
				foreach (var c in g.m_components.ToArray())
				{
					if (now)
					{
						if (!g.activeInHierarchy) continue;
						if (awake_queue != null) awake_queue.Add(c);
						else Wake(c);
					}
					else
					{
						Sleep(c);
						if (c is MonoBehaviour) StopAllCoroutines((MonoBehaviour)c);
					}
				}
			}
		}

		internal static void Destroy(Object o, bool immediate)
		{
			if (Object.IsNull(o)) return;
			if (immediate) DestroyNow(o);
			else if (!destroy_queue.Contains(o)) destroy_queue.Add(o);
		}

		static void FlushDestroyQueue()
		{
			while (destroy_queue.Count > 0)
			{
				var list = destroy_queue.ToArray();
				destroy_queue.Clear();
				foreach (var o in list) DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			var go = o as GameObject;
			if (go != null)
			{
				var list = new List<GameObject>();
				Walk(go.transform, list);
				foreach (var g in list)
					foreach (var c in g.m_components.ToArray()) DestroyComponent(c);
				foreach (var g in list) g.m_destroyed = true;
				var t = go.transform;
				if (t.m_parent != null) t.m_parent.m_children.Remove(t);
				else roots.Remove(go);
				return;
			}
			var comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform) { DestroyNow(comp.m_go); return; }
				DestroyComponent(comp);
				comp.m_go.m_components.Remove(comp);
				return;
			}
			o.m_destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_destroyed) return;
			Sleep(c);
			var mb = c as MonoBehaviour;
			if (mb != null) StopAllCoroutines(mb);
			if (c.m_awoken) Send(c, "OnDestroy");
			c.m_destroyed = true;
			if (c is Behaviour) behaviours.Remove((Behaviour)c);
		}

		// ---------------------------------------------------------------- instantiate
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace)
		{
			var src = GameObjectOf(original);
			if (src == null) return original.CloneRaw();
			var map = new Dictionary<Object, Object>();
			var outer = awake_queue;
			var queue = new List<Component>();
			awake_queue = queue;
			GameObject copy;
			try
			{
				copy = CloneTree(src, null, map);
				remap_table = map;
				foreach (var pair in map)
					if (pair.Value is Component && !(pair.Value is Transform)) Remap(pair.Value, map);
				if (parent != null) copy.transform.SetParent(parent, worldSpace);
			}
			finally { awake_queue = outer; remap_table = null; }
			if (outer != null) outer.AddRange(queue);
			else foreach (var c in queue) Wake(c);
			return original is GameObject ? (Object)copy : map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, false);
			// Unity appends (Clone) again when the source's name already has it, giving names such
			// as Enemy(Clone)(Clone); here a name that contains (Clone) is kept as it is.
			if (parent == null && src.name.IndexOf("(Clone)") < 0) go.name = src.name + "(Clone)";
			go.m_asset = false;
			go.m_active = src.m_active;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			var st = src.m_transform;
			var t = (Transform)st.CloneRaw();
			t.m_go = go; t.m_parent = null; t.m_children = new List<Transform>();
			t.m_awoken = t.m_started = t.m_enable_called = false;
			go.m_transform = t;
			go.m_components.Add(t);
			map[st] = t;
			if (parent != null)
			{
				roots.Remove(go);
				t.m_parent = parent;
				parent.m_children.Add(t);
			}
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var cc = (Component)c.CloneRaw();
				cc.m_go = go;
				cc.m_awoken = cc.m_started = cc.m_enable_called = false;
				go.m_components.Add(cc);
				map[c] = cc;
				if (cc is Behaviour) behaviours.Add((Behaviour)cc);
			}
			foreach (var child in st.m_children) CloneTree(child.m_go, t, map);
			if (go.activeInHierarchy)
				foreach (var c in go.m_components) if (!(c is Transform)) awake_queue.Add(c);
			return go;
		}

		/// <summary>Points a copied script's references into the copied tree, and copies its
		/// arrays and lists, as Unity's serialisation does.</summary>
		static void Remap(Object o, Dictionary<Object, Object> map)
		{
			for (var t = o.GetType(); t != null && t != typeof(Component); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Every reference field is remapped, private fields without SerializeField
					// included, while Unity's Instantiate carries over only serialized fields.
					if (f.FieldType.IsValueType || f.FieldType == typeof(string)) continue;
					object v = f.GetValue(o);
					if (v == null) continue;
					f.SetValue(o, RemapValue(v, map));
				}
			}
		}

		/// <summary>While Instantiate copies values: the copy of o when o is in the copied tree.</summary>
		internal static Object Remapped(Object o)
		{
			Object m;
			return remap_table != null && remap_table.TryGetValue(o, out m) ? m : o;
		}

		static object RemapValue(object v, Dictionary<Object, Object> map)
		{
			var uo = v as Object;
			if (uo != null) { Object m; return map.TryGetValue(uo, out m) ? m : v; }
			var arr = v as Array;
			if (arr != null)
			{
				var copy = (Array)arr.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					var e = copy.GetValue(i);
					if (e != null && !e.GetType().IsValueType) copy.SetValue(RemapValue(e, map), i);
				}
				return copy;
			}
			var cl = v as ICloneOnInstantiate;
			if (cl != null) return cl.CloneOnInstantiate();
			var type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var e in (IList)v) list.Add(e != null && !e.GetType().IsValueType ? RemapValue(e, map) : e);
				return list;
			}
			return v;
		}

		// ---------------------------------------------------------------- resources and scenes
		internal static GameObject LoadPrefab(string path)
		{
			GameObject go;
			if (prefabs.TryGetValue(path, out go) && go) return go;
			Func<GameObject> build;
			if (!prefab_builders.TryGetValue(path, out build)) return null;
			building_asset++;
			try { go = build(); }
			finally { building_asset--; }
			prefabs[path] = go;
			return go;
		}

		internal static void RequestScene(string name, bool additive)
		{
			pending_scene = name;
			pending_additive = additive;
		}

		static void LoadSceneNow(string name, bool additive)
		{
			if (!additive)
			{
				foreach (var c in coroutines.ToArray())
					if (!c.owner || !c.owner.m_go.transform.root.m_go.m_dontDestroy) c.Stop();
				foreach (var go in roots.ToArray())
					if (!go.m_dontDestroy) DestroyNow(go);
				ActiveScene = name;
			}
			Action build;
			if (!scene_builders.TryGetValue(name, out build))
				throw new InvalidOperationException("Scene '" + name + "' has no builder in the Player");
			awake_queue = new List<Component>();
			try { build(); }
			catch { awake_queue = null; throw; }
			var queue = awake_queue;
			awake_queue = null;
			foreach (var c in queue) Wake(c);
		}

		// ---------------------------------------------------------------- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		internal static Coroutine StartNested(Coroutine parent, IEnumerator routine)
		{
			var co = new Coroutine(parent.owner, routine);
			co.parent = parent;
			coroutines.Add(co);
			co.Step();
			return co;
		}

		internal static void Finished(Coroutine co) { coroutines.Remove(co); }

		internal static void StopCoroutine(Coroutine co) { if (co != null) co.Stop(); }
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (var c in coroutines.ToArray()) if (c.owner == owner && c.routine == routine) c.Stop();
		}
		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (var c in coroutines.ToArray()) if (ReferenceEquals(c.owner, owner)) c.Stop();
		}

		static void ResumeCoroutines(bool end_of_frame)
		{
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.Ready(end_of_frame)) c.Step();
		}
	}

	/// <summary>A value that a copy made by Instantiate must not share with its original.</summary>
	public interface ICloneOnInstantiate
	{
		object CloneOnInstantiate();
	}
}
