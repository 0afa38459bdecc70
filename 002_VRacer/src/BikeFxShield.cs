/*
 * Sets up a bike's shield and dashboard once at start, then switches itself off. Start hides the
 * shield and removes the effects when no BikePickupController sits above it. Otherwise it gives
 * the shield to the controller if the controller has none, and spawns a dashboard copy only for
 * the main bike while a TimeManager exists.
 */
using UnityEngine;

public class BikeFxShield : MonoBehaviour
{
    public GameObject shield = null;
    public GameObject bikeFx = null;
    public GameObject brakeLight = null;
    public Transform dashboard = null;
    private Transform _dashboard = null;
    public IKPoseData forward;
    public IKPoseData forward_right;
    public IKPoseData backward;
    public IKPoseData backward_right;

    void Start()
    {
        shield.SetActive(false);
        BikePickupController controller = transform.GetComponentInParent<BikePickupController>();
        if (controller == null)
        {
            Destroy(bikeFx);
            this.enabled = false;
            return;
        }

        if (controller.shieldActive == null)
        {
            controller.shieldActive = shield;
        }

        BikeAccelerationPitch b_pitch = transform.GetComponentInParent<BikeAccelerationPitch>();
        if (transform.GetComponentInParent<BikeEngine>() == Globals.MainBike && JMonoSingleton<TimeManager>.Exists)
        {
            // The copy is parented under the BikeAccelerationPitch transform so it follows that
            // object, and it is kept in _dashboard so OnDestroy can remove it with the bike.
            _dashboard = Instantiate(dashboard, b_pitch.transform);
        }

        this.enabled = false;
    }

    private void OnDestroy()
    {
        if (_dashboard)
        {
            Destroy(_dashboard.gameObject);
        }
    }
}
