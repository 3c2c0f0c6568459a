using UnityEngine.EventSystems;

/// <summary>
/// A MyButton that also tells whether the pointer is being held down on it.
/// </summary>
public class MyButtonLongPress : MyButton
{
    /// <summary>True from a left press on the button until its release.</summary>
    public bool IsPressing { get; private set; }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            IsPressing = true;
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            IsPressing = false;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        IsPressing = false;
    }
}
