// Stand-in for uGUI's Selectable, Navigation and SpriteState: interactable (with the CanvasGroups
// above), the target graphic tinted by state, and moving the selection to the explicit target or
// else, as Unity's automatic navigation does, to the nearest selectable on screen that way.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct Navigation
	{
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
	}

	public struct SpriteState { }

	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }
		// The default tints of a colour transition, by state.
		static readonly Color[] s_tints = { Color.white, new Color(0.96f, 0.96f, 0.96f), new Color(0.78f, 0.78f, 0.78f), new Color(0.78f, 0.78f, 0.78f, 0.5f) };

		bool m_interactable = true, m_inside, m_pressed, m_selected;
		Graphic m_target;
		// Navigation is kept field by field so that Instantiate points the targets into the copy.
		Navigation.Mode m_mode = Navigation.Mode.Automatic;
		Selectable m_on_up, m_on_down, m_on_left, m_on_right;

		public Graphic targetGraphic { get { return m_target; } set { m_target = value; } }
		public Image image { get { return m_target as Image; } set { m_target = value; } }
		public Navigation navigation
		{
			get { return new Navigation { mode = m_mode, selectOnUp = m_on_up, selectOnDown = m_on_down, selectOnLeft = m_on_left, selectOnRight = m_on_right }; }
			set { m_mode = value.mode; m_on_up = value.selectOnUp; m_on_down = value.selectOnDown; m_on_left = value.selectOnLeft; m_on_right = value.selectOnRight; }
		}
		public bool interactable
		{
			get { return m_interactable; }
			set
			{
				if (m_interactable == value) return;
				m_interactable = value;
				var es = EventSystem.current;
				if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
				Transition();
			}
		}

		/// <summary>False also when a CanvasGroup on this object or above is not interactable.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_interactable) return false;
			for (var t = transform; t != null; t = t.parent)
				foreach (var g in t.GetComponents<CanvasGroup>())
					if (g.enabled && !g.interactable) return false;
			return true;
		}
		protected bool IsPressed() { return IsActive() && m_inside && m_pressed; }
		/// <summary>Selected or under the pointer, and not pressed.</summary>
		protected bool IsHighlighted() { return IsActive() && !IsPressed() && (m_selected || m_inside); }
		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable()) return SelectionState.Disabled;
				if (IsPressed()) return SelectionState.Pressed;
				return IsHighlighted() ? SelectionState.Highlighted : SelectionState.Normal;
			}
		}
		protected virtual void DoStateTransition(SelectionState state, bool instant)
		{
			if (m_target != null) m_target.CrossFadeColor(s_tints[(int)state], instant ? 0f : 0.1f, true, true);
		}
		void Transition() { if (IsActive()) DoStateTransition(currentSelectionState, false); }

		protected override void Awake() { if (m_target == null) m_target = GetComponent<Graphic>(); }
		protected override void OnEnable()
		{
			var es = EventSystem.current;
			m_selected = es != null && es.currentSelectedGameObject == gameObject;
			DoStateTransition(currentSelectionState, true);
		}
		protected override void OnDisable()
		{
			m_inside = m_pressed = m_selected = false;
			DoStateTransition(SelectionState.Normal, true);
		}

		public virtual void Select()
		{
			var es = EventSystem.current;
			if (es != null && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
		}
		public virtual void OnSelect(BaseEventData eventData) { m_selected = true; Transition(); }
		public virtual void OnDeselect(BaseEventData eventData) { m_selected = false; Transition(); }
		public virtual void OnPointerEnter(PointerEventData eventData) { m_inside = true; Transition(); }
		public virtual void OnPointerExit(PointerEventData eventData) { m_inside = false; Transition(); }
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			var es = EventSystem.current;
			if (IsInteractable() && m_mode != Navigation.Mode.None && es != null) es.SetSelectedGameObject(gameObject, eventData);
			m_pressed = true;
			Transition();
		}
		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_pressed = false;
			Transition();
		}
		public virtual void OnMove(AxisEventData eventData)
		{
			var next = Next(eventData.moveDir);
			if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
		}

		Selectable Next(MoveDirection dir)
		{
			if (m_mode == Navigation.Mode.Explicit)
				return dir == MoveDirection.Up ? m_on_up : dir == MoveDirection.Down ? m_on_down
					: dir == MoveDirection.Left ? m_on_left : dir == MoveDirection.Right ? m_on_right : null;
			float dx = dir == MoveDirection.Right ? 1 : dir == MoveDirection.Left ? -1 : 0;
			float dy = dir == MoveDirection.Up ? 1 : dir == MoveDirection.Down ? -1 : 0;
			// Automatic is Horizontal | Vertical, as in Unity.
			if ((dx == 0 && dy == 0) || ((int)m_mode & (dx != 0 ? 1 : 2)) == 0) return null;
			// From the edge of this one's rect towards each candidate's centre, as Unity's FindSelectable:
			// the best is the one with the largest distance along the move over the squared distance.
			Rect r = ((RectTransform)transform).rect;
			Vector2 from = Center(this) + new Vector2(r.width * dx, r.height * dy) * 0.5f;
			Selectable best = null;
			float max = 0;
			foreach (var go in Engine.Hierarchy())
				foreach (var s in go.GetComponents<Selectable>())
				{
					if (s == this || !s.IsActive() || !s.IsInteractable() || s.m_mode == Navigation.Mode.None) continue;
					Vector2 v = Center(s) - from;
					float dot = v.x * dx + v.y * dy;
					float score = dot / v.sqrMagnitude;
					if (dot > 0 && score > max) { max = score; best = s; }
				}
			return best;
		}

		static Vector2 Center(Selectable s) { return (Vector2)s.transform.position + ((RectTransform)s.transform).rect.center; }
	}
}
