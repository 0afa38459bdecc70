/*
 * Animates a button's depth to follow the finger: its Z scale runs from nearly flat to a value
 * matching maxFingerDistance in world units. In VR, hovering lerps the scale by the pointer's
 * finger distance. Outside VR, Update eases a simulated distance down while pressed and back up
 * when not. Hover and press objects are toggled with those states, and small buttons hide extra
 * decoration on wake.
 */
using UnityEngine;
using DG.Tweening;
using Meltetor.VR;

public class UIFxScale : JMonoBehaviour
{
    [Header("Z scale value is computed from maxFingerDistance")]
    public Vector3 startScale = Vector3.one;
    [Header("Z scale value is computed from maxFingerDistance")]
    public Vector3 endScale = Vector3.one;

    public float  time = 0.1f;
    public float maxFingerDistance = 0.01f;

    public int hideSizeWhenSmaller = 80;

    public GameObject[] hover;
    public GameObject[] press;
    public GameObject[] hideOnSmallButtons;

    bool _matchFingerDistance;

    float _fingerDistance = 1;

    bool _pressed;

    protected float FingerDistance
    {
        get
        {
            if (VRInput.isVR)
                return VRPointer.CurrentFingerDistance;
            else
                return _fingerDistance;
        }
    }
    
    private void Awake()
    {
        startScale.z = 0.0001f;
        // Scale is reset to one before reading lossyScale, so endScale.z depends only on parent
        // scales. Example: maxFingerDistance 0.01 under a parent world Z scale of 0.001 gives 10,
        // capped at 25.
        transform.localScale = Vector3.one;
        endScale.z = maxFingerDistance > 0 ? Mathf.Min(25,maxFingerDistance / transform.lossyScale.z) : 1;
        transform.localScale = endScale;

        var rt = GetComponent<RectTransform>();

        // Buttons whose smaller side is at most hideSizeWhenSmaller hide the hideOnSmallButtons
        // objects.
        if (Mathf.Min(rt.rect.width, rt.rect.height) <= hideSizeWhenSmaller)
        {
            foreach (var o in hideOnSmallButtons)
            {
                o.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        _matchFingerDistance = false;
        MatchFingerDistance(false);
        Press(false);
    }

    private void OnDisable()
    {
        _matchFingerDistance = false;
        transform.localScale = endScale;
        MatchFingerDistance(false);
        Press(false);
    }

    private void Update()
    {
        if (_matchFingerDistance)
        {
            // Divides by maxFingerDistance, which must be positive here.
            float f = Mathf.Clamp(VRPointer.CurrentFingerDistance, 0, maxFingerDistance) / maxFingerDistance;

            transform.localScale = Vector3.Lerp(startScale, endScale, f);
        }

        if (!VRInput.isVR)
        {
            // Moves one fifth of maxFingerDistance per frame, so a full press or release takes
            // five frames.
            _fingerDistance = Mathf.Clamp(_fingerDistance + (_pressed ? -1 : 1) * maxFingerDistance/5, 0, maxFingerDistance);
            transform.localScale = Vector3.Lerp(startScale, endScale, _fingerDistance / maxFingerDistance);
        }
    }

    public void MatchFingerDistance(bool state)
    {
        _matchFingerDistance = state;

        foreach (var h in hover)
        {
            h.SetActive(state);
        }

        // Leaving hover restores full depth and clears the press state.
        if (!state)
        {
            transform.localScale = endScale;
            Press(false);
        }
    }

    public void Press(bool state)
    {
        _pressed = state;

        foreach (var h in press)
        {
            h.SetActive(state);
        }
    }
}
