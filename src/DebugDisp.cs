/*
 * Singleton component with lists for positioned, coloured debug messages and a GUI style; every
 * method body is empty, so SetDispPos and Disp have no effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugDisp : SingletonMonoBehaviour<DebugDisp>
{
    List<DispInfo> disp_info = new List<DispInfo>();
    List<DispInfo> disp_info_gui = new List<DispInfo>();

    GUIStyle style = new GUIStyle();

    class DispInfo
    {
        public int x, y;
        public Color color;
        public string message;
    }

    internal void OnGUI()
    {
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void SetDispPos(int x, int y)
    {
    }

    public void Disp(string str)
    {
    }
}
