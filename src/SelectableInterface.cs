using UnityEngine;
using UnityEngine.UI;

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

/// <summary>
/// What every kind of menu item does alike.
/// </summary>
public static class MenuItemCommon
{
    /// <summary>Automatic navigation, unless the item's links are explicit.</summary>
    public static void SetAutoControl(Selectable item)
    {
        Navigation nav = item.navigation;
        if (nav.mode != Navigation.Mode.Explicit)
        {
            nav.mode = Navigation.Mode.Automatic;
            item.navigation = nav;
        }
    }

    public static void PlaySelectSE(bool enabled)
    {
        if (enabled && MyApplication.SoundManager.Instance)
        {
            MyApplication.SoundManager.Instance.PlaySE(MyApplication.Label.SE.BUTTON);
        }
    }

    /// <summary>Plays the select sound and reports the selection to the item's group.</summary>
    public static void ReportSelected(SelectableInterface item, ButtonGroup parent, bool select_se)
    {
        PlaySelectSE(select_se);
        if (parent)
        {
            parent.OnButtonSelected(item);
        }
    }
}
