using UnityEngine;

/// <summary>
/// Once a colour is set it is reapplied every frame.
/// </summary>
public class TextUpdater : MonoBehaviour {

	Color color;
	bool need_update;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if (need_update)
		{
			GetComponent<TMPro.TextMeshProUGUI>().color = color;
		}
	}

	public void SetColor(Color32 new_color)
	{
		color = new_color;
		need_update = true;
	}
}
