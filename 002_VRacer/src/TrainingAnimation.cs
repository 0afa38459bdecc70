/*
 * Animates a demonstration rider using the time since it was enabled. When animate is set, the
 * character's side position follows sin(speed·t). When tiltHead is set, the head's z angle swings
 * by up to headMaxTilt. It also writes tipMessage into the tip label, if one is assigned.
 */
using System;
using UnityEngine;
using TMPro;

public class TrainingAnimation : MonoBehaviour 
{
	public bool animate;
	public bool tiltHead;

	public Transform head;

	DateTime _start;

	public float headMaxTilt = 30;
	public float speed = 1;

	public TextMeshProUGUI tip;
	public string tipMessage = "tip right";
	IKPoseCharacter _character;

	void OnEnable() {
		if ( tip ) {
			tip.text = tipMessage;
		}

		_character = GetComponent<IKPoseCharacter>();

		_start = DateTime.Now;
    }

	void Update() {
		// Uses wall-clock time, so the motion ignores Time.timeScale.
		float t = (float)DateTime.Now.Subtract( _start ).TotalSeconds;

		_character.sidePosition = animate ? Mathf.Sin( speed * t ) : 0;

		if ( tiltHead ) {
			var v = head.localEulerAngles;
			v.z = Mathf.Sin( speed * t ) * headMaxTilt;
			head.localEulerAngles = v;
		}
    }
}
