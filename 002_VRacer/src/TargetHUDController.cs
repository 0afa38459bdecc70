/*
 * On every late frame, places the canvas one target-local unit above the target, faces it along
 * the view's forward, and scales it by its depth in front of the view.
 */
using UnityEngine;
public class TargetHUDController : MonoBehaviour
{

public Transform view;

public Transform target;

public float scaleFactor = 0.0005f;

private Canvas _canvas;

private void Awake()
{
	_canvas = this.GetComponent<Canvas>();
}

private void LateUpdate()
{
	_canvas.transform.position = target.transform.TransformPoint(Vector3.up);
	_canvas.transform.LookAt(_canvas.transform.position + view.forward);
	// Depth 10 with factor 0.0005 gives a scale of 0.005. Objects that are close or behind the
	// view stay at the 0.001 floor.
	_canvas.transform.localScale = Mathf.Max(0.001f, view.InverseTransformPoint(_canvas.transform.position).z * scaleFactor) * Vector3.one;
}
}
