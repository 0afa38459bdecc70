/*
 * Drives the shared Timer.animationSpeed from an inspector slider each frame, and only in the
 * editor.
 */
using UnityEngine;

public class UnitTestAnimationSpeed : MonoBehaviour
{
    [Range(-1f,1f)]
    public float speed = 1f;
    void Awake()
    {
        Timer.animationSpeed = 1f;
        Timer.animationSpeed = 1;
        // In builds the object is disabled, so Update never runs and the speed stays at 1.
        if(!Application.isEditor)
        {
            gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Timer.animationSpeed = speed;
    }
}
