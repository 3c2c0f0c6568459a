/*
 * Fills the save system's static table that maps each supported runtime type to the serializer
 * object that handles it, then marks the system initialised. Awake calls Init as soon as the
 * component loads, and ExecuteInEditMode makes that happen in the editor as well. Start then
 * removes the host object. The table lives in a static field, so it stays after the object is
 * gone. Init replaces the whole dictionary on every call, so entries added anywhere before it runs
 * are lost.
 */
using ES2Internal;
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ES2Init : MonoBehaviour
{
	public void Awake()
	{
		Init();
	}

	/// <summary>
	/// Initialise the ES2Type dictionary.
	/// </summary>
	public static void Init()
	{
		// Create a new dictionary of supported Types.
		ES2TypeManager.types = new Dictionary<Type, ES2Type>();

		// Store the Type object as a key with the ES2Type as the value. This way we can easily
		// get the ES2Type* of any Type during load and save processes by using the dictionary.
		ES2TypeManager.types[typeof(Texture2D)] = new ES2_Texture2D();
		// Indexer assignment overwrites rather than throws, so if a Type is registered twice the
		// last serializer wins.
		ES2TypeManager.types[typeof(BoneWeight)] = new ES2_BoneWeight();
		ES2TypeManager.types[typeof(Bounds)] = new ES2_Bounds();
		ES2TypeManager.types[typeof(Color)] = new ES2_Color();
		ES2TypeManager.types[typeof(Color32)] = new ES2_Color32();
		ES2TypeManager.types[typeof(DateTime)] = new ES2_DateTime();
		// The key is System.Enum itself, so a lookup with a concrete enum's Type does not match
		// this key directly.
		ES2TypeManager.types[typeof(Enum)] = new ES2_Enum();
		ES2TypeManager.types[typeof(ES2AutoSaveManager)] = new ES2_ES2AutoSaveManager();
		ES2TypeManager.types[typeof(Gradient)] = new ES2_Gradient();
		ES2TypeManager.types[typeof(GradientAlphaKey)] = new ES2_GradientAlphaKey();
		ES2TypeManager.types[typeof(GradientColorKey)] = new ES2_GradientColorKey();
		ES2TypeManager.types[typeof(Material)] = new ES2_Material();
		ES2TypeManager.types[typeof(Matrix4x4)] = new ES2_Matrix4x4();
		ES2TypeManager.types[typeof(Mesh)] = new ES2_Mesh();
		ES2TypeManager.types[typeof(Quaternion)] = new ES2_Quaternion();
		ES2TypeManager.types[typeof(Rect)] = new ES2_Rect();
		ES2TypeManager.types[typeof(Sprite)] = new ES2_Sprite();
		ES2TypeManager.types[typeof(Texture)] = new ES2_Texture();
		ES2TypeManager.types[typeof(Vector2)] = new ES2_Vector2();
		ES2TypeManager.types[typeof(Vector3)] = new ES2_Vector3();
		ES2TypeManager.types[typeof(Vector4)] = new ES2_Vector4();
		ES2TypeManager.types[typeof(BoxCollider)] = new ES2_BoxCollider();
		ES2TypeManager.types[typeof(CapsuleCollider)] = new ES2_CapsuleCollider();
		ES2TypeManager.types[typeof(MeshCollider)] = new ES2_MeshCollider();
		ES2TypeManager.types[typeof(PolygonCollider2D)] = new ES2_PolygonCollider2D();
		ES2TypeManager.types[typeof(SkinnedMeshRenderer)] = new ES2_SkinnedMeshRenderer();
		ES2TypeManager.types[typeof(SphereCollider)] = new ES2_SphereCollider();
		ES2TypeManager.types[typeof(Transform)] = new ES2_Transform();
		ES2TypeManager.types[typeof(bool)] = new ES2_bool();
		ES2TypeManager.types[typeof(byte)] = new ES2_byte();
		ES2TypeManager.types[typeof(char)] = new ES2_char();
		ES2TypeManager.types[typeof(decimal)] = new ES2_decimal();
		ES2TypeManager.types[typeof(double)] = new ES2_double();
		ES2TypeManager.types[typeof(float)] = new ES2_float();
		ES2TypeManager.types[typeof(int)] = new ES2_int();
		ES2TypeManager.types[typeof(long)] = new ES2_long();
		// Matches only a lookup with exactly System.Object, not its subclasses, because dictionary
		// keys compare Type objects directly.
		ES2TypeManager.types[typeof(object)] = new ES2_object();
		ES2TypeManager.types[typeof(sbyte)] = new ES2_sbyte();
		ES2TypeManager.types[typeof(short)] = new ES2_short();
		ES2TypeManager.types[typeof(string)] = new ES2_string();
		ES2TypeManager.types[typeof(uint)] = new ES2_uint();
		ES2TypeManager.types[typeof(ulong)] = new ES2_ulong();
		ES2TypeManager.types[typeof(ushort)] = new ES2_ushort();
		ES2TypeManager.types[typeof(AudioClip)] = new ES2_AudioClip();
		ES2TypeManager.types[typeof(GameObject)] = new ES2_GameObject();
		// From here on the serializers follow the ES2UserType_ naming rather than ES2_, covering
		// UI and renderer components and the two Vita save-data classes.
		ES2TypeManager.types[typeof(CanvasRenderer)] = new ES2UserType_UnityEngineCanvasRenderer();
		ES2TypeManager.types[typeof(LineRenderer)] = new ES2UserType_UnityEngineLineRenderer();
		ES2TypeManager.types[typeof(RectTransform)] = new ES2UserType_UnityEngineRectTransform();
		// Fully qualified because UnityEngine.UI is not imported in this file.
		ES2TypeManager.types[typeof(UnityEngine.UI.Text)] = new ES2UserType_UnityEngineUIText();
		ES2TypeManager.types[typeof(VitaSaveEntry)] = new ES2UserType_VitaSaveEntry();
		ES2TypeManager.types[typeof(VitaSavePage)] = new ES2UserType_VitaSavePage();

		// Flag that this class is initialised.
		ES2.initialised = true;
	}

	/// <summary>
	/// Start runs after this object's Awake, so Init has already filled the table before the object
	/// is removed.
	/// </summary>
	public void Start()
	{
		// Application.isEditor is true both in edit mode and in play mode inside the editor, so
		// the editor always takes the immediate path. Unity rejects deferred Destroy outside play
		// mode. In builds, Destroy removes the object at the end of the frame.
		if (UnityEngine.Application.isEditor)
		{
			UnityEngine.Object.DestroyImmediate(gameObject);
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
