using UnityEngine;

/// <summary>
/// Base of the manager scripts: Instance gives the live instance of T, registered by Awake or
/// found in the loaded scenes when it has not woken yet, and null when there is none.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
                instance = (T)FindObjectOfType(typeof(T));
            return instance;
        }
    }

    protected virtual void Awake()
    {
        instance = this as T;
    }
}
