/*
 * Registers InputProxy triggers for fire, energy, calibrate and pause on Awake, each checking a
 * configurable list of VR buttons.
 */
using Meltetor.VR;
using System.Collections.Generic;
using UnityEngine;

public class NewDummyInput : MonoBehaviour
{
    public List<VRInput.Button> fire;
    public List<VRInput.Button> energy;
    public List<VRInput.Button> pause;


    private void Awake()
    {
        // Replaces whatever triggers were registered before this component woke.
        JMonoSingleton<InputProxy>.Instance.PressEnergy = new InputProxy.InputTrigger(PressEnergy);
        JMonoSingleton<InputProxy>.Instance.PressFire = new InputProxy.InputTrigger(PressFire);
        JMonoSingleton<InputProxy>.Instance.PressCalibrate = new InputProxy.InputTrigger(PressCalibrate);
        JMonoSingleton<InputProxy>.Instance.PressPause = new InputProxy.InputTrigger(PressPause);
    }

    bool PressFire()
    {
        // Returns true as soon as any listed button is down; an empty list reports false.
        foreach(var i in fire)
        {
            if (VRInput.IsDown(i))
                return true;
        }

        return false;
    }

    bool PressEnergy()
    {
        foreach (var i in energy)
        {
            if (VRInput.IsDown(i))
                return true;
        }

        return false;
    }

    bool PressPause()
    {
        foreach (var i in pause)
        {
            if (VRInput.IsDown(i))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Calibration is never reported as pressed.
    /// </summary>
    bool PressCalibrate()
    {
        return false;
    }
}
