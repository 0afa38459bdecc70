/*
 * Pickable sphere marker for gizmos: Draw sets its world radius from radius3D when positive,
 * otherwise so it stays about pixelRadius pixels on screen, and Picked2D tests a ray against the
 * radius from the last Draw.
 */
using System;
using UnityEngine;

[Serializable]
public class Handle
{
    public Color color = Color.green;
    public Color colorHover = Color.green;

    public Vector3 position;

    public static float pixelRadius = 8;
    public static float pick3Ddistance = 0.1f;
    public static float radius3D = 0;
    float _radius;

    public bool selected;
    bool _picked;

    public Color Color
    {
        get
        {
            if (HighLighted)
                return colorHover;
            return color;
        }
    }

	public bool HighLighted
	{
		get { return selected || _picked; }
	}

	public void Draw()
    {
        if (!JMonoSingleton<GizmoDisplay>.Exists)
            return;
        var cam = JMonoSingleton<GizmoDisplay>.Instance.Camera;
        if (cam == null)
            return;
        if (radius3D > 0)
            _radius = radius3D;
        else
        {
            // An orthographic view is 2 × orthographicSize tall, so height 1080 and size 5 give 8
            // / 1080 × 10 ≈ 0.074; perspective scales by depth instead.
            if (cam.orthographic)
                _radius = pixelRadius / Screen.height * cam.orthographicSize * 2;
            else
                _radius = pixelRadius / Screen.height * cam.WorldToViewportPoint(position).z;
        }
        GizmoDisplay.DrawSphere(position, (HighLighted ? 1.25f : 1) * _radius, Color, true);
    }

    public bool Picked2D(Ray ray)
    {
        Vector3 rayToHandle = position - ray.origin;
        // Closest point to the handle on the ray's line; a negative dot puts it behind the origin,
        // which still counts.
        Vector3 end = ray.origin + Vector3.Dot(ray.direction, rayToHandle) * ray.direction;
        Vector3 v = position - end;
        _picked = v.sqrMagnitude <= _radius * _radius;
        return _picked;
    }
    public void SetPicked(bool state)
    {
        _picked = state;
    }
}
