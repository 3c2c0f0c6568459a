using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A row of tab items, the children "Item0", "Item1", ... of this object, with one selected index.
/// Left/Right while it is selected move the index past deactivated items; a click on an item, or
/// Submit, chooses that item even when it is already the selected one. Each of these calls the
/// changed callback with the index and reports OnValueChanged to the group. SetSelectIndex from
/// code does not report.
/// </summary>
public class MenuItemTab : Selectable, SelectableInterface, IPointerClickHandler, ISubmitHandler
{
    private ButtonGroup parent_;
    private Action<int> on_changed_;
    private List<int> deactive_list_ = new List<int>();
    private int select_index_ = 0;
    private bool first_select_ = false;
    private bool select_se_ = true;
    private bool highlighted_ = false;

    public GameObject GetObject() { return gameObject; }
    public MyButton GetButtonObject() { return null; }
    public void SetParentButtonGroup(ButtonGroup group) { parent_ = group; }
    public void SetOnChangedCallback(Action<int> callback) { on_changed_ = callback; }
    public bool GetFirstSelectFlag() { return first_select_; }
    public void SetFirstSelectFlag() { first_select_ = true; }
    public void SetSelectSEEnabled(bool enabled) { select_se_ = enabled; }
    public void SetNormalstate() { highlighted_ = false; }
    public void SetHighlighted() { highlighted_ = true; }
    public float GetValue() { return select_index_; }
    public void SetSelectIndex(int index) { select_index_ = index; }
    public bool IsDeactiveIndex(int index) { return deactive_list_.Contains(index); }

    /// <summary>The item object at index, or null when there is none.</summary>
    public GameObject GetItem(int index)
    {
        Transform item = transform.Find("Item" + index);
        return item ? item.gameObject : null;
    }

    /// <summary>Makes the item unreachable; with hide it is also switched off.</summary>
    public void SetDeactiveIndex(int index, bool hide = true)
    {
        if (!deactive_list_.Contains(index))
        {
            deactive_list_.Add(index);
        }
        GameObject item = GetItem(index);
        if (hide && item)
        {
            item.SetActive(false);
        }
    }

    public void SetAutoControl() { MenuItemCommon.SetAutoControl(this); }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        highlighted_ = true;
        MenuItemCommon.ReportSelected(this, parent_, select_se_);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        highlighted_ = false;
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (eventData.moveDir != MoveDirection.Left && eventData.moveDir != MoveDirection.Right)
        {
            base.OnMove(eventData);
            return;
        }
        // The index stops at either end of the row.
        int add = eventData.moveDir == MoveDirection.Right ? 1 : -1;
        for (int index = select_index_ + add; GetItem(index); index += add)
        {
            if (!IsDeactiveIndex(index))
            {
                Choose(index);
                break;
            }
        }
    }

    /// <summary>A click on an item chooses it; a click elsewhere on the tab chooses the selected index.</summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        int index = select_index_;
        for (int i = 0; GetItem(i); ++i)
        {
            if (eventData.pointerEnter && eventData.pointerEnter.transform.IsChildOf(GetItem(i).transform))
            {
                index = i;
            }
        }
        if (IsDeactiveIndex(index))
        {
            return;
        }
        if (parent_)
        {
            parent_.OnMouseClick(this);
        }
        Choose(index);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (!IsDeactiveIndex(select_index_))
        {
            Choose(select_index_);
        }
    }

    private void Choose(int index)
    {
        if (!IsActive() || !IsInteractable())
        {
            return;
        }
        select_index_ = index;
        if (on_changed_ != null)
        {
            on_changed_(index);
        }
        if (parent_)
        {
            parent_.OnValueChanged(this);
        }
    }
}
