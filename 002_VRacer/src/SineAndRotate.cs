/*
 * Bobs the object along sineDirection by sineAmplitude×sin(sineSpeed×elapsed time) around its
 * parent's origin, overwriting localPosition each frame, while spinning it about rotationAxis at
 * rotationSpeed degrees per second.
 */
using UnityEngine;

public class SineAndRotate : MonoBehaviour
{
    public Vector3 sineDirection = Vector3.up;
    public float sineAmplitude = 1f,sineSpeed = 1f;
    private float _time;
    public Vector3 rotationAxis = Vector3.up;
    public float rotationSpeed = 90;
    void LateUpdate()
    {
        _time += Time.deltaTime;
        transform.localPosition = sineAmplitude * Mathf.Sin(sineSpeed * _time)*sineDirection;
        transform.Rotate(rotationAxis,rotationSpeed * Time.deltaTime);
    }
}
