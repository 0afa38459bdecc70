/*
 * A component with empty Start and Update that does nothing at runtime.
 */
using UnityEngine;

public class PropROtationGizmo : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
