/*
 * Plots one gear set with eight AnimationDrawers: one curve for each of the first six gears, then
 * an acceleration curve in the speed frame and a braking curve in the brake frame. Draw recomputes
 * the gear scales, the shift lines and both computed curves on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GearDrawer
{
    public Gears gears;
    public List<AnimationDrawer> drawers = new List<AnimationDrawer>();
    public bool selected;
    public bool draw = true;

    public GearDrawer(Gears g, RectTransform frame, RectTransform speedFrame, RectTransform brakeFrame)
    {
        gears = g;
        // Assumes GearSettings holds at least six entries; drawers 0 to 5 stay tied to gears 0 to
        // 5, and Draw reads them by those indices.
        for (int i = 0; i < 6; i++)
        {
            var drawer = new AnimationDrawer();
            drawer.frame = frame;
            drawer.color = g.gearSettings.GearSettings[i].color;
            drawer.curve = g.gearSettings.GearSettings[i].curve;
            drawer.lines.Add(.5f);
            drawer.scale = new Vector2(g.gearSettings.MaxPossibleSpeedAtGear(i)
                                       / g.gearSettings.MaxPossibleSpeed, 1);
            drawers.Add(drawer);
        }

        var sc = new AnimationDrawer();
        sc.frame = speedFrame;
        sc.color = Color.blue;
        sc.scale = new Vector2(1, g.gearSettings.MaxPossibleSpeed);
        drawers.Add(sc);

        var br = new AnimationDrawer();
        br.frame = brakeFrame;
        br.color = Color.blue;
        br.scale = new Vector2(1, g.gearSettings.MaxPossibleSpeed);
        drawers.Add(br);
    }

    public void Draw()
    {
        if (draw)
        {
            // Unselected gear sets are drawn at quarter opacity so the edited one stands out.
            var alpha = selected ? 1 : .25f;
            for (int i = 0; i < 6; i++)
            {
                drawers[i].alpha = alpha;
                drawers[i].scale = new Vector2(gears.gearSettings.MaxPossibleSpeed
                                               / gears.gearSettings.MaxPossibleSpeedAtGear(i), 1);
                // Shift marker as a fraction of max RPM; for example, a gear-up at 9000 of 12000
                // RPM gives 0.75.
                drawers[i].lines[0] = gears.gearSettings.GearUpRPM / gears.gearSettings.MaxRPM;
                drawers[i].Draw();
            }

            drawers[6].alpha = alpha;
            drawers[6].curve = gears.ComputeAccelerationCurve(out drawers[6].lines);
            drawers[6].Draw();

            drawers[7].alpha = alpha;
            drawers[7].curve = gears.ComputeAccelerationCurve(out drawers[7].lines, true);
            drawers[7].Draw();
        }
    }
}
