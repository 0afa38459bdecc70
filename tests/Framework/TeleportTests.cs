/*
 * Checks the teleport arc on a VR rig. With a device present, holding the input steps a ballistic
 * arc down to the floor, places and shows the marker there and disables the event system;
 * releasing the input raises OnTeleport with the hit point and normal. Without a device, the
 * controller switches itself, its arc and the marker off. FloorCrossing repeats the arc's stepping
 * on its own so the test can predict where the hit should be.
 */
using Meltetor.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class TeleportTests : GameTest
{
    readonly MeshRenderer _marker;
    readonly EventSystem _events;

    /// <summary>A VR rig with its camera, an event system and a floor whose top is at y = 0.</summary>
    public TeleportTests()
    {
        // Set before any component is made, because the second test switches it to false before
        // creating its controller.
        EngineHost.XRDevicePresent(true);
        Transform rig = new GameObject("rig").transform;
        GameObject head = new GameObject("head");
        head.transform.SetParent(rig);
        head.AddComponent<Camera>();
        head.AddComponent<VRMainCamera>();
        _events = new GameObject("events").AddComponent<EventSystem>();
        GameObject floor = new GameObject("floor");
        floor.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        // A box 1 m tall centred at y = -0.5 has its top at y = 0, which is the plane
        // FloorCrossing tests against.
        floor.transform.position = new Vector3(0, -0.5f, 0);
        _marker = new GameObject("marker").AddComponent<MeshRenderer>();
    }

    /// <summary>Where the arc's steps first cross the floor, stepping as the arc does.</summary>
    static Vector3 FloorCrossing(TeleportArc arc)
    {
        // The start velocity is the unit forward vector, so each step moves forward by dt along it
        // before gravity bends it.
        Vector3 pos = arc.transform.position, vel = arc.transform.forward;
        float dt = arc.dt, grav = 0f;
        while (pos.y + vel.y * dt > 0f)
        {
            pos += vel * dt;
            // The position moves with the old dt, then dt grows by dtMultiply, then gravity builds
            // up in grav using the new dt; this order has to match the arc's own stepping or the
            // predicted point drifts.
            dt *= arc.dtMultiply;
            grav += arc.gravity * dt;
            vel += grav * Vector3.down;
        }
        // Linear interpolation inside the last step: with pos.y = 0.2 and a step that would fall
        // by 0.5, the fraction is 0.4 of that step.
        return pos + vel * dt * (pos.y / -(vel.y * dt));
    }

    [Fact]
    public void TheArcHitsTheFloorAndTeleportsThereOnRelease()
    {
        TeleportArc arc = Make<TeleportArc>("arc", a =>
        {
            a.destination = _marker;
            a.GetComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            // ~0 sets every bit, so the arc collides with every layer.
            a.collisionLayers = ~0;
            a.transform.position = new Vector3(0, 1.5f, 0);
            // A positive rotation about X pitches forward downwards, so the arc starts 1.5 m up
            // and aims 10 degrees below level.
            a.transform.rotation = Quaternion.Euler(10, 0, 0);
        });
        Vector3 target = Vector3.zero, normal = Vector3.zero;
        arc.OnTeleport += (p, n) => { target = p; normal = n; };

        arc.input = 1f;
        // Thirty frames of held input give the arc time to reach the floor and place the marker.
        EngineHost.RunFrames(30);

        Vector3 expected = FloorCrossing(arc);
        Assert.True(_marker.enabled);
        Assert.True(Vector3.Distance(expected, _marker.transform.position) < 1e-4f, expected + " " + _marker.transform.position);
        Assert.False(_events.enabled); // the UI is not clicked while aiming

        arc.input = 0f;
        EngineHost.Frame();
        Assert.True(Vector3.Distance(expected, target) < 1e-4f);
        // The hit is on the top face of the floor box, whose normal points straight up.
        Assert.Equal(Vector3.up, normal);
        Assert.True(_events.enabled);
    }

    [Fact]
    public void WithoutVRTheArcAndTheControllerSwitchOff()
    {
        EngineHost.XRDevicePresent(false);
        TeleportController controller = Make<TeleportController>("teleport", c =>
        {
            c.teleport = new GameObject("arc").AddComponent<TeleportArc>();
            c.teleport.destination = _marker;
            c.teleport.transform.SetParent(c.transform);
        });

        Assert.False(controller.enabled);
        // The arc is taken off the controller's transform as well as deactivated.
        Assert.Null(controller.teleport.transform.parent);
        Assert.False(controller.teleport.gameObject.activeSelf);
        Assert.False(_marker.gameObject.activeSelf);
    }
}
