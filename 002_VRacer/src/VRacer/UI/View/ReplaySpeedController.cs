/*
 * Empty component with no fields and no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class ReplaySpeedController : MonoBehaviour
    {
        
    }
}
