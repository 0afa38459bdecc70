/*
 * Deactivates its object at start unless debug mode is on, and outside the editor too when
 * destroyInBuild is set.
 */
using UnityEngine;

public class DebugModeOnly : JMonoBehaviour
{
    public bool destroyInBuild;

    void Start()
    {
        if (!Globals.Settings.debugMode || (!Application.isEditor && destroyInBuild))
            gameObject.SetActive(false);
    }
}
