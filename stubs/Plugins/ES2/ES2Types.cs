// Stand-in for the Easy Save 2 plug-in's built-in type handlers and the generated engine-type
// handlers that ES2Init registers. Only byte is encoded (the game's save entries are byte lists);
// the others are registered but never used for this game's data.
using System;
using ES2Internal;
using UnityEngine;

public class ES2_byte : ES2Type
{
	public ES2_byte() : base(typeof(byte)) { }
	public override void Write(object data, ES2Writer writer) { writer.Write((byte)data); }
	public override object Read(ES2Reader reader) { return reader.ReadByte(); }
}

public class ES2_Texture2D : ES2RegisteredOnly { public ES2_Texture2D() : base(typeof(Texture2D)) { } }
public class ES2_BoneWeight : ES2RegisteredOnly { public ES2_BoneWeight() : base(typeof(BoneWeight)) { } }
public class ES2_Bounds : ES2RegisteredOnly { public ES2_Bounds() : base(typeof(Bounds)) { } }
public class ES2_Color : ES2RegisteredOnly { public ES2_Color() : base(typeof(Color)) { } }
public class ES2_Color32 : ES2RegisteredOnly { public ES2_Color32() : base(typeof(Color32)) { } }
public class ES2_DateTime : ES2RegisteredOnly { public ES2_DateTime() : base(typeof(DateTime)) { } }
public class ES2_Enum : ES2RegisteredOnly { public ES2_Enum() : base(typeof(Enum)) { } }
public class ES2_ES2AutoSaveManager : ES2RegisteredOnly { public ES2_ES2AutoSaveManager() : base(typeof(ES2AutoSaveManager)) { } }
public class ES2_Gradient : ES2RegisteredOnly { public ES2_Gradient() : base(typeof(Gradient)) { } }
public class ES2_GradientAlphaKey : ES2RegisteredOnly { public ES2_GradientAlphaKey() : base(typeof(GradientAlphaKey)) { } }
public class ES2_GradientColorKey : ES2RegisteredOnly { public ES2_GradientColorKey() : base(typeof(GradientColorKey)) { } }
public class ES2_Material : ES2RegisteredOnly { public ES2_Material() : base(typeof(Material)) { } }
public class ES2_Matrix4x4 : ES2RegisteredOnly { public ES2_Matrix4x4() : base(typeof(Matrix4x4)) { } }
public class ES2_Mesh : ES2RegisteredOnly { public ES2_Mesh() : base(typeof(Mesh)) { } }
public class ES2_Quaternion : ES2RegisteredOnly { public ES2_Quaternion() : base(typeof(Quaternion)) { } }
public class ES2_Rect : ES2RegisteredOnly { public ES2_Rect() : base(typeof(Rect)) { } }
public class ES2_Sprite : ES2RegisteredOnly { public ES2_Sprite() : base(typeof(Sprite)) { } }
public class ES2_Texture : ES2RegisteredOnly { public ES2_Texture() : base(typeof(Texture)) { } }
public class ES2_Vector2 : ES2RegisteredOnly { public ES2_Vector2() : base(typeof(Vector2)) { } }
public class ES2_Vector3 : ES2RegisteredOnly { public ES2_Vector3() : base(typeof(Vector3)) { } }
public class ES2_Vector4 : ES2RegisteredOnly { public ES2_Vector4() : base(typeof(Vector4)) { } }
public class ES2_BoxCollider : ES2RegisteredOnly { public ES2_BoxCollider() : base(typeof(BoxCollider)) { } }
public class ES2_CapsuleCollider : ES2RegisteredOnly { public ES2_CapsuleCollider() : base(typeof(CapsuleCollider)) { } }
public class ES2_MeshCollider : ES2RegisteredOnly { public ES2_MeshCollider() : base(typeof(MeshCollider)) { } }
public class ES2_PolygonCollider2D : ES2RegisteredOnly { public ES2_PolygonCollider2D() : base(typeof(PolygonCollider2D)) { } }
public class ES2_SkinnedMeshRenderer : ES2RegisteredOnly { public ES2_SkinnedMeshRenderer() : base(typeof(SkinnedMeshRenderer)) { } }
public class ES2_SphereCollider : ES2RegisteredOnly { public ES2_SphereCollider() : base(typeof(SphereCollider)) { } }
public class ES2_Transform : ES2RegisteredOnly { public ES2_Transform() : base(typeof(Transform)) { } }
public class ES2_bool : ES2RegisteredOnly { public ES2_bool() : base(typeof(bool)) { } }
public class ES2_char : ES2RegisteredOnly { public ES2_char() : base(typeof(char)) { } }
public class ES2_decimal : ES2RegisteredOnly { public ES2_decimal() : base(typeof(decimal)) { } }
public class ES2_double : ES2RegisteredOnly { public ES2_double() : base(typeof(double)) { } }
public class ES2_float : ES2RegisteredOnly { public ES2_float() : base(typeof(float)) { } }
public class ES2_int : ES2RegisteredOnly { public ES2_int() : base(typeof(int)) { } }
public class ES2_long : ES2RegisteredOnly { public ES2_long() : base(typeof(long)) { } }
public class ES2_object : ES2RegisteredOnly { public ES2_object() : base(typeof(object)) { } }
public class ES2_sbyte : ES2RegisteredOnly { public ES2_sbyte() : base(typeof(sbyte)) { } }
public class ES2_short : ES2RegisteredOnly { public ES2_short() : base(typeof(short)) { } }
public class ES2_string : ES2RegisteredOnly { public ES2_string() : base(typeof(string)) { } }
public class ES2_uint : ES2RegisteredOnly { public ES2_uint() : base(typeof(uint)) { } }
public class ES2_ulong : ES2RegisteredOnly { public ES2_ulong() : base(typeof(ulong)) { } }
public class ES2_ushort : ES2RegisteredOnly { public ES2_ushort() : base(typeof(ushort)) { } }
public class ES2_AudioClip : ES2RegisteredOnly { public ES2_AudioClip() : base(typeof(AudioClip)) { } }
public class ES2_GameObject : ES2RegisteredOnly { public ES2_GameObject() : base(typeof(GameObject)) { } }
public class ES2UserType_UnityEngineCanvasRenderer : ES2RegisteredOnly { public ES2UserType_UnityEngineCanvasRenderer() : base(typeof(CanvasRenderer)) { } }
public class ES2UserType_UnityEngineLineRenderer : ES2RegisteredOnly { public ES2UserType_UnityEngineLineRenderer() : base(typeof(LineRenderer)) { } }
public class ES2UserType_UnityEngineRectTransform : ES2RegisteredOnly { public ES2UserType_UnityEngineRectTransform() : base(typeof(RectTransform)) { } }
public class ES2UserType_UnityEngineUIText : ES2RegisteredOnly { public ES2UserType_UnityEngineUIText() : base(typeof(UnityEngine.UI.Text)) { } }

namespace ES2Internal
{
	/// <summary>
	/// Every handler built on this class throws on both Write and Read, so only byte values can be
	/// written or read here; Easy Save's own handlers encode types such as int, string and Vector3.
	/// </summary>
	public abstract class ES2RegisteredOnly : ES2Type
	{
		protected ES2RegisteredOnly(Type type) : base(type) { }
		public override void Write(object data, ES2Writer writer) { throw new NotSupportedException("ES2: writing " + type + " is not supported"); }
		public override object Read(ES2Reader reader) { throw new NotSupportedException("ES2: reading " + type + " is not supported"); }
	}
}
