/*
 * Wraps the standalone UI input module, passing processing straight through and exposing the
 * currently focused object publicly.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PS4InputModule : StandaloneInputModule
{

    public override void Process()
    {
        base.Process();
    }

    public GameObject CurrentFocusd()
    {
        return base.GetCurrentFocusedGameObject();
    }

}
