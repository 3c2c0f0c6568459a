using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MyApplication
{
    /// <summary>
    /// The choice menu of a scenario, shown by [choice_exec] through the SubMenuBase calls. A choice
    /// written over two lines gets a taller button, with the two-line background when one is set;
    /// the next disp puts every button back. Showing and closing leave none of its buttons selected,
    /// so the keys pick a fresh item in this menu or the next one.
    /// Expects on this object TweenDispControl, uTweenAlpha and CanvasGroup (the fades), and as
    /// children one MyButton per possible choice, "Button0".."Button3" in hierarchy order, each with
    /// an Image and TextMeshProUGUI children "Text" and "Text2".
    /// </summary>
    public class SelectionMenu : SubMenuBase
    {
        /// <summary>
        /// The caller spaces two-line buttons 140 apart instead of 100, so they grow by the difference.
        /// </summary>
        const float TWO_LINE_EXTRA_HEIGHT = 40.0f;

        /// <summary>
        /// The background of a two-line button; with none set, the button keeps its own.
        /// </summary>
        public Sprite two_line_sprite;

        class OneLineState
        {
            public Sprite sprite;
            public Vector2 size;
        }
        Dictionary<int, OneLineState> two_line_buttons_ = new Dictionary<int, OneLineState>();

        public override void disp(int item_num = -1)
        {
            foreach (var pair in two_line_buttons_)
            {
                GameObject button = GetButtonObject(pair.Key);
                button.GetComponent<RectTransform>().sizeDelta = pair.Value.size;
                if (button.GetComponent<Image>()) { button.GetComponent<Image>().sprite = pair.Value.sprite; }
            }
            two_line_buttons_.Clear();
            DeselectOwnButton();
            base.disp(item_num);
        }

        public override void hide()
        {
            base.hide();
            DeselectOwnButton();
        }

        void DeselectOwnButton()
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected && selected.transform.IsChildOf(transform)) { EventSystem.current.SetSelectedGameObject(null); }
        }

        public void SetTextureForTwoLine(int button_index)
        {
            if (two_line_buttons_.ContainsKey(button_index)) { return; }
            GameObject button = GetButtonObject(button_index);
            RectTransform rect_transform = button.GetComponent<RectTransform>();
            Image image = button.GetComponent<Image>();
            two_line_buttons_[button_index] = new OneLineState { sprite = image ? image.sprite : null, size = rect_transform.sizeDelta };
            rect_transform.sizeDelta = new Vector2(rect_transform.sizeDelta.x, rect_transform.sizeDelta.y + TWO_LINE_EXTRA_HEIGHT);
            if (image && two_line_sprite) { image.sprite = two_line_sprite; }
        }
    }
}
