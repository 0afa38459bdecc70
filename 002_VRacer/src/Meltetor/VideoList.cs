/*
 * Asset, created from the Meltetor editor menu, that holds an ordered list of video clips.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Meltetor
{
    [CreateAssetMenu(fileName = "VideoList", menuName = "Meltetor/VideoList")]
    public class VideoList : ScriptableObject
    {
        public List<VideoClip> clips;
    }
}
