using UnityEngine;

/// <summary>
/// Keeps the alternative sprites of an image (normal and selected looks, per state) for the
/// scripts that switch them.
/// </summary>
public class SpriteHolder : MonoBehaviour
{
    public Sprite[] sprite_list;
}
