/*
 * Test rig that aims a FinalIK right hand at handTarget while enabled, and restores the previous
 * target when disabled. Each LateUpdate it casts a ray forward against mask. It places targetGizmo
 * on the hit collider and exposes that collider, or null, in coll.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class GunTest : MonoBehaviour {

	public GameObject targetGizmo;
	public GameObject laser;
	public GameObject bullet;

	public FullBodyBipedIK fbbik;
	public Transform handTarget;

	public Collider coll;

	public LayerMask mask;

	IKEffector handEffector;
	Transform originalHandEffector;

	private void Awake() {
		targetGizmo.transform.SetParent(null);
		foreach (var u in fbbik.solver.effectors) {
			if (u.bone.name.ToLower().Contains("righthand")) {
				handEffector = u;
				originalHandEffector = u.target;
			}
		}
	}

	private void OnEnable() {
		handEffector.target = handTarget;
	}
	private void OnDisable() {
		handEffector.target = originalHandEffector;
	}

	// Update is called once per frame
	void LateUpdate() {
		bool i = Physics.Raycast(transform.position, transform.forward, out RaycastHit r, 1000f, mask);
		targetGizmo.SetActive(i);
		if (i) {
			// The gizmo moves to the collider's transform origin, not to the ray's hit point.
			targetGizmo.transform.position = r.collider.transform.position;
		}
		coll = r.collider;
	}
}
