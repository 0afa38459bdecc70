/*
 * An asset holding a list of VRTrigger definitions, created from the Meltetor/VRMapping asset
 * menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor.VR
{
    [CreateAssetMenu(fileName = "VRMapping", menuName = "Meltetor/VRMapping", order = 1)]
    public class VRTriggerMap : ScriptableObject
    {
        public List<VRTrigger> triggers;
    }
}
