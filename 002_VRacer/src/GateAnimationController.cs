using System;
using UnityEngine;

public class GateAnimationController : MonoBehaviour {
    public float period = 4f;
    public float range = 4f;
    private DateTime _start;
    private float offset;
    // Start is called before the first frame update
    void Start() {
        _start = DateTime.Now;
        offset = UnityEngine.Random.value;
    }

    // Update is called once per frame
    void Update() {
        var span = (float)DateTime.Now.Subtract(_start).TotalSeconds % period;
        var pos = span / period;
        pos = (pos + offset) % 1f;
        // The offset staggers the phase so that several gates don't swing in step; position
        // follows a sine of amplitude range, repeating every period seconds.
        transform.localPosition = new Vector3(range * Mathf.Sin(pos * Mathf.PI * 2), 0, 0);
    }
}
