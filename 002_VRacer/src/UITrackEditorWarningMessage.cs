/*
 * Declares a MonoBehaviour with empty Start and Update methods.
 */
using UnityEngine;

public class UITrackEditorWarningMessage : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
