using UnityEngine;

/// <summary>
/// Marker component for the objects that pickup particle effects attach to.
/// </summary>
public class BikeFxParticleBody : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
