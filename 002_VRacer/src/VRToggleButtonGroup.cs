using UnityEngine;

/// <summary>
/// Placeholder behaviour with no logic of its own.
/// </summary>
public class VRToggleButtonGroup : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }
}
