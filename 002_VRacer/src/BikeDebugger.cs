/*
 * Runtime gizmo that shows the bike's turning centre, derived from its current speed and bank
 * amount.
 */
using UnityEngine;

public class BikeDebugger : MonoBehaviour
{
    private Gears _gears;
    private BikeEngine _bike;
    public Vector3 center;
    public float rotationRadius;
    public float speed;

    void Start()
    {
        _bike = GetComponent<BikeEngine>();
        _gears = GetComponent<Gears>();
    }

    void Update()
    {
        speed = _gears.CurrentRawSpeed;
        rotationRadius =_gears.CurrentRotationRadius(_bike.BankAmount);
    }

    void OnDrawGizmos()
    {
        if (_bike)
        {
            Gizmos.color =Color.red;
            // Positive bank puts the centre on the bike's local left, negative bank on its right,
            // at the turning radius.
            center = transform.TransformPoint((_bike.BankAmount > 0 ? -1 : 1) * rotationRadius * Vector3.right);
            Gizmos.DrawLine(transform.position,center);
            Gizmos.DrawWireSphere(center, 10);
        }
    }
}
