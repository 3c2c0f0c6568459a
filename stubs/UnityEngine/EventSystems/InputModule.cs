// Stand-in for uGUI's input modules: StandaloneInputModule turns a fresh press of a direction into a
// move event, and the submit and cancel buttons into events, on the selected object.
namespace UnityEngine.EventSystems
{
	public abstract class BaseInputModule : UIBehaviour
	{
		protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
		public abstract void Process();
	}

	public class StandaloneInputModule : BaseInputModule
	{
		public string horizontalAxis { get; set; } = "Horizontal";
		public string verticalAxis { get; set; } = "Vertical";
		public string submitButton { get; set; } = "Submit";
		public string cancelButton { get; set; } = "Cancel";

		public override void Process()
		{
			var es = eventSystem;
			var dir = FreshMove();
			if (dir != MoveDirection.None)
			{
				var move = new AxisEventData(es) { moveDir = dir };
				EventSystem.Send<IMoveHandler>(es.currentSelectedGameObject, h => h.OnMove(move));
				if (move.used) return;
			}
			var data = new BaseEventData(es);
			if (Input.GetButtonDown(submitButton)) EventSystem.Send<ISubmitHandler>(es.currentSelectedGameObject, h => h.OnSubmit(data));
			if (Input.GetButtonDown(cancelButton)) EventSystem.Send<ICancelHandler>(es.currentSelectedGameObject, h => h.OnCancel(data));
		}

		/// <summary>The direction of the axes on the frame a direction button goes down.</summary>
		MoveDirection FreshMove()
		{
			if (!Input.GetButtonDown("Left") && !Input.GetButtonDown("Right") && !Input.GetButtonDown("Up") && !Input.GetButtonDown("Down"))
				return MoveDirection.None;
			float x = Input.GetAxisRaw(horizontalAxis), y = Input.GetAxisRaw(verticalAxis);
			if (x == 0 && y == 0) return MoveDirection.None;
			if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
			return y > 0 ? MoveDirection.Up : MoveDirection.Down;
		}

		/// <summary>The object under the pointer (the last one the Player clicked).</summary>
		protected GameObject GetCurrentFocusedGameObject()
		{
			var es = eventSystem;
			return es != null && es.m_hovered.Count > 0 ? es.m_hovered[0] : null;
		}
	}
}
