/*
 * Base for components that redo work only when seen. Enabled instances register in a static list.
 * LateUpdate refreshes an instance when a point one local unit above it is inside mainView and
 * close enough, or every frame when mainView is unset. TryRefresh refreshes every registered
 * instance that a given camera sees.
 */
using System.Collections.Generic;
using UnityEngine;

public class RefreshWhenInView : MonoBehaviour
{
    [SerializeField]
    private Camera _currentView;
    public float sizeOnScreen = 25f;
    [SerializeField] private bool _inView = false;

    private static List<RefreshWhenInView> _registered = new List<RefreshWhenInView>();
    public static Camera mainView;
    public static void TryRefresh(Camera view)
    {
        
        foreach (var refresh in _registered)
        {
            
            if (refresh.IsInView(view))
            {
                
                refresh.Refresh();
            }
        }
    }

    private void OnEnable()
    {
        _registered.Add(this);
    }

    private void OnDisable()
    {
        _registered.Remove(this);
    }

    protected virtual void OnDestroy()
    {
        _registered.Remove(this);
    }

    public bool IsInView(Camera view)
    {
        // The point's camera-space z is its depth; a point more than 1 unit behind the camera or
        // beyond the far plane is rejected.
        var vPos = view.transform.InverseTransformPoint(transform.TransformPoint(Vector3.up));
        
        if
        (
            vPos.z < -1f ||
            vPos.z > view.farClipPlane
        ) return false;
        
                
        // The point must also fall inside the 0..1 viewport square.
        var sPosView = view.WorldToViewportPoint(transform.TransformPoint(Vector3.up));
        
        if
        (
            sPosView.x < 0f ||
            sPosView.x > 1f ||
            sPosView.y < 0f ||
            sPosView.y > 1f
        ) return false;
        // Depth times tan(fov/2) is half the visible height at that depth. With fov 60°, a depth
        // of 40 gives 23.1 < 25, which is in view, while 50 gives 28.9, which is not.
        return vPos.z * Mathf.Tan(view.fieldOfView * Mathf.Deg2Rad / 2f) < sizeOnScreen;
    }

    public virtual void Refresh()
    {
    }
    
    /// <summary>
    /// Overrides of LateUpdate must call this base to keep refreshing.
    /// </summary>
    protected virtual void LateUpdate()
    {
        _currentView = mainView;
        if (mainView != null)
        {
            _inView = IsInView(mainView);
                
            if (_inView)
            {
                Refresh();
            }
        }
        else //Some may only discover their main view externally
        {
            Refresh();
        }
    }
}
