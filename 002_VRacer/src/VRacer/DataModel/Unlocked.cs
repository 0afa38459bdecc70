/*
 * Serializable data classes: an unlock reward as a type tag with integer data, a mode unlock that
 * adds a rank and a button definition, and a track node with a position, nearest segment, screen
 * offset, role and pickup data.
 */
using System;
using UnityEngine;
using VRacer.UI.View;

namespace VRacer.DataModel
{
    [Serializable]
    public class Unlocked
    {
        [SerializeField] public Type type;
        [SerializeField] public int[] data;

        public enum Type
        {
            /// <summary>
            /// CareerNode treats None as no reward and skips the unlock call.
            /// </summary>
            None,
            Track,
            Mode,
            Championship,
            CC
        }
    }
    
    [Serializable]
    public class UnlockedMode : Unlocked
    {
        [SerializeField] public int rank;
        [SerializeField] public ButtonDefinition def;
    }

    [Serializable]
    public class SpeedNode
    {
        public Vector3 position;
        public int nearestTrackSegment;
        public Vector2 offset = new Vector2(0.5f, 0.4f);
        public Type type;
        public PickupNodeData data;

        public enum Type
        {
            AIPosition,
            Start,
            End,
            CheckPoint,
            Pickup,
            AISpeed,
            Preloader
        }
    }
}
