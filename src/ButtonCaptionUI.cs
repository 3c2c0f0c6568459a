using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class ButtonCaptionUI : MonoBehaviour
{
    public enum ButtonType
    {
        DECIDE,
        CANCEL,
        ARROW,
        ARROW_UD,
        ARROW_LR,
        SQUARE,
        TRIANGLE,
        JOYSTICK_L,
        LYRICS,
        L,
        R,
        INVALID,
    }

    /// <summary>
    /// Captions in the order they were added; entry i pairs with offset_list[i].
    /// </summary>
    List<GameObject> caption_obj_list = new List<GameObject>();
    List<float> offset_list = new List<float>();

    const string button_o = "Button_O";
    const string button_cross = "Button_Cross";
    const string button_arrow = "Button_ArrowKey";
    const string button_arrow_lr = "Button_ArrowKey_LR";
    const string button_arrow_ud = "Button_ArrowKey_UD";
    const string button_joy_l = "Button_JoyStick_L";
    const string button_squ = "Button_Square";
    const string button_tri = "Button_triangl";
    const string button_con = "Ex_ConcertHall_ lyrics";
    const string button_l = "Button_L";
    const string button_r = "Button_R";

    ButtonType button_type_ = ButtonType.INVALID;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Destroys captions immediately rather than at the end of the frame, then empties both lists
    /// together so their indices stay paired.
    /// </summary>
    public void Clear()
    {
        foreach(GameObject obj in caption_obj_list) {
            DestroyImmediate(obj);
        }
        caption_obj_list.Clear();
        offset_list.Clear();
    }
    /// <summary>
    /// The offset is stored and added to this caption's X in every later layout pass, so a positive
    /// value shifts it right of its computed slot.
    /// </summary>
    public GameObject AddCaption(ButtonType button_type, string message, float offset=0.0f)
    {
        GameObject prefab = Resources.Load("ButtonCaption/Caption") as GameObject;
        GameObject obj = Instantiate(prefab);
        obj.transform.SetParent(transform);
        obj.transform.localScale = Vector3.one;
        obj.transform.SetLocalPositionY(0);

        TextMeshProUGUI text = obj.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        text.text = message;

        float button_x_rate = 1.0f;
        float text_move_rate = 1.0f;
        string sprite_name = string.Empty;
        switch(button_type) {
        case ButtonType.DECIDE:
        	// DECIDE shows the cross icon and CANCEL the circle when the swap flag is on, and the
        	// reverse when it is off.
        	sprite_name = SingletonMonoBehaviour<MyApplication.UserData>.Instance.GetFlag(MyApplication.UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN)? button_cross: button_o;
            break;
        case ButtonType.CANCEL:
        	sprite_name = SingletonMonoBehaviour<MyApplication.UserData>.Instance.GetFlag(MyApplication.UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN)? button_o    : button_cross;
            break;
        case ButtonType.ARROW:
            sprite_name = button_arrow;
            break;
        case ButtonType.ARROW_LR:
            sprite_name = button_arrow_lr;
            break;
        case ButtonType.ARROW_UD:
            sprite_name = button_arrow_ud;
            break;
        case ButtonType.JOYSTICK_L:
            sprite_name = button_joy_l;
            break;
        case ButtonType.SQUARE:
            sprite_name = button_squ;
            break;
        case ButtonType.TRIANGLE:
            sprite_name = button_tri;
            break;
        case ButtonType.LYRICS:
            sprite_name = button_con;
            break;
        case ButtonType.L:
            sprite_name = button_l;
            // L and R icons are drawn 25% wider, and the label is pushed right by a tenth of that
            // width: a 40-unit icon becomes 50 wide and the text moves 5 units.
            button_x_rate = 1.25f;
            text_move_rate = 1.1f;
            break;
        case ButtonType.R:
            sprite_name = button_r;
            button_x_rate = 1.25f;
            text_move_rate = 1.1f;
            break;
        }

        Sprite button_sprite = Resources.Load<Sprite>("ButtonCaption/" + sprite_name);
        obj.GetComponentInChildren<Image>().sprite = button_sprite;

        //アイコンサイズにボタンをリサイズ
        Vector2 icon_size = obj.GetComponentInChildren<Image>().rectTransform.sizeDelta * button_x_rate;
        text.rectTransform.SetLocalPositionX(text.rectTransform.localPosition.x + icon_size.x * (text_move_rate - 1));
        // Height follows the sprite's aspect ratio from the scaled width, e.g. a 64x32 sprite at
        // width 50 gets height 25.
        icon_size.y = button_sprite.rect.height / button_sprite.rect.width * icon_size.x;
        obj.GetComponentInChildren<Image>().rectTransform.sizeDelta = icon_size;

        caption_obj_list.Add(obj);
        // The delegate captures button_type, so each caption reports its own type when clicked.
        obj.GetComponentInChildren<MyButton>().SetOnClickCallback(delegate{ OnClick(button_type);});

        offset_list.Add(offset);

        //位置再設定
        CalcPos();

        return obj;
    }
    /// <summary>
    /// ARROW, ARROW_UD, ARROW_LR, JOYSTICK_L and INVALID have no case and do nothing on click;
    /// LYRICS sends the same Triangle press as TRIANGLE.
    /// </summary>
    private void OnClick(ButtonType button_type) {
        switch(button_type) {
        case ButtonType.DECIDE:
            MyInput.SetButtonDown(MyInput.Label.Submit);
            break;
        case ButtonType.CANCEL:
            MyInput.SetButtonDown(MyInput.Label.Cancel);
            break;
        case ButtonType.SQUARE:
            MyInput.SetButtonDown(MyInput.Label.Square);
            break;
        case ButtonType.TRIANGLE:
            MyInput.SetButtonDown(MyInput.Label.Triangle);
            break;
        case ButtonType.LYRICS:
            MyInput.SetButtonDown(MyInput.Label.Triangle);
            break;
        case ButtonType.L:
            MyInput.SetButtonDown(MyInput.Label.L1);
            break;
        case ButtonType.R:
            MyInput.SetButtonDown(MyInput.Label.R1);
            break;
        }
    }

    /// <summary>
    /// Walks captions newest first, adding up icon width, label width and a 60-unit gap, and places
    /// each at minus that running total plus its offset. With two captions of icon 40 and label
    /// 100, the newest sits at -200 and the older at -400.
    /// </summary>
    private void CalcPos()
    {
        float caption_pitch = 60.0f;
        float caption_pos = 0.0f;
        for(int i = 0; i < caption_obj_list.Count; ++i) {
            GameObject obj = caption_obj_list[caption_obj_list.Count-1-i];
            caption_pos += obj.GetComponentInChildren<Image>().rectTransform.sizeDelta.x;
            TextMeshProUGUI text_left = obj.transform.Find("Text").GetComponent<TextMeshProUGUI>();

            if(text_left.GetComponent<MyApplication.FontReplacer>()) {
                // Any FontReplacer on the label runs first so preferredWidth is measured after it
                // has applied.
                text_left.GetComponent<MyApplication.FontReplacer>().Update();
            }
            caption_pos += text_left.preferredWidth;

            Vector3 vec = text_left.rectTransform.localPosition;
            // Shifts the label left by half the width it is about to lose; once sizeDelta equals
            // preferredWidth the shift is zero, so repeated passes leave it in place unless the
            // text changes.
            text_left.rectTransform.localPosition  = new Vector2(vec.x - (text_left.rectTransform.sizeDelta.x - text_left.preferredWidth)/2, vec.y);

            //resetだとうまくいかなかった
            text_left.rectTransform.sizeDelta = new Vector2(text_left.preferredWidth, text_left.rectTransform.sizeDelta.y);


            caption_pos += caption_pitch;
            obj.GetComponent<RectTransform>().SetLocalPositionX(-caption_pos + offset_list[caption_obj_list.Count-1-i]);
            // Every pass puts all captions at local Y 2000, overriding the 0 set in AddCaption.
            obj.GetComponent<RectTransform>().SetLocalPositionY(2000.0f);//ceaseからキャンセルボタン判定受けた際に見えてしまうので
        }
    }
}
