// Stand-ins for engine types that the game only names (in typeof, fields or parameters): empty
// declarations, partial where another part of the stand-in may add what its callers use.
namespace UnityEngine
{
	public struct BoneWeight { }
	public struct Bounds { }
	public struct Matrix4x4 { }
	public struct GradientAlphaKey { }
	public struct GradientColorKey { }
	public class Gradient { }
	public partial class Mesh : Object { }
	public partial class CanvasRenderer : Component { }
	public class LineRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }
	public class BoxCollider : Component { }
	public class CapsuleCollider : Component { }
	public class MeshCollider : Component { }
	public class SphereCollider : Component { }
	public class PolygonCollider2D : Component { }
}
