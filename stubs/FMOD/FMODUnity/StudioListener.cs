// Stand-in for FMODUnity.StudioListener (FMOD for Unity), written for this project: plain, marks
// where the sound is heard from.
using UnityEngine;

namespace FMODUnity
{
    [AddComponentMenu("FMOD Studio/FMOD Studio Listener")]
    public class StudioListener : MonoBehaviour
    {
    }
}
