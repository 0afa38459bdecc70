/*
 * Turns fog off in the global render settings when it starts.
 */
using UnityEngine;

public class DisableFog : JMonoBehaviour
{
    void Start()
    {
        RenderSettings.fog = false;
    }
}
