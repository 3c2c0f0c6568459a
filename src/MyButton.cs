using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MyApplication.Label;

/// <summary>
/// A menu button. A click or Submit plays the click sound, calls the callback set by code and
/// reports OnClick to the group; becoming selected plays the select sound and reports
/// OnButtonSelected. An unselectable button is skipped by navigation and ignores clicks.
/// </summary>
public class MyButton : Button, SelectableInterface
{
    private ButtonGroup parent_;
    private Action on_click_;
    private bool first_select_ = false;
    private bool select_se_ = true;
    private bool click_se_ = true;
    private bool unselectable_ = false;
    private bool highlighted_ = false;

    public GameObject GetObject() { return gameObject; }
    public MyButton GetButtonObject() { return this; }
    public void SetParentButtonGroup(ButtonGroup group) { parent_ = group; }
    public void SetOnClickCallback(Action callback) { on_click_ = callback; }
    public bool GetFirstSelectFlag() { return first_select_; }
    public void SetFirstSelectFlag() { first_select_ = true; }
    public void SetSelectSEEnabled(bool enabled) { select_se_ = enabled; }
    public void SetClickSEEnabled(bool enabled) { click_se_ = enabled; }
    public void SetNormalstate() { highlighted_ = false; }
    public void SetHighlighted() { highlighted_ = true; }

    /// <summary>A button has no value.</summary>
    public float GetValue() { return 0.0f; }

    public void SetUnselectableFlag(bool unselectable)
    {
        unselectable_ = unselectable;
        SetAutoControl();
    }

    public void SetAutoControl()
    {
        Navigation nav = navigation;
        if (nav.mode == Navigation.Mode.Explicit)
        {
            return;
        }
        // Navigation.Mode.None also keeps a pointer press from selecting the button.
        nav.mode = unselectable_ ? Navigation.Mode.None : Navigation.Mode.Automatic;
        navigation = nav;
    }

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
        if (eventData.button == PointerEventData.InputButton.Left && CanClick())
        {
            base.OnPointerClick(eventData);
            Clicked();
        }
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        if (CanClick())
        {
            base.OnSubmit(eventData);
            Clicked();
        }
    }

    private bool CanClick() { return !unselectable_ && IsActive() && IsInteractable(); }

    private void Clicked()
    {
        if (click_se_ && MyApplication.SoundManager.Instance)
        {
            MyApplication.SoundManager.Instance.PlaySE(SE.CLICK);
        }
        if (on_click_ != null)
        {
            on_click_();
        }
        if (parent_)
        {
            parent_.OnClick(this);
        }
    }
}
