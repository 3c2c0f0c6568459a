// Stand-in for uGUI's Button, Toggle and Slider: a click or submit invokes onClick or flips isOn; a
// slider keeps its value clamped to its range and steps it on Left/Right. Setting a value that
// changes it invokes onValueChanged; the ...WithoutNotify setters do not.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_on;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public bool isOn { get { return m_on; } set { Set(value, true); } }
		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		void Set(bool value, bool notify)
		{
			if (m_on == value) return;
			m_on = value;
			if (notify) onValueChanged.Invoke(value);
		}
		void Flip() { if (IsActive() && IsInteractable()) isOn = !isOn; }
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Flip(); }
		public virtual void OnSubmit(BaseEventData eventData) { Flip(); }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float m_value, m_min, m_max = 1;
		bool m_whole;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		public float minValue { get { return m_min; } set { m_min = value; Set(m_value, true); } }
		public float maxValue { get { return m_max; } set { m_max = value; Set(m_value, true); } }
		public bool wholeNumbers { get { return m_whole; } set { m_whole = value; Set(m_value, true); } }
		public float value { get { return m_value; } set { Set(value, true); } }
		public void SetValueWithoutNotify(float input) { Set(input, false); }

		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, m_min, m_max);
			if (m_whole) v = (float)System.Math.Round(v);
			if (v == m_value) return;
			m_value = v;
			if (notify) onValueChanged.Invoke(v);
		}

		/// <summary>Left/Right step the value by 1 (whole numbers) or a tenth of the range, unless an
		/// explicit navigation target lies that way.</summary>
		public override void OnMove(AxisEventData eventData)
		{
			var dir = eventData.moveDir;
			var nav = navigation;
			bool across = dir == MoveDirection.Left || dir == MoveDirection.Right;
			if (!across || !IsActive() || !IsInteractable()
				|| (nav.mode == Navigation.Mode.Explicit && (dir == MoveDirection.Left ? nav.selectOnLeft : nav.selectOnRight) != null))
			{
				base.OnMove(eventData);
				return;
			}
			float step = m_whole ? 1 : (m_max - m_min) * 0.1f;
			value = m_value + (dir == MoveDirection.Right ? step : -step);
		}
	}
}
