/*
 * Steers from the offset between the right and left hands, measured in the local space of the
 * camera's parent and normalized.
 */
using Meltetor.VR;
using Newtonsoft.Json;
using UnityEngine;

public class CounterSteerInput : ISteerInput
{
    public float CurrentValue { get; set; } = 0.15f;

    public bool vertical;

    [JsonIgnore]
    public float Steer
    {
        get
        {
            var carryBaR = Globals.Camera.transform.parent;
            var local = carryBaR.InverseTransformPoint(JMonoSingleton<VRHandedInputSelector>.Instance.RightHand.transform.position) - carryBaR.InverseTransformPoint(JMonoSingleton<VRHandedInputSelector>.Instance.LeftHand.transform.position);
            local = local.normalized;
            // The division applies only to the depth branch. With CurrentValue 0.15, a normalized
            // z of 0.075 gives 0.5; the vertical branch uses -y unscaled.
            return Mathf.Clamp((vertical ? -local.y : local.z / CurrentValue), -1, 1);
        }
    }
    [JsonIgnore]
    public Vector2 Range { get; } = new Vector2(0.1f, 0.2f);
}
