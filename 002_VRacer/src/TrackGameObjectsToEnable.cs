/*
 * Init switches on one list of objects and off another, skipping null entries. It then switches
 * off every child replay view. The context menu lets Init run from the editor.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;


public class TrackGameObjectsToEnable : JMonoBehaviour
{
    public List<GameObject> toActivateOnSceneLoad;
    public List<GameObject> toDeactivateOnSceneLoad;

    [ContextMenu("Init")]
    public void Init()
    {

        foreach (var g in toActivateOnSceneLoad)
        {
            if (g != null)
            {
                g.SetActive(true);
            }
        }

        foreach (var g in toDeactivateOnSceneLoad)
        {
            if (g != null)
            {
                g.SetActive(false);
            }
        }

        //auto desactivate het camera
        var cameras = GetComponentsInChildren<CineMachineReplayViews>();
        // This runs after the lists, so it wins over the activate list for any replay view.
        foreach ( var cam in cameras )
        {
            cam.gameObject.SetActive(false);
        }
    }
}
