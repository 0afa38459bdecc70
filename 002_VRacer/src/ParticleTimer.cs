/*
 * Keeps a particle system's simulation speed at its authored speed multiplied by
 * Timer.animationSpeed.
 */
using UnityEngine;

public class ParticleTimer : MonoBehaviour
{
    /// <summary>
    /// MainModule is a struct view onto the particle system, so setting properties through it
    /// changes the system itself.
    /// </summary>
    ParticleSystem.MainModule _main;
    float _originalSpeed;

    

    void Awake()
    {
        _main = GetComponent<ParticleSystem>().main;

        _originalSpeed = _main.simulationSpeed;

        _main.simulationSpeed = _originalSpeed * Timer.animationSpeed;
    }

    void Update()
    {

        // This is reapplied every frame so that changes to Timer.animationSpeed are followed.
        // Scaling from the stored original avoids the factor compounding.
        _main.simulationSpeed = _originalSpeed * Timer.animationSpeed;

    }
}
