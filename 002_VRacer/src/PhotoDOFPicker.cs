/*
 * Turns pointer presses and drags on a UI graphic into a raycast from the photo preview camera and
 * sets the focus distance property from the hit. Hover and down flags track the pointer state, and
 * a gizmo marks the last hit.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.UI;

public class PhotoDOFPicker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public InGamePhotoPreview photomode;
    public bool hover;
    public bool down;
    public LayerMask dofRaycastMask;
    public Vector2 position;
    public Vector3 localPos;
    public Vector2 homogenousPos;
    
    private RectTransform _rt;
    
    public Collider hitCollider;
    public float hitDist;
    public Vector3 hitPos;

    // Start is called before the first frame update
    void Start()
    {
        // Forced on so the graphic receives pointer events even if it was turned off in the
        // editor.
        GetComponent<Graphic>().raycastTarget = true;
        _rt = GetComponent<RectTransform>();
        if (photomode == null)
        {
            photomode = GetComponentInParent<InGamePhotoPreview>();
        }
    }

    private void Refresh(PointerEventData eventData)
    {
        position = eventData.position;
        // localPos is set from the pointer relative to the rect centre, then divided and shifted
        // here. Adding 0.5 moves the centre-origin range -0.5..0.5 into viewport 0..1.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_rt, position, eventData.pressEventCamera, out var lp);
        // In a rect 200 wide, a pointer 50 units right of centre gives 50/200 = 0.25, which the
        // shift turns into viewport x 0.75.
        localPos = lp - _rt.rect.center;
        localPos.x /= _rt.rect.width;
        localPos.y /= _rt.rect.height;
        
        localPos.x += .5f;
        localPos.y += .5f;

        hitDist = 0;
        
        // Casts up to 5000 units against the mask layers only. On a miss, the distance and preview
        // stay as they were.
        if (Physics.Raycast(photomode.view.ViewportPointToRay(localPos), out var hit, 5000f, dofRaycastMask))
        {
            hitCollider = hit.collider;
            hitPos = hit.point;
            
            // Stores the hit's z in the view's local space, which is the depth along the view
            // axis, not the straight-line distance.
            photomode.distanceProp.SetValue(photomode.view.transform.InverseTransformPoint(hit.point).z);
            photomode.RefreshPreviewWithFOV();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(hitPos, .3f*Vector3.one);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Refresh(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hover = true;
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        down = true;
        Refresh(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        down = false;
    }
}
