/*
 * Defines a record of two motor strengths and a remaining time, and a component that registers
 * itself as the static instance on Awake and holds a list of those records.
 */
using UnityEngine;
using MyApplication;

using System.Collections.Generic;

public class VibrateEvent
{
    public int largeMotorStrength;
    public int smallMotorStrength;
    public float remainingTime;
}

public class SonyNPManager : MonoBehaviour
{

    private static SonyNPManager instance;
    public List<VibrateEvent> vibrateEvents = new List<VibrateEvent>();

    void Awake()
    {
        instance = this;
    }

    private static bool initialized = false;

    public static void Initialize()
    {

    }
}
