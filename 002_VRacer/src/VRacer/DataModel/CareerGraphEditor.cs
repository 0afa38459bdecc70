/*
 * Scene component holding a career graph, track data and selected node.
 */
using UnityEngine;

namespace VRacer.DataModel
{
    public class CareerGraphEditor : MonoBehaviour
    {
        public CareerGraph graph;
        public TrackDescData trackDesc;
        public CareerNode selectedInSceneView;
	}
}
