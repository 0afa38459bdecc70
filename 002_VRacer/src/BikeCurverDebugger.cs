/*
 * Editor gizmo that snaps the object onto the ground below it and previews the curve a bike would
 * trace at a given speed and bank amount. It does this by stepping its first child forward and
 * yawing it for a fixed number of physics steps.
 */
using Meltetor;
using UnityEngine;

[ExecuteInEditMode]
public class BikeCurverDebugger : MonoBehaviour
{
    [Range(-1, 1)]
    public float bankAmount = 1;

    [Range(10, 200)]
    public int iterations = 200;
    public float maxRotationSpeed;
    public float speed;

    void OnDrawGizmos()
    {
        if (Physics.Raycast(transform.position + 10 * Vector3.up, Vector3.down, out RaycastHit hit, 30))
        {
            // Sits 0.5 above the hit and turns forward toward the surface-tangent direction,
            // blending 30% per redraw.
            transform.position = hit.point + hit.normal * 0.5f;
            Vector3 target = Vector3.Cross(transform.right, hit.normal);
            Quaternion previous = transform.rotation;
            transform.LookAt(transform.position + target);
            transform.rotation = Quaternion.Slerp(previous, transform.rotation, 0.3f);
        }

        Gizmos.color = Color.red;

        Transform virtualBike = transform.GetChild(0);
        virtualBike.localPosition = Vector3.zero;
        virtualBike.localRotation = Quaternion.identity;
        virtualBike.localScale = Vector3.one;

        Vector3 previousPos = virtualBike.position;
        for (int i = 0; i < iterations; ++i)
        {
            // Speed is in km/h, so dividing by 3.6 gives metres per second; at 180 with a 0.02
            // step each iteration advances 1.
            virtualBike.Translate(0, 0, speed / 3.6f * Time.fixedDeltaTime);
            virtualBike.Rotate(Vector3.up, -bankAmount * maxRotationSpeed * Time.fixedDeltaTime);
            Gizmos.DrawLine(previousPos, virtualBike.position);
            previousPos = virtualBike.position;
        }
    }

}
