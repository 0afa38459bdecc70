/*
 * Test harness that drives the scene's Gears component from a single slider. Each physics step
 * shows speed, RPM and gear, then the fill bars.
 */
using UnityEngine;
using UnityEngine.UI;

public class GearUnitTest : MonoBehaviour
{
    Gears _gears;
    public Text speed;
    public Text rpm;
    public Text gear;
    public Slider slider;
    public Image speedFill;
    public Image rpmFill;

    void Start()
    {
        _gears = FindObjectOfType<Gears>();
        _gears.enabled = true;
    }

    void FixedUpdate()
    {
        // The upper half of the slider accelerates and the lower half brakes. Slider .75 gives
        // acceleration .5 and slider .25 gives brake .5; at .5 both are zero. The texts are
        // written before UpdateSpeed, so they show the previous step's values.
        float accelerationInput = Mathf.Clamp01(slider.value * 2f - 1f);
        float brakeInput = Mathf.Clamp01((.5f-slider.value) *2f);


        speed.text = _gears.CurrentRawSpeed + "kmh";
        rpm.text = Mathf.RoundToInt(_gears.EngineRPM).ToString();
        gear.text = _gears.CurrentGear.ToString();

        _gears.UpdateSpeed(accelerationInput, brakeInput);
        speedFill.fillAmount = _gears.NormalizedSpeed;
        rpmFill.fillAmount = _gears.NormalizedEngineRPM;
    }
}
