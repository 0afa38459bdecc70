/*
 * Edit-mode holder of a working pose copy. CurrentPose clones defaultPose on first use, and
 * LoadPose applies a pose to this transform's children and hands, then keeps a clone and copies
 * its finger values.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class IKPoseEditor : MonoBehaviour
{
    public IKPoseData defaultPose;
    private IKPoseData _currentPose;

    public bool mirror;

    public IKPoseData CurrentPose
    {
        get
        {
            if (_currentPose == null) _currentPose = Instantiate(defaultPose);

            return _currentPose;
        }
    }

    public Transform leftHand;
    public Transform rightHand;

    [Range(0f, 60f)] public float leftHandValue, rightHandValue;

    [HideInInspector]
    public IKPoseData loadedPose;

    [HideInInspector] public string loadedPath;

    [HideInInspector]
    public string loadedAssetName;

    public void LoadPose(IKPoseData p)
    {
        p.Apply(transform, leftHand, rightHand);
        // Keeping a clone means edits to the working copy leave p itself unchanged.
        _currentPose = Instantiate(p);
        leftHandValue = p.leftFingers;
        rightHandValue = p.rightFingers;
    }
}
