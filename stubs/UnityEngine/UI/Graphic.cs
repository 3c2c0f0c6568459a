// Stand-in for uGUI's UIBehaviour, the graphics (Graphic, MaskableGraphic, Image, RawImage, Text)
// and CanvasScaler: they keep their values, and a cross-fade tint is reached at once. Nothing is
// drawn.
namespace UnityEngine.EventSystems
{
	public partial class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

namespace UnityEngine.UI
{
	public partial class Graphic : EventSystems.UIBehaviour
	{
		static Material s_default;
		Color m_cross_fade = Color.white;
		Material m_material;

		public virtual Color color { get; set; } = Color.white;
		/// <summary>The material set, or the shared default UI material when none is.</summary>
		public virtual Material material
		{
			get
			{
				if (m_material != null) return m_material;
				if (s_default == null) s_default = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
				return s_default;
			}
			set { m_material = value; }
		}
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

	public class Image : MaskableGraphic
	{
		Sprite m_override;
		public Sprite sprite { get; set; }
		/// <summary>The sprite shown: the override when one is set, else sprite.</summary>
		public Sprite overrideSprite { get { return m_override != null ? m_override : sprite; } set { m_override = value; } }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
	}

	public class CanvasScaler : EventSystems.UIBehaviour
	{
		public float scaleFactor { get; set; } = 1;
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
	}
}
