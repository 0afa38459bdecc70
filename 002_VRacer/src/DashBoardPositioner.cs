/*
 * Keeps this canvas a set distance ahead of the player's bike, snapped to the track floor and
 * facing the bike's forward direction. It fades by how far it sits from the screen center.
 */
using UnityEngine;


[RequireComponent(typeof(CanvasGroup))]
public class DashBoardPositioner : MonoBehaviour
{
	CanvasGroup _group;
	public float distance = 20;
	public int offset = 20;

    private void Awake()
    {
		_group = GetComponent<CanvasGroup>();
    }

    public Vector3 screenPos;
	void LateUpdate()
    {
		//to Stick on floor
		var position = Track.OnFloor(OpponentManager.Instance.Player.bike.transform.TransformPoint(distance * Vector3.forward), OpponentManager.Instance.Player.bike.transform.up, 0);

		transform.position = position;

		var vec = OpponentManager.Instance.Player.bike.transform.forward;

		transform.LookAt(transform.position + vec);
		screenPos = Globals.Camera.WorldToViewportPoint(transform.position) - 0.5f * Vector3.one;
		screenPos.z = 0;
		// The viewport offset from the center sets alpha, and depth is zeroed so it does not
		// count. Dead center gives 0, which is invisible; viewport point (0.8, 0.5) gives offset
		// 0.3 and alpha 0.3.
		_group.alpha = Mathf.Clamp01(screenPos.magnitude);
	}
}
