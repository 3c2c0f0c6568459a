/*
 * Each frame, tints this object's texts from a sibling toggle. Start finds the sibling named like
 * this object with "Name" replaced by "Button", and the "TextLight" child. Update fades all child
 * texts gray while that toggle is on and white otherwise, and shows the light text only while it
 * is highlighted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConfigVoiceNameObj : MonoBehaviour
{
	private GameObject related_button_;
	private GameObject text_light_;
	private SpriteState last_state_;

	void Start()
	{
		related_button_ = transform.parent.Find(gameObject.name.Replace("Name", "Button")).gameObject;
		text_light_ = transform.Find("TextLight").gameObject;
	}

	void Update()
	{
		TextMeshProUGUI[] texts = GetComponentsInChildren<TextMeshProUGUI>();
		if (related_button_.GetComponent<MenuItemToggle>().isOn)
		{
			foreach (TextMeshProUGUI text in texts)
			{
				text.CrossFadeColor(Color.gray, 0.1f, true, false);
			}
		}
		else
		{
			foreach (TextMeshProUGUI text in texts)
			{
				text.CrossFadeColor(Color.white, 0.1f, true, false);
			}
		}
		if (related_button_.GetComponent<MenuItemToggle>().isHighlighted)
		{
			text_light_.GetComponent<TextMeshProUGUI>().CrossFadeAlpha(1.0f, 0.1f, true);
		}
		else
		{
			text_light_.GetComponent<TextMeshProUGUI>().CrossFadeAlpha(0.0f, 0.1f, true);
		}
	}
}
