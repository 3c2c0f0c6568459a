// Stand-in for UnityEngine.CanvasGroup: alpha, interactable and blocksRaycasts kept as values; the
// Selectables and the EventSystem's click below it follow the last two.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}
