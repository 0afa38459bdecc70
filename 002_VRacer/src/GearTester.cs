/*
 * Test bench for gear settings. Start builds a disabled Gears object, a GearDrawer and a list row
 * for each settings asset, then makes one set active with its engine sounds. FixedUpdate drives
 * the active set from a single slider, shows speed, RPM and gear, and times the run from
 * standstill to 100 km/h.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GearTester : MonoBehaviour
{
    public RectTransform gearsFrame;
    public RectTransform speedFrame;
    public RectTransform brakeFrame;
    public Text speed;
    public Text rpm;
    public Text gear;
    public Slider slider;
    public Image speedFill;
    public Image rpmFill;
    public Toggle toggleAutomatic;
    public Button gearUp;
    public Button gearDown;
    public Text zeroHundred;
    public List<GearDrawer> allGears = new List<GearDrawer>();
    public GearSettingsData[] gearSettings;
    public GearItemController buttonTemplate;
    public Transform buttonContainer;


    public Gears activeGears;
    public Transform engineSounds;
    Transform _engineSounds;


    DateTime _zeroTime;
    float _zeroHundred = 0;

    IEnumerator Start()
    {
        foreach (var g in gearSettings)
        {
            // Null slots in the array are skipped, so rows exist only for assigned assets.
            if (g == null)
                continue;
            var gears = new GameObject(g.name).AddComponent<Gears>();
            gears.enabled = false;
            gears.gearSettings = g;
            var drawer = new GearDrawer(gears, gearsFrame, speedFrame, brakeFrame);
            allGears.Add(drawer);
            var i = Instantiate(buttonTemplate, buttonContainer);
            i.label.text = g.name;
            i.drawer = drawer;
        }

        // Waits so the new rows have run Start and hooked their listeners before the first one is
        // switched on.
        yield return Globals.waitForEndOfFrame;
        var tgg = buttonContainer.GetChild(0).GetComponent<GearItemController>();
        tgg.activeGears.isOn = true;
        SelectEditedGears(tgg.drawer.gears);
    }

    public void SelectEditedGears(Gears gears)
    {
        // Every listed set is disabled first, so at most one runs; a set not in allGears leaves
        // activeGears null, and FixedUpdate then does nothing.
        activeGears = null;
        if (_engineSounds != null)
            Destroy(_engineSounds.gameObject);
        foreach (var g in allGears)
        {
            g.gears.enabled = false;
            if (g.gears == gears)
                activeGears = g.gears;
        }

        if (activeGears != null)
        {
            _engineSounds = Instantiate(engineSounds, activeGears.transform);
            activeGears.enabled = true;
        }
    }

    void FixedUpdate()
    {
        if (activeGears == null)
            return;
        // The slider's lower half brakes and its upper half accelerates: 0.75 gives throttle 0.5
        // and no brake, 0.25 gives brake 0.5, and 0.5 gives neither.
        float v = Mathf.Clamp01((slider.value * 2) - 1);
        float b = Mathf.Clamp01((0.5f - slider.value) * 2);

        speed.text = activeGears.CurrentRawSpeed + "kmh";
        rpm.text = Mathf.RoundToInt(activeGears.EngineRPM).ToString();
        gear.text = activeGears.CurrentGear.ToString();
        activeGears.UpdateSpeed(v, b);
        speedFill.fillAmount = activeGears.NormalizedSpeed;

        rpmFill.fillAmount = (float) activeGears.NormalizedEngineRPM;

        activeGears.automaticShift = toggleAutomatic.isOn;
        gearUp.gameObject.SetActive(!toggleAutomatic.isOn);
        gearDown.gameObject.SetActive(!toggleAutomatic.isOn);
        // The timer restarts on every step the car stands still, and it uses wall-clock time.
        if (activeGears.CurrentRawSpeed <= 0)
        {
            _zeroHundred = 0;
            _zeroTime = DateTime.Now;
        }

        // Recorded once, when speed first passes 100, and shown rounded to two decimals: 4.567 s
        // shows as 4.57.
        if (_zeroHundred <= 0 && activeGears.CurrentRawSpeed > 100)
        {
            _zeroHundred = (float) (DateTime.Now.Subtract(_zeroTime).TotalSeconds);
        }

        if (_zeroHundred > 0)
        {
            zeroHundred.text = "To 100kmh = " + (Mathf.RoundToInt(_zeroHundred * 100) / 100f);
        }
    }

    void OnDrawGizmos()
    {
        foreach (var d in allGears)
            d.Draw();
    }


    public void GearUp()
    {
        activeGears.ManualGearUp();
    }

    public void GearDown()
    {
        activeGears.ManualGearDown();
    }
}
