// Stand-in for uGUI's event data, handler interfaces and MoveDirection (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
	public enum MoveDirection { Left, Up, Right, Down, None }

	/// <summary>
	/// These handler interfaces extend nothing here, while Unity's all extend IEventSystemHandler.
	/// </summary>
	public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
	public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler { void OnCancel(BaseEventData eventData); }
	public interface IMoveHandler { void OnMove(AxisEventData eventData); }

	public class BaseEventData
	{
		readonly EventSystem m_system;
		public BaseEventData(EventSystem eventSystem) { m_system = eventSystem; }
		public bool used { get; private set; }
		public void Use() { used = true; }
		public GameObject selectedObject
		{
			get { return m_system.currentSelectedGameObject; }
			set { m_system.SetSelectedGameObject(value, this); }
		}
	}

	/// <summary>
	/// This pointer data carries only a button and the entered and pressed objects; Unity's also
	/// has position, delta, click count and raycast results.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public InputButton button { get; set; }
		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
		public MoveDirection moveDir { get; set; }
	}
}
