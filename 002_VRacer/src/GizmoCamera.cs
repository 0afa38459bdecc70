/*
 * After the camera this sits on renders, has the GizmoDisplay singleton draw.
 */
using UnityEngine;

public class GizmoCamera : MonoBehaviour
{
    public void OnPostRender()
    {
        JMonoSingleton<GizmoDisplay>.Instance.Draw();
    }
}
