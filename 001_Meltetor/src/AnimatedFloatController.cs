/*
 * Steps queued PropertyControllerAnimatedFloat objects every frame on one lazily created scene
 * object, dropping each once Step returns true. It deactivates that object when none remain, so
 * Update stops until the next Add.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatedFloatController : MonoBehaviour {

    static AnimatedFloatController _instance;

    public static AnimatedFloatController Instance {
        get {
            if (_instance == null) {
                _instance = new GameObject("_AnimatedFloatController").AddComponent<AnimatedFloatController>();
            }

            return _instance;
        }
    }

    List<PropertyControllerAnimatedFloat> _properties = new List<PropertyControllerAnimatedFloat>();

    public void Add(PropertyControllerAnimatedFloat value) {
        // Step runs once here; a value finished by that first step is never queued, and an already
        // queued value is not stepped twice.
        if (!_properties.Contains(value) && !value.Step()) {
            _properties.Add (value);
            gameObject.SetActive (true);
        }
    }

    private void Update() {

        // Iterates backwards so RemoveAt leaves the unvisited indices intact.
        for (var i = _properties.Count - 1; i >= 0; i--) {
            if (_properties[i].Step()) {
                _properties.RemoveAt(i);
            }
        }

        if (_properties.Count == 0) {
            gameObject.SetActive (false);
        }
    }
}
