/*
 * Ensures each listed manager object exists once and survives scene loads, and each frame applies
 * the user's button-swap setting to the scene's EventSystem.
 */
using UnityEngine;

public class GlobalObjectCreator : MonoBehaviour {

	void Awake()
	{
        string[] prefabs = { "SoundManager", "CharaYOffsetDataManager", "MessWinDataManager", "UserDataManager",
			"FadeManager", "TransitionManager", "QuakeControlManager", "ConsoleSaveManager" };

		foreach (string name in prefabs)
		{
			if (!GameObject.Find(name))
			{
                GameObject prefab = (GameObject)Resources.Load("Prefabs/" + name);
				GameObject Obj = Instantiate(prefab);
				// Instantiate names the copy with a (Clone) suffix; renaming it lets
				// GameObject.Find match it in later Awake calls, so no second copy is made.
				Obj.name = name;
				DontDestroyOnLoad(Obj);
			}
			else
			{
				DontDestroyOnLoad(GameObject.Find(name));
			}
		}
	}

	void Start () {
	}

	void Update () {
        GameObject eventsystem = GameObject.Find("EventSystem");
        if (eventsystem)
        {
            // Set every frame, so both a newly loaded scene's EventSystem and a changed flag take
            // effect; the flag swaps which input axes count as submit and cancel.
            if (MyApplication.UserData.Instance.GetFlag(MyApplication.UserData.Flags.SWAP_DECIDE_BUTTON_FOR_EN))
            {
                eventsystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().submitButton = "Cancel";
                eventsystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().cancelButton = "Submit";
            }
            else
            {
                eventsystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().submitButton = "Submit";
                eventsystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().cancelButton = "Cancel";
            }
        }
	}
}
