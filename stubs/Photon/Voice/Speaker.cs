// Stand-in for Photon.Voice.Unity.Speaker (Photon Voice 2, by Exit Games), written for this project:
// plain, the component that would play a remote player's voice; nothing is ever received.
using UnityEngine;

namespace Photon.Voice.Unity
{
    [RequireComponent(typeof(AudioSource))]
    public class Speaker : MonoBehaviour
    {
        /// <summary>The actor number of the player whose voice this plays.</summary>
        public int playerId;

        /// <summary>No voice is ever received, so never playing.</summary>
        public bool IsPlaying { get { return false; } }
    }
}
