/*
 * Shows a leaning-range grid in one of three modes: 0 lean, 1 counter-steer, 2 vertical handle
 * bar. OnEnable activates the matching root. Each frame moves the headset marker sideways by
 * HeadLeaning times the mode's scale and sets the grid's width; in modes 1 and 2 it also turns the
 * steering visuals. HeadLeaning follows a sine wave unless userControlled. When user controlled,
 * it reads a DefaultInput handle bar built by CreateHandleBar, or else the UI camera's sideways
 * offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRacer.UI.View;

public class LeaningRangeGrid : MonoBehaviour
{
    
    public float speed = 1f;

    private DateTime _start;

    /// <summary>
    /// One entry per mode, indexed by mode, so mode must stay within 0..2.
    /// </summary>
    public float[] scale = new float[]{0.15f, 0.1f, 0.1f};
    
    public Transform[] grid;

    public int cellCount = 4;

    public Transform headset;

    public Transform counterSteer;
    public Transform verticalHandleBar;

    public int mode;

    public GameObject leanRoot;

    public GameObject counterSteerRoot;

    public GameObject verticalRoot;

    public GameObject[] lines;

    public Color color = Color.white;

    private float value;

    [SerializeField]
    private float _headLeaning;

    public bool userControlled;

    public float counterSteerRadius = 1f;

    public float HeadLeaning
    {
        get
        {
            if (userControlled)
            {
                if (_handleBar != null)
                {
                    _headLeaning = (_handleBar ).GetInput(ControlMode.HandleBar).x;
                }
                else
                { 
                    // Without a handle bar, the UI camera's local x relative to grid[0] is used,
                    // clamped to -1..1.
                    _headLeaning =
                        Mathf.Clamp(
                            grid[0].transform.InverseTransformPoint(Globals.UICamera.transform.position).x,
                            -1f, 1f);
                }
            }
            else
            {
                _headLeaning = value; 
            }

            return _headLeaning;
        }
        
    }

    void Start()
    {
        transform.position = JMonoSingleton<UICoreController>.Instance.transform.position;

        
        // One unit-long segment centered on x = 0, drawn on each line object.
        var points = new List<Vector3>()
        {
            new Vector3(-0.5f, 0f, 0f),
            new Vector3(0.5f, 0f, 0f)
        };
        var idxs = new List<int>() { 0 };
        foreach (var l in lines)
        {
            LineTools.Render(l, points, idxs, color, false);
        }
    }

    private void OnEnable()
    {
        // The sine time restarts on each enable.
        _start = DateTime.Now;

        leanRoot.SetActive(false);
        counterSteerRoot.SetActive(false);
        verticalRoot.SetActive(false);
        
        switch (mode)
        {
            case 0:
                leanRoot.SetActive(true);
                break;
            case 1:
                counterSteerRoot.SetActive(true);
                break;
            case 2:
                verticalRoot.SetActive(true);
                break;
        }
    }

    private DefaultInput _handleBar;

    public void CreateHandleBar(int mode)
    {
        // Modes 1 and 2 both build a DefaultInput with mode 1; mode 2 adds controllerVertical. Any
        // other value clears it, so HeadLeaning falls back to the camera.
        switch (mode)
        {
            case 1:
                Debug.Log("test countersteer");
                _handleBar = new DefaultInput()
                {
                    mode = 1,
                    chestControllerBalance = 1f
                };
                _handleBar.Init();
                break;
            case 2:
                _handleBar = new DefaultInput()
                {
                    mode = 1,
                    controllerVertical = true,
                    chestControllerBalance = 1f
                };
                _handleBar.Init();
                break;
            default:
                Debug.Log("test null");
                _handleBar = null;
                break;
                
        }

    }

    /// <summary>
    /// Deactivating first when the mode changes makes the following SetActive(true) run OnEnable
    /// again, which switches the active root.
    /// </summary>
    public void Init(int m)
    {
        if (mode != m)
        {
            this.gameObject.SetActive(false);
            mode = m;
        }
        gameObject.SetActive(true);
    }

    void Update()
    {
        var t = (float)DateTime.Now.Subtract(_start).TotalSeconds;
        // value swings between -1 and 1 with a period of 2π/speed seconds, about 6.3 s at speed 1.
        value = Mathf.Sin(speed * t);

        
        var pos= headset.localPosition;
        pos.x = HeadLeaning * scale[mode];
        headset.localPosition = pos;

        var trYeah = grid[mode];
        var scl = trYeah.localScale;
        scl.x = scale[mode];
        trYeah.localScale = scl;

        if (mode != 0)
        {
            // With scale 0.1 and radius 1, asin(0.1) is about 5.74°, so a full lean of 1 turns the
            // counter-steer by -5.74° around y and the handle bar by the same amount around z.
            var rad = - HeadLeaning * Mathf.Asin(scale[mode] / counterSteerRadius) * Mathf.Rad2Deg;
            counterSteer.localRotation = Quaternion.Euler(0f,rad,0f);
            verticalHandleBar.localRotation = Quaternion.Euler(0f,0f,rad);

        }
        
        
    }
}
