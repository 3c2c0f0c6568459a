// Stand-in for uGUI's UIBehaviour, Graphic and MaskableGraphic: a colour, a material and a
// cross-fade tint that is applied at once. Nothing is drawn.
namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

namespace UnityEngine.UI
{
	public partial class Graphic : EventSystems.UIBehaviour
	{
		Color m_cross_fade = Color.white;

		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		/// <summary>The tint a cross-fade has reached; the stand-in reaches it at once.</summary>
		public Color crossFadeColor { get { return m_cross_fade; } }

		public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
		{
			m_cross_fade = new Color(targetColor.r, targetColor.g, targetColor.b, useAlpha ? targetColor.a : m_cross_fade.a);
		}
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			m_cross_fade.a = alpha;
		}
		public virtual void SetAllDirty() { }
	}

	public partial class MaskableGraphic : Graphic { }
}
