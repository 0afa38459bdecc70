using System;
using UnityEngine;

namespace Meltetor.VR
{
    /// <summary>
    /// Describes a hand rig for finger IK: the names of the five finger root bones and the joint
    /// limits of each finger bone.
    /// </summary>
    public class HandData : ScriptableObject
    {
        /// <summary>
        /// Rest rotation and rotation range of one finger bone.
        /// </summary>
        [Serializable]
        public class IkLimit
        {
            public Quaternion localRotation = Quaternion.identity;
            /// <summary>
            /// Smallest Euler angles in degrees about each local axis, relative to localRotation.
            /// </summary>
            public Vector3 min;
            /// <summary>
            /// Largest Euler angles in degrees about each local axis, relative to localRotation.
            /// </summary>
            public Vector3 max;
        }

        /// <summary>
        /// Root bone names, in FingerName order: thumb, index, middle, ring, pinky.
        /// </summary>
        public string[] fingerRoots = new string[5];

        /// <summary>
        /// One entry per finger bone: the three thumb bones first, then four bones for each other
        /// finger, each finger from its root outwards (19 in all).
        /// </summary>
        public IkLimit[] ikLimits = new IkLimit[0];

        /// <summary>
        /// The root bone of a finger (0 thumb to 4 pinky), searched by name below root, root
        /// included; null when the name is not set or not found.
        /// </summary>
        public Transform FindFingerRoot(Transform root, int finger)
        {
            if (root == null || fingerRoots == null || finger < 0 || finger >= fingerRoots.Length || string.IsNullOrEmpty(fingerRoots[finger]))
            {
                return null;
            }
            return FindByName(root, fingerRoots[finger]);
        }

        /// <summary>
        /// Depth-first, so of two bones with the same name the one met first in hierarchy order
        /// wins.
        /// </summary>
        static Transform FindByName(Transform t, string boneName)
        {
            if (t.name == boneName)
            {
                return t;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform found = FindByName(t.GetChild(i), boneName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
