/*
 * Finds a material in the inspector-filled list by exact, case-sensitive name, returning the first
 * match, or null when none matches.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MyApplication
{
	public class MaterialManager : SingletonMonoBehaviour<MaterialManager>
	{
		//------------------------------------------------------------
		// マテリアルリスト
		// シェーダー汎用化テスト用
		public	List<Material>			material_list			= new List<Material>();
		
		public Material GetMaterial( string name )
		{
			foreach( var material in material_list ) {
				if( material.name == name ) {
					return material;
				}
			}
			return null;
		}
	}
}
