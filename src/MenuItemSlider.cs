/*
 * A Unity UI Slider that joins a ButtonGroup through SelectableInterface. Being selected sets a
 * highlighted flag and is reported through MenuItemCommon along with the select-sound setting. A
 * keyboard move is passed on to the group only when it actually changes the value.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A menu slider. Left/Right while it is selected change the value by a step and report
/// OnValueChanged to the group; SetValue from code does not report.
/// </summary>
public class MenuItemSlider : Slider, SelectableInterface
{
    private ButtonGroup parent_;
    private bool first_select_ = false;
    private bool select_se_ = true;
    private bool highlighted_ = false;

    public GameObject GetObject() { return gameObject; }
    public MyButton GetButtonObject() { return null; }
    public void SetParentButtonGroup(ButtonGroup group) { parent_ = group; }
    public bool GetFirstSelectFlag() { return first_select_; }
    public void SetFirstSelectFlag() { first_select_ = true; }
    public void SetSelectSEEnabled(bool enabled) { select_se_ = enabled; }
    public void SetNormalstate() { highlighted_ = false; }
    public void SetHighlighted() { highlighted_ = true; }
    public float GetValue() { return value; }
    /// <summary>
    /// SetValueWithoutNotify skips the slider's own onValueChanged event, and nothing here tells
    /// the group either.
    /// </summary>
    public void SetValue(float new_value) { SetValueWithoutNotify(new_value); }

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
        // The value is compared before and after because base.OnMove can leave it unchanged, for
        // example at either end of the range, and an unchanged value must not be reported.
        float before = value;
        base.OnMove(eventData);
        if (value != before && parent_)
        {
            parent_.OnValueChanged(this);
        }
    }
}
