using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Line breaking for the TextMeshProUGUI on the same object, with HyphenationJpn's rules: "\n"
/// goes where a line would pass the text's rect width, and each insertion is reported as position
/// (in characters shown, tags left out) → count.
/// </summary>
public class HyphenationJpnTMPro : MonoBehaviour
{
    public string GetFormatedText(string rich_text, ref Dictionary<int, int> inserted)
    {
        TextMeshProUGUI text = GetComponent<TextMeshProUGUI>();
        return HyphenationJpn.Format(rich_text, text.rectTransform.rect.width, text.fontSize, text.characterSpacing, inserted);
    }
}
