using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pad buttons by what they mean. Submit and Cancel are decide and back: with
/// SWAP_DECIDE_BUTTON_FOR_EN set they read the other physical button, as the EventSystem's axes
/// do (GlobalObjectCreator). A press set by SetButtonDown, from an on-screen button, reads as
/// pressed for every reader of the next frame.
/// </summary>
public static class MyInput
{
    public enum Label
    {
        Submit,
        Cancel,
        Square,
        Triangle,
        L1,
        R1,
        Start,
        Select,
        Up,
        Down,
        Left,
        Right,
    }

    const float REPEAT_DELAY = 0.4f;
    const float REPEAT_INTERVAL = 0.1f;

    static Dictionary<Label, int> injected_frame_ = new Dictionary<Label, int>();
    static Dictionary<Label, float> next_repeat_time_ = new Dictionary<Label, float>();
    static Dictionary<Label, int> repeat_frame_ = new Dictionary<Label, int>();
    static Dictionary<Label, bool> repeat_result_ = new Dictionary<Label, bool>();

    static int swap_frame_ = -1;
    static bool swap_;
    static bool swap_seen_;

    /// <summary>
    /// A frame uses the swap flag as it was last seen in an earlier frame, so a press that
    /// changes it reads the same for every reader of that frame, whichever reads first.
    /// </summary>
    static string ButtonName(Label label)
    {
        if (swap_frame_ != Time.frameCount)
        {
            swap_ = swap_seen_;
            swap_frame_ = Time.frameCount;
        }
        MyApplication.UserData user_data = MyApplication.UserData.Instance;
        swap_seen_ = user_data && user_data.GetFlag(MyApplication.UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN);
        if (swap_)
        {
            if (label == Label.Submit) return "Cancel";
            if (label == Label.Cancel) return "Submit";
        }
        return label.ToString();
    }

    public static bool GetButtonDown(Label label)
    {
        int frame;
        if (injected_frame_.TryGetValue(label, out frame) && frame == Time.frameCount)
        {
            return true;
        }
        return Input.GetButtonDown(ButtonName(label));
    }

    public static bool GetButton(Label label)
    {
        return GetButtonDown(label) || Input.GetButton(ButtonName(label));
    }

    /// <summary>
    /// True on the press, then again every REPEAT_INTERVAL once the button has been held for
    /// REPEAT_DELAY (real time). Readers in the same frame get the same answer.
    /// </summary>
    public static bool GetButtonDownRepeat(Label label)
    {
        int frame;
        if (repeat_frame_.TryGetValue(label, out frame) && frame == Time.frameCount)
        {
            return repeat_result_[label];
        }
        bool result = false;
        if (GetButtonDown(label))
        {
            next_repeat_time_[label] = Time.unscaledTime + REPEAT_DELAY;
            result = true;
        }
        else if (GetButton(label) && next_repeat_time_.ContainsKey(label) && Time.unscaledTime >= next_repeat_time_[label])
        {
            next_repeat_time_[label] += REPEAT_INTERVAL;
            result = true;
        }
        repeat_frame_[label] = Time.frameCount;
        repeat_result_[label] = result;
        return result;
    }

    public static void SetButtonDown(Label label)
    {
        injected_frame_[label] = Time.frameCount + 1;
    }
}
