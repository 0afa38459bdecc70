/*
 * A singleton registry of gizmos. In mouse mode it polls each active gizmo every frame in
 * registration order and records whether any reports being in use. It raises OnGizmoReleased on
 * the frame that use stops. In VR the polling is skipped, and a controller instead calls
 * HighLightGizmos or Pick3D to find the handle nearest to either hand. Render is hooked to
 * GizmoDisplay.OnWillRender so active gizmos queue their drawing just before the display renders.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor.VR;
using UnityEngine;

public class GizmoManager : JMonoSingleton<GizmoManager>
{
    private List<BaseGizmo> gizmos = new List<BaseGizmo>();
    /// <summary>
    /// These mirror the registry state for inspection in the editor.
    /// </summary>
    [SerializeField] private int _gizmoCount;
    [SerializeField] private bool _gizmosInUse;
    private bool _previouslyInUse;

    public bool GizmosInUse => _gizmosInUse;

    public event System.Action OnGizmoReleased;

    public void AddGizmo(BaseGizmo g, bool init = true)
    {
        // A gizmo is initialised before it joins the list, so it can be polled the same frame.
        g.Init(init);
        gizmos.Add(g);
        _gizmoCount = gizmos.Count;
    }

    private BaseGizmo _singleGizmo;
    
    /// <summary>
    /// The request takes effect at the end of the next Update, which replaces the whole list with
    /// this gizmo. Passing null cancels a pending request.
    /// </summary>
    public void ForceSingleGizmo(BaseGizmo g)
    {
        _singleGizmo = g;
    }

    public void RemoveGizmo(BaseGizmo g)
    {
        gizmos.Remove(g);
        _gizmoCount = gizmos.Count;
    }
    
    public void RemoveAll()
    {
        gizmos.Clear();
        _gizmoCount = 0;
    }

    protected override void Awake()
    {
        base.Awake();
        GizmoDisplay.Instance.OnWillRender += Render;

        // The VR flag is read once here. Later changes are not picked up.
        _vr = VRInput.isVR;
    }

    private bool _vr;

    public void Update()
    {
        if (!_vr)
        {
            _previouslyInUse = GizmosInUse;
            _gizmosInUse = false;
            foreach (var g in gizmos)
            {
                if (g.active)
                {
                    // A gizmo is told it may take control only while no earlier gizmo has reported
                    // use this frame, so gizmos registered earlier win.
                    if (g.Update(!_gizmosInUse))
                        _gizmosInUse = true;
                }
            }
        }

        // Fires once, on the first frame after use ends.
        if (_previouslyInUse && !_gizmosInUse)
        {
            OnGizmoReleased?.Invoke();
        }

        if (_singleGizmo != null)
        {
            // The swap runs after the polling loop, so the list is never changed while it is being
            // iterated.
            gizmos.Clear();
            gizmos.Add(_singleGizmo);
            _singleGizmo = null;
        }
    }

    public void NotifyGizmoReleasedNextFrame()
    {
        // The event is raised at the end of the current frame by a coroutine, not immediately.
        StartCoroutine(DelayedNotify());
    }
    
    private IEnumerator DelayedNotify()
    {
        yield return Globals.waitForEndOfFrame;
        OnGizmoReleased?.Invoke();
    }

    /// <summary>
    /// Finds the handle nearest to either point within `Handle.pick3Ddistance`. The second pass
    /// starts from the best distance the first pass found, so `p2` wins only when strictly closer.
    /// For example, with a limit of 0.03, a handle at 0.02 from `p1` and one at 0.01 from `p2`, the
    /// second is chosen and `leftHand` is false. When nothing is in range `leftHand` stays true.
    /// Only the chosen handle is marked as picked, and every other handle is cleared.
    /// </summary>
    public BaseGizmo HighLightGizmos(Vector3 p1, Vector3 p2, out bool leftHand)
    {
        leftHand = true;
        BaseGizmo selectedGizmo = null;
        var maxDist = Handle.pick3Ddistance;
        foreach (var g in gizmos)
        {
            if ((g.Handle.position - p1).magnitude < maxDist)
            {
                selectedGizmo = g;
                maxDist = (g.Handle.position - p1).magnitude;
            }
        }
        foreach (var g in gizmos)
        {
            if ((g.Handle.position - p2).magnitude < maxDist)
            {
                leftHand = false;
                selectedGizmo = g;
                maxDist = (g.Handle.position - p2).magnitude;
            }
        }

        foreach (var g in gizmos)
        {
            g.Handle.SetPicked(selectedGizmo == g);
        }

        return selectedGizmo;
    }
    
    /// <summary>
    /// Uses the same nearest-within-range search as HighLightGizmos, but reports no hand and leaves
    /// handle marking alone.
    /// </summary>
    public BaseGizmo Pick3D(Vector3 p1, Vector3 p2)
    {
        BaseGizmo selectedGizmo = null;
        var maxDist = Handle.pick3Ddistance;
        foreach (var g in gizmos)
        {
            if ((g.Handle.position - p1).magnitude < maxDist)
            {
                selectedGizmo = g;
                maxDist = (g.Handle.position - p1).magnitude;
            }
        }
        foreach (var g in gizmos)
        {
            if ((g.Handle.position - p2).magnitude < maxDist)
            {
                selectedGizmo = g;
                maxDist = (g.Handle.position - p2).magnitude;
            }
        }

        return selectedGizmo;
    }
    
    private void Render()
    {
        foreach (var g in gizmos)
        {
            // Inactive gizmos are neither drawn nor polled.
            if (g.active)
                g.Draw();
        }
    }
}
