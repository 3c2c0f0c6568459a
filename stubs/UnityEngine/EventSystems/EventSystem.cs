// Stand-in for uGUI's EventSystem: keeps the selected object, sends select/deselect and the other
// events to the handlers on an object (its active and enabled components; a Selectable that is not
// interactable gets no pointer, submit, cancel or move event) and runs its input module each frame.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static List<EventSystem> s_systems = new List<EventSystem>();
		GameObject m_selected;
		internal List<GameObject> m_hovered = new List<GameObject>();

		public static EventSystem current { get { return s_systems.Count > 0 ? s_systems[0] : null; } }
		public GameObject currentSelectedGameObject { get { return m_selected; } }
		public bool alreadySelecting { get; private set; }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (alreadySelecting) { Debug.LogError("SetSelectedGameObject while already selecting"); return; }
			if (selected == m_selected) return;
			alreadySelecting = true;
			try
			{
				Send<IDeselectHandler>(m_selected, h => h.OnDeselect(pointer));
				m_selected = selected;
				Send<ISelectHandler>(selected, h => h.OnSelect(pointer));
			}
			finally { alreadySelecting = false; }
		}

		protected override void OnEnable() { s_systems.Add(this); }
		protected override void OnDisable() { s_systems.Remove(this); }

		void Update()
		{
			if (current != this) return;
			foreach (var m in GetComponents<BaseInputModule>())
				if (m.isActiveAndEnabled) { m.Process(); break; }
		}

		/// <summary>Calls T on each active and enabled component of go that implements it; false
		/// when there is none.</summary>
		internal static bool Send<T>(GameObject go, Action<T> call) where T : class
		{
			if (!go) return false;
			bool gated = typeof(T) != typeof(ISelectHandler) && typeof(T) != typeof(IDeselectHandler);
			bool found = false;
			foreach (var h in go.GetComponents<T>())
			{
				var b = h as Behaviour;
				if (b != null && !b.isActiveAndEnabled) continue;
				found = true;
				var s = h as Selectable;
				if (call == null || (gated && s != null && !s.IsInteractable())) continue;
				try { call(h); }
				catch (Exception e) { Engine.Report(e); }
			}
			return found;
		}

		/// <summary>Sends T to go or, failing a handler there, its nearest parent that has one.</summary>
		internal static GameObject Bubble<T>(GameObject go, Action<T> call) where T : class
		{
			for (var t = go ? go.transform : null; t != null; t = t.parent)
				if (Send(t.gameObject, call)) return t.gameObject;
			return null;
		}

		/// <summary>The Player's entry, not Unity's API: a left click on go as the input module sends
		/// it (pointer enter, down, up, click; a press outside the selected object deselects it).
		/// False when go cannot be hit: inactive, under a CanvasGroup that blocks raycasts, or with
		/// graphics none of which is a raycast target.</summary>
		public static bool Click(GameObject go)
		{
			var es = current;
			if (es == null || !go || !go.activeInHierarchy || !Hit(go)) return false;
			var data = new PointerEventData(es) { button = PointerEventData.InputButton.Left };
			var now = new List<GameObject>();
			for (var t = go.transform; t != null; t = t.parent) now.Add(t.gameObject);
			foreach (var g in es.m_hovered) if (!now.Contains(g)) Send<IPointerExitHandler>(g, h => h.OnPointerExit(data));
			foreach (var g in now) if (!es.m_hovered.Contains(g)) Send<IPointerEnterHandler>(g, h => h.OnPointerEnter(data));
			es.m_hovered = now;
			data.pointerEnter = go;
			if (Bubble<ISelectHandler>(go, null) != es.m_selected) es.SetSelectedGameObject(null, data);
			var press = Bubble<IPointerDownHandler>(go, h => h.OnPointerDown(data)) ?? Bubble<IPointerClickHandler>(go, null);
			data.pointerPress = press;
			Send<IPointerUpHandler>(press, h => h.OnPointerUp(data));
			if (press != null && press == Bubble<IPointerClickHandler>(go, null))
				Send<IPointerClickHandler>(press, h => h.OnPointerClick(data));
			return true;
		}

		static bool Hit(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.blocksRaycasts) return false;
			var graphics = go.GetComponentsInChildren<Graphic>();
			foreach (var g in graphics) if (g.enabled && g.raycastTarget) return true;
			return graphics.Length == 0;
		}
	}
}
