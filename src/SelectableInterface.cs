using UnityEngine;

/// <summary>
/// A menu item that a ButtonGroup collects. The item reports clicks, value changes and its
/// selection to the group, and holds its own Normal or Highlighted state.
/// </summary>
public interface SelectableInterface
{
    /// <summary>The item's GameObject, which also carries its Selectable.</summary>
    GameObject GetObject();

    /// <summary>The item itself when it is a MyButton, otherwise null.</summary>
    MyButton GetButtonObject();

    /// <summary>True when the group should select this item first.</summary>
    bool GetFirstSelectFlag();

    void Select();

    /// <summary>Lets pad and keyboard navigation reach the item (unless its links are explicit).</summary>
    void SetAutoControl();

    /// <summary>Turns the sound played when the item becomes selected on or off.</summary>
    void SetSelectSEEnabled(bool enabled);

    void SetNormalstate();

    void SetHighlighted();

    /// <summary>The item's value: slider position, 1 or 0 for a toggle, label or tab index, list row.</summary>
    float GetValue();
}
