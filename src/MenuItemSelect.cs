using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A menu item that shows one of its text labels in its "Text" and "Text2" children. Left/Right
/// while it is selected cycle the labels, and a click or Submit moves to the next one; each such
/// change calls the changed callback with the new index and reports OnValueChanged to the group.
/// SetLabelIndex from code does not report.
/// </summary>
public class MenuItemSelect : Selectable, SelectableInterface, IPointerClickHandler, ISubmitHandler
{
    private ButtonGroup parent_;
    private Action<int> on_changed_;
    private List<string> labels_ = new List<string>();
    private int label_index_ = 0;
    private bool select_se_ = true;
    private bool highlighted_ = false;

    public GameObject GetObject() { return gameObject; }
    public MyButton GetButtonObject() { return null; }
    public void SetParentButtonGroup(ButtonGroup group) { parent_ = group; }
    public void SetOnChangedCallback(Action<int> callback) { on_changed_ = callback; }
    /// <summary>A select is never flagged for first selection.</summary>
    public bool GetFirstSelectFlag() { return false; }
    public void SetSelectSEEnabled(bool enabled) { select_se_ = enabled; }
    public void SetNormalstate() { highlighted_ = false; }
    public void SetHighlighted() { highlighted_ = true; }
    public float GetValue() { return label_index_; }
    public void AddLabel(string label) { labels_.Add(label); }

    /// <summary>Removes the labels but keeps the index, so labels added again show the same choice.</summary>
    public void ClearLabel() { labels_.Clear(); }

    public void SetLabelIndex(int index)
    {
        label_index_ = index;
        SetLabelText();
    }

    /// <summary>Writes the current label (empty when there is none) into the "Text" and "Text2" children.</summary>
    public void SetLabelText()
    {
        string label = 0 <= label_index_ && label_index_ < labels_.Count ? labels_[label_index_] : string.Empty;
        foreach (string child_name in new string[] { "Text", "Text2" })
        {
            Transform child = transform.Find(child_name);
            if (child && child.GetComponent<TextMeshProUGUI>())
            {
                child.GetComponent<TextMeshProUGUI>().text = label;
            }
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
        if (eventData.moveDir == MoveDirection.Left)
        {
            Step(-1);
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            Step(1);
        }
        else
        {
            base.OnMove(eventData);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            Step(1);
        }
    }

    public void OnSubmit(BaseEventData eventData) { Step(1); }

    /// <summary>Moves to the next or previous label, wrapping at both ends.</summary>
    private void Step(int add)
    {
        if (!IsActive() || !IsInteractable() || labels_.Count < 2)
        {
            return;
        }
        label_index_ = ((label_index_ + add) % labels_.Count + labels_.Count) % labels_.Count;
        SetLabelText();
        if (on_changed_ != null)
        {
            on_changed_(label_index_);
        }
        if (parent_)
        {
            parent_.OnValueChanged(this);
        }
    }
}
