/*
 * An invisible hit area for UI events.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITouchable : Graphic
{
    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        // Accepts every ray while enabled, whatever the point.
        return base.enabled;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // An empty mesh draws nothing.
        vh.Clear();
    }
}
