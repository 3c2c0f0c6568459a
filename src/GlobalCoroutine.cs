/*
 * Runs a coroutine on a new GameObject that survives scene loads, so it keeps running after the
 * caller is gone, and destroys that object once the coroutine ends.
 */
using UnityEngine;
using System.Collections;
/// GlobalCoroutine

// 使い方

// GlobalCoroutine.Go(Coroutine)
// ※第１引数にはコルーチン。他の引数がある場合はコルーチン側で保持してください。

public class GlobalCoroutine : MonoBehaviour {
		public static void Go(IEnumerator coroutine){
				GameObject go = new GameObject();
				go.name = "GlobalCoroutine";
				Object.DontDestroyOnLoad(go);
				GlobalCoroutine globalCoroutine = go.AddComponent<GlobalCoroutine>();
				if(globalCoroutine != null) {
						globalCoroutine.StartCoroutine(globalCoroutine.Do(coroutine));
				}
		}

		private IEnumerator Do(IEnumerator coroutine){
				yield return coroutine;
				Destroy(this.gameObject);
		}

}
