/*
 * Keeps this object at the main camera's position every frame, after other updates, without
 * changing its rotation.
 */
using UnityEngine;

public class ShieldFx : MonoBehaviour
{
    private void LateUpdate()
    {
        transform.position = Globals.Camera.transform.position;
    }
    
}
