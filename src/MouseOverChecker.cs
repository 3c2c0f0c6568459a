using UnityEngine;

/// <summary>
/// Tells whether the pointer is near an edge of the screen, where the playback bar (top) and the
/// pause button (right) open.
/// </summary>
public static class MouseOverChecker
{
    const float EDGE_SIZE = 80.0f;

    static bool IsMouseOnScreen()
    {
        Vector3 pos = Input.mousePosition;
        return pos.x >= 0 && pos.y >= 0 && pos.x <= Screen.width && pos.y <= Screen.height;
    }

    public static bool IsMouseNearTop()
    {
        return IsMouseOnScreen() && Input.mousePosition.y >= Screen.height - EDGE_SIZE;
    }

    public static bool IsMouseNearRight()
    {
        return IsMouseOnScreen() && Input.mousePosition.x >= Screen.width - EDGE_SIZE;
    }
}
