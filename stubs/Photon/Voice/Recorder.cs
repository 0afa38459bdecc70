// Stand-in for Photon.Voice.Unity.Recorder (Photon Voice 2, by Exit Games), written for this project:
// plain, the component that would send the local player's voice; holds its switch.
using UnityEngine;

namespace Photon.Voice.Unity
{
    public class Recorder : MonoBehaviour
    {
        public bool TransmitEnabled { get; set; }
    }
}
