using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A menu toggle. A click or Submit flips it and reports OnValueChanged to the group;
/// SetValueAsBool from code does not report.
/// </summary>
public class MenuItemToggle : Toggle, SelectableInterface
{
    private ButtonGroup parent_;
    private bool select_se_ = true;
    private bool highlighted_ = false;

    /// <summary>True while selected or set Highlighted, until deselected or set Normal.</summary>
    public bool isHighlighted { get { return highlighted_; } }

    public GameObject GetObject() { return gameObject; }
    public MyButton GetButtonObject() { return null; }
    public void SetParentButtonGroup(ButtonGroup group) { parent_ = group; }
    /// <summary>A toggle is never flagged for first selection.</summary>
    public bool GetFirstSelectFlag() { return false; }
    public void SetSelectSEEnabled(bool enabled) { select_se_ = enabled; }
    public void SetNormalstate() { highlighted_ = false; }
    public void SetHighlighted() { highlighted_ = true; }
    public float GetValue() { return isOn ? 1.0f : 0.0f; }
    public void SetValueAsBool(bool on) { SetIsOnWithoutNotify(on); }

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

    public override void OnPointerClick(PointerEventData eventData)
    {
        bool before = isOn;
        base.OnPointerClick(eventData);
        Report(before);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        bool before = isOn;
        base.OnSubmit(eventData);
        Report(before);
    }

    private void Report(bool before)
    {
        if (isOn != before && parent_)
        {
            parent_.OnValueChanged(this);
        }
    }
}
