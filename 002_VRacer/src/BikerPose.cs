/*
 * Asset type holding a list of animation clips, creatable from the asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BikerPose", menuName = "Meltetor/BikerPose")]
public class BikerPose : ScriptableObject
{
    public List<AnimationClip> poses;
}
