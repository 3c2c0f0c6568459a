using UnityEngine;
using uTools;

public class GlowPingPong : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		var color = GetComponent<TMPro.TextMeshProUGUI>().color;
		// Only alpha comes from the tween; RGB stays as set.
		color.a = GetComponent<uTweenAlpha>().alpha;
		GetComponent<TMPro.TextMeshProUGUI>().color = color;
	}
}
