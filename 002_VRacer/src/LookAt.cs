/*
 * Every frame, also in the editor, turns the object so its forward axis points directly away from
 * the target.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAt : MonoBehaviour
{
    public Transform target;

    private void Update()
    {
        if (target != null)
        {
            transform.LookAt(transform.position + (transform.position - target.position));
        }
    }
}
