using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups through a whole hierarchy and single-axis position changes.
/// </summary>
public static class TransformExtensions
{
    /// <summary>
    /// The first descendant with this name at any depth, inactive ones included; null when none.
    /// </summary>
    public static GameObject FindChildObjectRecursive(this GameObject root, string name)
    {
        foreach (Transform child in root.transform)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }
            GameObject found = FindChildObjectRecursive(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Every T on the root and its descendants, inactive ones included.
    /// </summary>
    public static List<T> FindComponentsRecursive<T>(this GameObject root)
    {
        return new List<T>(root.GetComponentsInChildren<T>(true));
    }

    public static void SetLocalPositionX(this Transform transform, float x)
    {
        Vector3 pos = transform.localPosition;
        pos.x = x;
        transform.localPosition = pos;
    }

    public static void SetLocalPositionY(this Transform transform, float y)
    {
        Vector3 pos = transform.localPosition;
        pos.y = y;
        transform.localPosition = pos;
    }

    public static void AddLocalEulerAngleZ(this Transform transform, float z)
    {
        Vector3 angles = transform.localEulerAngles;
        angles.z += z;
        transform.localEulerAngles = angles;
    }
}
