/*
 * Keeps attracted at the point inside this object's box collider nearest to the camera. The camera
 * position is taken into local space, clamped to the box around its center and turned back into
 * world space. Local scale is reset to one, and without Globals the component disables itself.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ViewAttractor : MonoBehaviour
{
    public Transform attracted;
    private BoxCollider _box;

    private void OnValidate()
    {
        transform.localScale = Vector3.one;
        _box = GetComponent<BoxCollider>();
    }

    private void Start()
    {
        transform.localScale = Vector3.one;
        _box = GetComponent<BoxCollider>();
        if (!JMonoSingleton<Globals>.Exists)
        {
            enabled = false;
            return;
        }
    }

    private void LateUpdate()
    {
        if (attracted != null && Globals.Camera != null && _box != null)
        {
            var line2 = transform.InverseTransformPoint(Globals.Camera.transform.position);

            line2 -= _box.center;

            // Each axis is clamped to half the box size, so a size of 4 on x limits local x to
            // -2..2.
            line2.x = Mathf.Clamp(line2.x, -_box.size.x * 0.5f, _box.size.x * 0.5f);
            line2.y = Mathf.Clamp(line2.y, -_box.size.y * 0.5f, _box.size.y * 0.5f);
            line2.z = Mathf.Clamp(line2.z, -_box.size.z * 0.5f, _box.size.z * 0.5f);

            line2 += _box.center;
            attracted.position = transform.TransformPoint(line2);
        }
    }
}
