using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A list of rows, the child objects of this item in order, in one column (x is always 0), with a
/// cursor row. While the list is selected, Up/Down move the cursor; a move past the first or last
/// row, and Left/Right, call the scroll callback with the direction instead. Submit, or a click on
/// a row, calls the decide callback with the cursor position and reports OnClick to the group.
/// </summary>
public class MenuItemList : Selectable, SelectableInterface, IPointerClickHandler, ISubmitHandler
{
    private ButtonGroup parent_;
    private Action<int, int> on_decide_;
    private Action<MoveDirection> on_scroll_;
    private int select_x_ = 0;
    private int select_y_ = 0;
    private bool no_pos_reset_ = false;
    private bool select_se_ = true;
    private bool highlighted_ = false;

    public GameObject GetObject() { return gameObject; }
    public MyButton GetButtonObject() { return null; }
    public void SetParentButtonGroup(ButtonGroup group) { parent_ = group; }
    public void SetOnDecideCallback(Action<int, int> callback) { on_decide_ = callback; }
    public void SetScrollCallback(Action<MoveDirection> callback) { on_scroll_ = callback; }
    /// <summary>A list is never flagged for first selection.</summary>
    public bool GetFirstSelectFlag() { return false; }
    public void SetSelectSEEnabled(bool enabled) { select_se_ = enabled; }
    public void SetNormalstate() { highlighted_ = false; }
    public void SetHighlighted() { highlighted_ = true; }
    /// <summary>The cursor row.</summary>
    public float GetValue() { return select_y_; }
    public int GetSelectY() { return select_y_; }

    /// <summary>Keeps the cursor where it is when the list becomes selected, instead of moving it to the first row.</summary>
    public void SetNoPosReset() { no_pos_reset_ = true; }

    public void SelectItem(int x, int y)
    {
        select_x_ = x;
        select_y_ = y;
    }

    /// <summary>The row object at (x, y), or null past the end.</summary>
    public GameObject GetItemObject(int x, int y)
    {
        return x == 0 && 0 <= y && y < transform.childCount ? transform.GetChild(y).gameObject : null;
    }

    public void SetAutoControl() { MenuItemCommon.SetAutoControl(this); }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        highlighted_ = true;
        if (!no_pos_reset_)
        {
            SelectItem(0, 0);
        }
        MenuItemCommon.ReportSelected(this, parent_, select_se_);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        highlighted_ = false;
    }

    public override void OnMove(AxisEventData eventData)
    {
        MoveDirection dir = eventData.moveDir;
        if (dir == MoveDirection.Up && select_y_ > 0)
        {
            --select_y_;
            PlaySelectSE();
        }
        else if (dir == MoveDirection.Down && select_y_ < transform.childCount - 1)
        {
            ++select_y_;
            PlaySelectSE();
        }
        else if (dir != MoveDirection.None && on_scroll_ != null)
        {
            on_scroll_(dir);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        for (int y = 0; y < transform.childCount; ++y)
        {
            if (eventData.pointerEnter && eventData.pointerEnter.transform.IsChildOf(transform.GetChild(y)))
            {
                SelectItem(0, y);
            }
        }
        Decide();
    }

    public void OnSubmit(BaseEventData eventData) { Decide(); }

    private void Decide()
    {
        if (!IsActive() || !IsInteractable())
        {
            return;
        }
        if (on_decide_ != null)
        {
            on_decide_(select_x_, select_y_);
        }
        if (parent_)
        {
            parent_.OnClick(this);
        }
    }

    private void PlaySelectSE() { MenuItemCommon.PlaySelectSE(select_se_); }
}
