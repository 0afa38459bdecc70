/*
 * Pitches this transform about its local X axis to follow the bike's acceleration and turbo, as
 * read from a Gears component in a parent. On the first active step it finds Gears, disables
 * itself if there is none, and hands Gears a settings object. Each fixed step then builds a
 * clamped target angle, forces it to zero at low gear or speed, and eases toward it with a damped,
 * rate-limited step.
 */
using UnityEngine;

public class BikeAccelerationPitch : MonoBehaviour
{
    public float factor = 5;
    public float turboFactor = 10;
    public Vector2 range = new Vector2(5, 1);
    public float maxSpeed = 1;
    public float dampening = 0.05f;
    public Meltetor.BikeSettingsData settings;

    private Gears gears;

    [SerializeField] float _x;
    [SerializeField] float _turboContribution;
    [SerializeField] float _accContribution;

    void FixedUpdate()
    {
        if (Timer.animationSpeed == 0)
            return;
        if (gears == null)
        {
            gears = GetComponentInParent<Gears>();
            if (gears == null)
            {
                enabled = false;
                return;
            }
            if (settings == null)
                settings = new Meltetor.BikeSettingsData();
            gears.Modifier = settings;
        }

        _turboContribution = turboFactor * gears.TurboTransmission;
        _accContribution = gears.AccelerationSinceLastFrame * factor;
        // Unity's Lerp clamps its weight to 0..1, so with turboFactor 10 a TurboTransmission of
        // 0.1 already yields 2 * range.y. The result is bounded to -range.x..range.y +
        // TurboTransmission. For example, range (5,1), no turbo and an acceleration term of 0.3
        // give y = 0.3.
        var y = Mathf.Clamp(Mathf.Lerp(_accContribution, 2 * range.y, _turboContribution), -range.x, range.y + gears.TurboTransmission);
        if (!gears.enabled || gears.CurrentGear <= 1 || gears.CurrentSpeed < 10)
            y = 0;
        var next = Mathf.Lerp(_x, y, dampening);
        // The change per fixed step is limited to maxSpeed degrees.
        _x += Mathf.Clamp(next - _x, -maxSpeed, maxSpeed );
        transform.localRotation = Quaternion.Euler(-_x, 180, 0);
    }

}
