/*
 * Runs after animation each frame, also in the editor, and turns a bone toward a target, blended
 * by weight. When no bone is set, it takes the last transform in its hierarchy, itself included,
 * whose lowercased name ends in "head".
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class HeadLookAt : MonoBehaviour
{
    public Transform bone;
    public Transform target;
    [Range(0f, 1f)]
    public float weight;

    void LateUpdate()
    {
        
        if (bone == null)
        {
            var children = GetComponentsInChildren<Transform>();
            foreach (var child in children)
            {
                if (child.name.ToLower().EndsWith("head"))
                {
                    bone = child;
                }
            }
        }

        var origRot = bone.rotation;
        bone.LookAt(target);
        // A weight of 0 keeps the animated rotation, 1 gives the full look-at, and 0.5 stops
        // halfway along the arc between them.
        bone.rotation = Quaternion.Slerp(origRot, bone.rotation,weight);
        
    }
}
