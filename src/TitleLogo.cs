/*
 * Drives Unity's splash screen from a coroutine Start, drawing it once per frame until it reports
 * finished, and then loads the scene named "SplashScene".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class TitleLogo : MonoBehaviour {
  IEnumerator Start()
  {
    UnityEngine.Rendering.SplashScreen.Begin();
    while(!UnityEngine.Rendering.SplashScreen.isFinished)
    {
      UnityEngine.Rendering.SplashScreen.Draw();
      yield return null;
    }

    SceneManager.LoadScene("SplashScene");
  }
}
