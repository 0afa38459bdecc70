/*
 * Poses a full-body IK character by blending four pose assets with two sliders, side and forward,
 * and optionally pulling the result toward live override transforms. The result drives the FinalIK
 * solver, and then the head is aimed. Start runs once: it can take the poses from a BikeFxShield
 * on the parent, finds the head bone, creates three scratch poses, and forces a refresh at the end
 * of the frame. The base class calls Refresh while the character is in view. Refresh returns early
 * when the sliders are unchanged and the eased blend weights have reached their targets.
 */
using System;
using System.Collections;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Serialization;

public class IKPoseCharacter : RefreshWhenInView
{
    public float neckAngle = -10f;
    public Vector3 headLocalPosition = new Vector3(0f,0.05f,0f);
    public Vector3 lookAtOffset = new Vector3(1f,0f,3f);
    /// <summary>
    /// Indexed like the 14 pose slots of IKPoseData, so override i replaces slot i; CreateOverrides
    /// fills it.
    /// </summary>
    public Transform[] realtimeOverrides = new Transform[IKPoseData.length];
    public bool automateChest = true;
    public IKPoseData forward, forward_right, backward, backward_right;
    private Transform headBone;
    IKPoseData _tmpForward, _tmpBackward, _tmp;
    FullBodyBipedIK _ik;
    
    [Range(-1,1)]
    public float sidePosition;
    
    [Range(0,1)]
    public float forwardPosition;
    
    [Range(-1,1)]
    public float headDirection;

    private Vector3 _last = new Vector3();
    private bool _ready;
    /// <summary>
    /// The _ready flag keeps the setup from running twice if Start is also called by other code.
    /// </summary>
    public void Start()
    {
        if (_ready) return;
        _ready = true;
        if (transform.parent != null)
        {
            var shield = transform.parent.GetComponent<BikeFxShield>();
            if (shield)
            {
               forward=shield.forward;
               forward_right=shield.forward_right;
               backward=shield.backward;
               backward_right=shield.backward_right; 
            }
        }

        _ik = GetComponent<FullBodyBipedIK>();
       

        if (headBone == null)
        {
            var children = GetComponentsInChildren<Transform>();
            foreach (var child in children)
            {
                if (child.name.ToLower().EndsWith("head"))
                {
                    headBone = child;
                }
            }

            // The neck tilt (the head's parent, around x) and the head offset are set only when
            // the head bone was searched for here.
            headBone.parent.localRotation = Quaternion.Euler(neckAngle*Vector3.right);
            headBone.localPosition = headLocalPosition;
        }

        _tmpForward = (IKPoseData)ScriptableObject.CreateInstance(typeof(IKPoseData));
        _tmpBackward = (IKPoseData)ScriptableObject.CreateInstance(typeof(IKPoseData));
        _tmp = (IKPoseData)ScriptableObject.CreateInstance(typeof(IKPoseData));
        
        
        // The refresh waits for the end of the first frame and goes through ForceRefresh, which
        // also enables the override blending.
        StartCoroutine(Wait( ()=>ForceRefresh()));
    }

    IEnumerator Wait(Action callback)
    {
        yield return new WaitForEndOfFrame();

        callback?.Invoke();
    }
    
    [ContextMenu("ForceRefresh")]
    public void ForceRefresh()
    {
        // -5 is outside the 0..1 range of forwardPosition, so the next cache comparison in Refresh
        // always misses.
        _last.x = -5f;
        _readyToBlend = true;
        Refresh();
    }
    [ContextMenu("CreateOverrides")]
    void CreateOverrides()
    {
        // chest is only set at the end of this method, so the override transforms are built once.
        if (chest != null) return;
        for (int i = 0; i < _tmp.positions.Length; i++)
        {
            var t= Create(IKPoseData.GetName(i));
            
            t.parent = transform;
            t.localPosition = _tmp.positions[i];
            t.localRotation = _tmp.rotations[i];
            // Slots 9 and 10 are the left and right elbow bend goals, placed at fixed points two
            // units out to each side.
            if (i == 9)
            {
                t.localPosition = new Vector3(-2f,1f,0.3f);
            }
            if (i == 10)
            {
                t.localPosition = new Vector3(2f,1f,0.3f);
            }
            realtimeOverrides[i] = t;
        }

        // The chest sits midway between the shoulder overrides (slots 1 and 2), which are then
        // reparented to it, so turning the chest swings both shoulders.
        chest = Create("chest");
        chest.position = 0.5f * (realtimeOverrides[1].position + realtimeOverrides[2].position );
        // The chest's starting local z is kept so the arms blend can move it forward and back
        // again.
        _chestForward = chest.localPosition.z;
        chest.localRotation = Quaternion.identity;
        realtimeOverrides[1].parent = chest;
        realtimeOverrides[2].parent = chest;
    }

    Transform Create(string name)
    {
        var t = new GameObject(name).transform;
        t.parent = transform;
        t.localScale =  0.1f * Vector3.one;
        return t;
    }
    public override void Refresh()
    {
        // The cache stores all three slider values; the method also runs while the blend weights
        // are still easing toward their targets.
        if (new Vector3(forwardPosition, sidePosition, headDirection) == _last && (!_readyToBlend || (_blendBody == blendBody && _blendArms == blendArms))) return;
        _last = new Vector3(forwardPosition, sidePosition, headDirection);
        
       
        // The blend is two-stage. Side is blended within the backward and forward pairs, and a
        // negative sidePosition gives a mirrored right pose. Forward is then blended between the
        // two results; for example, 0.25 is 75% backward.
        _tmpBackward.Blend(backward, backward_right, sidePosition);
        _tmpForward.Blend(forward, forward_right, sidePosition);
        
        _tmp.Blend(_tmpBackward, _tmpForward, forwardPosition);

        if (_readyToBlend)
        {
            // The current weights move 0.1 per refresh, so going from 0 to 1 takes ten refreshes,
            // and the cache check keeps Refresh running until they arrive.
            _blendBody = Mathf.MoveTowards(_blendBody, blendBody, 0.1f);
            _blendArms = Mathf.MoveTowards(_blendArms, blendArms, 0.1f);
        }
        
        if (_readyToBlend && blendBody > 0f)
        {
            CreateOverrides();
            var pos = chest.localPosition;
            // At _blendArms 1 the chest sits at local z 0.2; at 0 it returns to its starting z.
            pos.z = Mathf.Lerp(0.2f, _chestForward, 1f - _blendArms);
            chest.localPosition = pos;
            _tmp.BlendOverrides(transform, realtimeOverrides, _blendBody, _blendArms);
        }

        
        // Writes the effector and bend-goal targets to the solver and sets the finger curl on both
        // hands.
        _tmp.Apply(_ik, lHand, rHand);

        // The solver is run here, so the head is aimed only after the body has been solved in this
        // call.
        if(_ik) _ik.UpdateSolverExternal();
        
        // headDirection scales only x: at -1 the offset (1,0,3) becomes (-1,0,3), mirroring the
        // gaze to the other side.
        var lookAtPos = Vector3.Scale(lookAtOffset, new Vector3(headDirection,1f,1f));
        if (_readyToBlend && _blendBody>0f)
        {
            // Slot 13 is the look-at override.
            lookAtPos = Vector3.Lerp(lookAtPos, realtimeOverrides[13].localPosition, _blendBody);
            if (automateChest)
            {
                // The chest yaw follows the gaze: for lookAtPos (1,0,3) the signed angle is about
                // 18.4°, divided by 1.2 it gives about 15.4°, and the result is clamped to ±80°.
                var chestZRot = Vector3.SignedAngle(Vector3.forward, lookAtPos.normalized, Vector3.up);
                chestZRot = Mathf.Clamp(chestZRot / 1.2f, -80f,80f);
                chest.localRotation = Quaternion.Euler(0f, chestZRot, 0f);
            }
        }
        // The local look-at point is turned into world space and the character's up axis is used,
        // so the head rolls with the body.
        headBone.LookAt(transform.TransformPoint(lookAtPos), transform.up);
        
    }
    
    public Transform lHand, rHand;
    
    /// <summary>
    /// These are the target weights; the private pair below holds the eased current values that are
    /// actually applied.
    /// </summary>
    [Range(0f, 1f)]
    public float blendBody, blendArms;

    private float _blendBody, _blendArms;
    private bool _readyToBlend;

    private float _chestForward;
    Transform chest;
}
